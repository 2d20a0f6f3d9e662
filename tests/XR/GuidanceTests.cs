using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.XR
{
	/// <summary>
	/// Job K: the guidance trail (NavigationMark) from the user's feet to a place, which fades
	/// out when the user gets there.
	/// </summary>
	public class GuidanceTests
	{
		/// <summary>
		/// Makes a mesh object with an additive particle material and nests one such object under
		/// it for each child name.
		/// </summary>
		static GameObject Prefab(string name, params string[] children)
		{
			var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
			go.GetComponent<MeshRenderer>().material = new Material(Shader.Find("Particles/Additive"));
			foreach (string child in children)
				Prefab(child).transform.SetParent(go.transform);
			return go;
		}

		static NavigationMark Mark()
		{
			var prefabs = new GameObject("Prefabs");
			// The prefab holder stays inactive. The mark's object also stays inactive until its
			// fields are set, so its Awake and OnEnable only run once everything is filled in.
			prefabs.SetActive(false);
			var go = new GameObject("NavigationMark");
			go.SetActive(false);
			var mark = go.AddComponent<NavigationMark>();
			mark.markObject = Prefab("Mark");
			mark.markObject.transform.SetParent(go.transform);
			mark.progressPrefab = Prefab("Dot", "Halo");
			mark.progressPrefab.transform.SetParent(prefabs.transform);
			var arrow = Prefab("Arrow", "Model");
			arrow.transform.SetParent(prefabs.transform);
			// The arrow model is held in a private field, so it can only be set through
			// reflection.
			typeof(NavigationMark).GetField("sphereDirectionModel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(mark, arrow);
			go.SetActive(true);
			return mark;
		}

		[Fact]
		public void TheTrailRunsFromTheFeetToThePlaceAndFadesOutThere()
		{
			World.Start(XRUser.Classic);
			PlayerLoop.Step(2);
			var mark = Mark();
			int invisible = 0;
			mark.OnInvisible += () => invisible++;

			mark.DrawLine(new Vector3(0, 0, 6));
			PlayerLoop.Step(5);
			// Dots are taken to be the mark's direct children, leaving out the mark object itself
			// and the Halo children of each dot.
			var dots = mark.GetComponentsInChildren<Transform>().Where(t => t.name != "Halo" && t.parent == mark.transform && t.gameObject != mark.markObject).ToArray();
			Assert.NotEmpty(dots);
			Assert.All(dots, d => Assert.InRange(d.position.z, 0, 6));
			Assert.Equal(0, invisible);

			// 4.8 m on: within 1.5 m of the place.
			InputState.SetAxis("[XR]Vertical", 1);
			PlayerLoop.Step(120);
			InputState.SetAxis("[XR]Vertical", 0);
			PlayerLoop.Step(40);

			// After the walk the target at z 6 is about 1.2 m away, so the fade must have fired
			// once and only once.
			Assert.Equal(1, invisible);
		}
	}
}
