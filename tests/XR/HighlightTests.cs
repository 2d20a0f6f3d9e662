/*
 * Exercises the highlighter that NotifyManager exposes, using a plain mesh with the Standard
 * shader. Stacked highlights must come off in reverse order before the original shader returns,
 * and named colours must map to Unity colours. Children must be highlighted with their parent, and
 * objects on the UI layer must be skipped.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Highlight;
using Color = ZALRAZO.Unity.XR.Highlight.Color;

namespace ZALRAZO.Tests.XR
{
	/// <summary>
	/// Job L: the highlighter of NotifyManager switches an object's shader and stacks the
	/// highlights of one object.
	/// </summary>
	public class HighlightTests
	{
		/// <summary>
		/// Returns the material as read back from the renderer after it is assigned, and passes the
		/// new object out through the out parameter.
		/// </summary>
		static Material Model(out GameObject go)
		{
			go = new GameObject("Model", typeof(MeshFilter), typeof(MeshRenderer));
			var material = new Material(Shader.Find("Standard"));
			go.GetComponent<MeshRenderer>().material = material;
			return go.GetComponent<MeshRenderer>().material;
		}

		static UnityEngine.Color Emissive(GameObject go)
		{
			// The colour currently shown by a highlight is read from the material's _EmissiveColor
			// property.
			return go.GetComponent<MeshRenderer>().material.GetColor("_EmissiveColor");
		}

		[Fact]
		public void OffBringsBackThePreviousHighlightThenTheNormalShader()
		{
			World.Start(XRUser.Classic);
			GameObject go;
			Model(out go);
			var highlight = NotifyManager.highlight;

			// Red and then green are stacked on one object; while both are on, the newest colour
			// is the one shown.
			highlight.On(go, Color.Red, true, false);
			highlight.On(go, Color.Green, true, false);
			Assert.Equal("Highlight/DiffuseOutline", go.GetComponent<MeshRenderer>().material.shader.name);
			Assert.Equal(Highlighter.HighlightColorToUnityColor(Color.Green), Emissive(go));

			// Each Off removes one highlight: the first call restores red, and the second restores
			// the Standard shader.
			highlight.Off(go);
			Assert.Equal(Highlighter.HighlightColorToUnityColor(Color.Red), Emissive(go));
			highlight.Off(go);
			Assert.Equal("Standard", go.GetComponent<MeshRenderer>().material.shader.name);
		}

		[Fact]
		public void TheColoursTheTrackerStepsNameHighlightInTheirOwnColour()
		{
			World.Start(XRUser.Classic);
			GameObject go;
			Model(out go);

			// The lower-case cyan and magenta members must come out as exactly Unity's cyan and
			// magenta.
			NotifyManager.highlight.On(go, Color.cyan, true, false);
			Assert.Equal(UnityEngine.Color.cyan, Emissive(go));
			NotifyManager.highlight.On(go, Color.magenta, true, false);
			Assert.Equal(UnityEngine.Color.magenta, Emissive(go));
		}

		[Fact]
		public void ChildrenAreHighlightedWithTheirParent()
		{
			World.Start(XRUser.Classic);
			GameObject parent, child;
			Model(out parent);
			Model(out child);
			child.transform.SetParent(parent.transform);

			NotifyManager.highlight.On(parent, Color.Blue, true, false);

			Assert.Equal("Highlight/DiffuseOutline", child.GetComponent<MeshRenderer>().material.shader.name);
		}

		[Fact]
		public void AnObjectOfTheUILayerIsNotHighlighted()
		{
			World.Start(XRUser.Classic);
			GameObject go;
			Model(out go);
			// Layer 5 is Unity's built-in UI layer.
			go.layer = 5;

			NotifyManager.highlight.On(go, Color.Blue, true, false);

			Assert.Equal("Standard", go.GetComponent<MeshRenderer>().material.shader.name);
		}
	}
}
