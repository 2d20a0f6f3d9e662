/*
 * Checks how snapping bounds and mesh vertices are cached to files and read back.
 * UseTemporaryApplicationFolder points Application.dataPath at an Assets folder inside a new
 * temporary folder and returns the old value, which each test restores in finally. J16 saves a
 * box's bounds, restarts, and checks that an object with the same guid but an emptied mesh takes
 * its points from the cache. The MeshCache tests compare cached world-space vertices with the
 * transform's own conversion.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Tests.XR;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Snapping;

namespace ZALRAZO.Tests.Snapping
{
	/// <summary>
	/// Jobs J16 and J18: the snapping bounds authored on an object and their vertex cache
	/// (snapping.dat), the mesh cache (meshData.dat). The files go under the application's folder,
	/// which the tests put in a temporary folder.
	/// </summary>
	public class MeshDataTests
	{
		static string UseTemporaryApplicationFolder(out string previous)
		{
			string folder = World.TempFolder();
			previous = Application.dataPath;
			Application.dataPath = Path.Combine(folder, "Assets");
			return folder;
		}

		[Fact]
		public void J16_AuthoredBoundsAreCachedInTheSceneFileAndTakenFromItAtTheNextStart()
		{
			string previous;
			string folder = UseTemporaryApplicationFolder(out previous);
			try
			{
				Rig.Start();
				GameObject box = Rig.Movable("Box", new Vector3(0, 1, 2));
				var settings = box.GetComponent<SnappingSettings>();
				// Top is generated first and Bottom second, yet they are listed Bottom then Top,
				// so Top is index 1.
				settings.AutoGenerateTop();
				settings.AutoGenerateBottom();
				Assert.Equal(new[] { "Bottom", "Top" }, settings.bounds.Select(b => b.name).ToArray());
				SnappingBounds top = settings.bounds[1];
				// For the unit cube mesh, the top bound is centred at local y 0.5, is 0.01 thick
				// and faces down.
				Assert.Equal(new Vector3(0, 0.5f, 0), top.bounds.center);
				Assert.Equal(new Vector3(1, 0.01f, 1), top.bounds.size);
				Assert.Equal(Vector3.down, top.direction);
				top.permissionHashes = new[] { Rig.P };
				string guid = settings.guid;

				SnappingOptions.SaveAllMeshData(new List<SnappingSettingsData> { settings.SaveVerticeData() });
				// The file lands in the temporary folder under ZALRAZO/Snapping/Main/snapping.dat.
				Assert.True(File.Exists(Path.Combine(folder, "ZALRAZO", "Snapping", "Main", "snapping.dat")));

				Rig.Start();
				// The cache is keyed by the guid's hash code, and each of the two bounds holds 4
				// points.
				SnappingSettingsData cached = SnappingOptions.snappingVerticeData[guid.GetHashCode()];
				Assert.Equal(guid, cached.guid);
				Assert.Equal(new[] { 4, 4 }, cached.localPoints.Select(p => p.Length).ToArray());
				// The same object again, from the scene: its points come from the file, not its mesh.
				GameObject again = Rig.Movable("Box", new Vector3(0, 1, 2));
				var copy = again.GetComponent<SnappingSettings>();
				copy.guid = guid;
				copy.AutoGenerateTop();
				copy.bounds[1].permissionHashes = new[] { Rig.P };
				// Emptying the shared mesh's vertices leaves the cache as the only source of the
				// four points checked below.
				again.GetComponent<MeshFilter>().sharedMesh.vertices = new Vector3[0];
				PlayerLoop.Step();

				Assert.Equal(new Vector3(0, 0.5f, 0), copy.bounds[1].localCenter);
				Assert.Equal(4, copy.bounds[1].localPoints.Length);
				// Both bounds are listed under P in surfacesBounds because the copy's Top was
				// given P as well as its Bottom.
				Assert.Equal(new[] { copy.bounds[0], copy.bounds[1] }, copy.surfacesBounds[Rig.P]);
			}
			finally
			{
				Application.dataPath = previous;
			}
		}

		[Fact]
		public void J18_AMeshCacheHoldsTheMeshAndItsVerticesInTheWorld()
		{
			Rig.Start();
			GameObject box = Rig.Movable("Box", new Vector3(0, 1, 2));
			Mesh mesh = box.GetComponent<MeshFilter>().sharedMesh;

			var cache = new MeshCache(mesh, box.transform, false, true);

			// The cube mesh has 8 corner vertices. Converted vertices and normals match
			// TransformPoint and TransformDirection applied to the mesh's own.
			Assert.Equal(8, cache.vertexCount);
			Assert.Equal(mesh.vertices, cache.vertices.ToArray());
			Assert.Equal(mesh.vertices.Select(v => box.transform.TransformPoint(v)).ToArray(), cache.convertedVertices);
			Assert.Equal(mesh.normals.Select(n => box.transform.TransformDirection(n)).ToArray(), cache.convertedNormals);
		}

		[Fact]
		public void AMeshCachedInTheSceneFileIsTakenFromItForTheSameObject()
		{
			string previous;
			UseTemporaryApplicationFolder(out previous);
			try
			{
				Rig.Start();
				GameObject box = Rig.Movable("Box", new Vector3(0, 1, 2));
				// The save folder is created before saving.
				Directory.CreateDirectory(MeshCache.GetSaveFolder());
				MeshCache.SaveAllMeshData(new List<MeshCache> { new MeshCache(box.GetComponent<MeshFilter>().sharedMesh, box.transform, false, true) });

				MeshCache.LoadAllMeshData();
				// Built from an empty mesh for the same transform, the cache still yields 8
				// vertices. Index 7 is (0.5, 0.5, 0.5), the last corner produced by CubeMesh's x,
				// y, z loops.
				var cache = new MeshCache(new Mesh(), box.transform, false, true);

				Assert.Equal(8, cache.vertexCount);
				Assert.Equal(box.transform.TransformPoint(new Vector3(0.5f, 0.5f, 0.5f)), cache.convertedVertices[7]);
			}
			finally
			{
				Application.dataPath = previous;
			}
		}
	}
}
