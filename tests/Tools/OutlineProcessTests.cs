/*
 * OutlineProcess.exe reads a raw outline file written by OutlineDataFile.SaveAllOutlineData and
 * writes a processed file of smoothed normals. The tests run it through ToolProcess, check its
 * "|#TEXT#|" output lines, and reload its output with LoadOutlineData. On success the raw input is
 * deleted. When an option is missing, the input is unreadable, or an item has no normals, the
 * input stays and no output is written. One test also starts the application and checks that it
 * takes the processed file as its outline cache for a mesh with a matching hash key.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using UnityEngine.StandIn;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.Tools
{
	/// <summary>
	/// OutlineProcess: raw outline file in, smoothed normals out.
	/// </summary>
	public class OutlineProcessTests
	{
		/// <summary>
		/// These unit axes serve as normals. Any two are orthogonal, so the sum of two has length
		/// √2 before normalising.
		/// </summary>
		private static readonly Vector3 Up = new Vector3(0, 1, 0), Front = new Vector3(0, 0, 1), Right = new Vector3(1, 0, 0);

		[Fact]
		public void VerticesAtOnePositionShareTheNormalisedSumOfTheirNormals()
		{
			var folder = ToolProcess.TempFolder();
			var raw = Path.Combine(folder, "raw.dat");
			var output = Path.Combine(folder, "out", "outline.dat");
			// Item 7 has two vertices at the origin with normals Front and Up, plus one at Right.
			// Item 8's two positions are distinct.
			var data = new List<OutlineData>
			{
				new OutlineData(7, new List<Vector3> { Vector3.zero, Vector3.zero, Right }, new List<Vector3> { Front, Up, Right }),
				new OutlineData(8, new List<Vector3> { Right, Up }, new List<Vector3> { Up, Front }),
			};
			OutlineDataFile.SaveAllOutlineData(folder, raw, data, OutlineDataFile.Type.raw);

			// The output sits in a folder "out" that does not exist yet; the test reloads it
			// afterwards.
			var lines = ToolProcess.Run("OutlineProcess.exe", "--outlineFilename=" + raw, "--outlineOutput=" + output);

			Assert.False(File.Exists(raw));
			// Each item logs its guid and a count equal to its vertex count: 3 for item 7, 2 for
			// item 8.
			Assert.Contains(lines, l => l.EndsWith("|#TEXT#|7|Process done with 3 normals"));
			Assert.Contains(lines, l => l.EndsWith("|#TEXT#|8|Process done with 2 normals"));
			Assert.EndsWith("|#TEXT#|Final process|Done", lines.Last());
			var processed = OutlineDataFile.LoadOutlineData(output);
			Assert.Equal(OutlineDataFile.Type.processed, processed.outlineType);
			// Front + Up = (0,1,1), of length √2, which normalises to about (0, 0.707, 0.707).
			// Item 7's Right vertex keeps Right. Item 8's Right vertex keeps Up, so positions are
			// merged only within one item.
			var shared = new Vector3(0, 1, 1).normalized;
			Assert.Equal(new[] { shared, shared, Right }, processed.data.Single(d => d.guid == 7).smoothedNormals.ToArray());
			Assert.Equal(new[] { Up, Front }, processed.data.Single(d => d.guid == 8).smoothedNormals.ToArray());
		}

		/// <summary>
		/// The application (the scene that the host builds) reads the processed file as its outline
		/// cache, and outlines a model with the materials of its pools.
		/// </summary>
		[Fact]
		public void TheApplicationLoadsTheProcessedNormalsAsItsOutlineCache()
		{
			PlayerLoop.Reset();
			var folder = ToolProcess.TempFolder();
			// dataPath is set before Outline.GetSaveFolder is called below and before the world
			// starts.
			Application.dataPath = Path.Combine(folder, "Assets");
			var mesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.zero, Right }, normals = new[] { Front, Up, Right } };
			var raw = Path.Combine(folder, "raw.dat");
			// The guid is the mesh's hash, so the processed item is found under the key the
			// application computes for the same mesh.
			OutlineDataFile.SaveAllOutlineData(folder, raw, new List<OutlineData> { new OutlineData(Outline.GenerateCustomHashCode(mesh), mesh.vertices.ToList(), mesh.normals.ToList()) }, OutlineDataFile.Type.raw);
			ToolProcess.Run("OutlineProcess.exe", "--outlineFilename=" + raw, "--outlineOutput=" + Path.Combine(Outline.GetSaveFolder(), Outline.__OUTLINE_FILE));

			// The cache is expected to be filled when the world starts, before any outline is
			// asked for.
			ZALRAZO.Tests.XR.World.Start(XRUser.Classic);
			var shared = new Vector3(0, 1, 1).normalized;
			var cached = NotifyManager.highlight.outlineData[Outline.GenerateCustomHashCode(mesh)];
			Assert.Equal(new[] { shared, shared, Right }, cached.smoothedNormals.ToArray());

			var model = new GameObject("Model");
			model.AddComponent<MeshFilter>().sharedMesh = mesh;
			model.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
			NotifyManager.highlight.OnOutline(model, Color.red);
			// Assert.Same shows that OnOutline reuses the cached list rather than building new
			// normals.
			Assert.Same(cached.smoothedNormals, NotifyManager.highlight.outlineData[Outline.GenerateCustomHashCode(mesh)].smoothedNormals);
			// The two outline shaders are appended after the model's own material, in this order.
			Assert.Equal(new[] { "Standard", "Outline/Mask", "Outline/Fill" }, model.GetComponent<MeshRenderer>().sharedMaterials.Select(m => m.shader.name));
		}

		[Fact]
		public void WithoutBothOptionsOrAReadableInputNothingIsWritten()
		{
			var folder = ToolProcess.TempFolder();
			var raw = Path.Combine(folder, "raw.dat");
			var output = Path.Combine(folder, "out", "outline.dat");
			OutlineDataFile.SaveAllOutlineData(folder, raw, new List<OutlineData> { new OutlineData(1, new List<Vector3> { Up }, new List<Vector3> { Up }) }, OutlineDataFile.Type.raw);
			var garbage = Path.Combine(folder, "garbage.dat");
			File.WriteAllText(garbage, "not an outline file");

			// Without --outlineOutput the tool prints nothing and leaves the raw file in place.
			Assert.Empty(ToolProcess.Run("OutlineProcess.exe", "--outlineFilename=" + raw));
			ToolProcess.Run("OutlineProcess.exe", "--outlineFilename=" + garbage, "--outlineOutput=" + output);

			Assert.True(File.Exists(raw));
			Assert.True(File.Exists(garbage));
			Assert.False(File.Exists(output));
		}

		[Fact]
		public void AMissingInputIsReadAsAnEmptyFileAndNothingIsWritten()
		{
			var folder = ToolProcess.TempFolder();
			var missing = Path.Combine(folder, "missing.dat");
			var output = Path.Combine(folder, "out", "outline.dat");

			// For a missing input the tool still reaches "Final process|Done", but with no items
			// it writes no output.
			var lines = ToolProcess.Run("OutlineProcess.exe", "--outlineFilename=" + missing, "--outlineOutput=" + output);

			// LoadOutlineData on a missing path returns empty data rather than throwing.
			Assert.Empty(OutlineDataFile.LoadOutlineData(missing).data);
			Assert.EndsWith("|#TEXT#|Final process|Done", lines.Last());
			Assert.False(File.Exists(output));
		}

		[Fact]
		public void AnItemThatCannotBeSmoothedKeepsTheInputAndWritesNothing()
		{
			var folder = ToolProcess.TempFolder();
			var raw = Path.Combine(folder, "raw.dat");
			var output = Path.Combine(folder, "out", "outline.dat");
			// Item 7 has two vertices but no normals. The valid item 8 is not written either: one
			// bad item stops the whole output.
			var data = new List<OutlineData>
			{
				new OutlineData(7, new List<Vector3> { Up, Up }, new List<Vector3>()),
				new OutlineData(8, new List<Vector3> { Right, Up }, new List<Vector3> { Up, Front }),
			};
			OutlineDataFile.SaveAllOutlineData(folder, raw, data, OutlineDataFile.Type.raw);

			ToolProcess.Run("OutlineProcess.exe", "--outlineFilename=" + raw, "--outlineOutput=" + output);

			Assert.True(File.Exists(raw));
			Assert.False(File.Exists(output));
		}
	}
}
