using System;
using ZALRAZO.CAD.Data;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ZALRAZO.Extensions;
using JetBrains.Annotations;
using ZALRAZO.Utils;
using ZALRAZO.Unity.SystemProcess;

namespace ZALRAZO.CAD.TDXML.Implementation.ModelRep
{
	sealed class Shell
	{
		public MeshData[] meshes;
		
		Thread thread;
		int id;
		bool weldVertices;
		long startTime;

		public long elapsedTime
		{
			get { return (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - startTime; }
		}

		internal float progress;

		Color[] subMeshColors;

		public void Start(int id, bool weldVertices)
		{
			this.id = id;
			this.weldVertices = weldVertices;
			
			startTime = (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);
            thread.Start();
		}

		public bool isAlive { get { return thread != null && thread.threadIsAlive; } }

		public Shell(List<Triangle> triangles, int materialId, Color[] colors, ReferenceRep referenceRep)
		{
			thread = null;
			progress = 0;
			subMeshColors = null;

			this.subMeshColors = colors;
			
			thread = new Thread();
            thread.terminateWaitDelay = 5;
            thread.Create(() =>
			{
				try
				{
					this.ProcessShell(triangles, materialId, referenceRep);
				}
				catch(Exception exception)
				{
					Logging.Error("Exception {0} while processing shell {1}", exception.Message, this.id);
				}
            }, System.Threading.ThreadPriority.BelowNormal);
		}

		public void ProcessShell(List<Triangle> triangles, int materialId, ReferenceRep referenceRep)
		{
			progress = 0f;

			var maximumUvs = 0;
			for(int i = 0; i < triangles.Count; i++)
			{
				if(triangles[i].UV1 != null && triangles[i].UV1.Length > maximumUvs)
				{
					maximumUvs = triangles[i].UV1.Length;
				}
			}

			var subMeshCount = subMeshColors.Length;
			var triangleDictionary = new List<int>[subMeshCount];
			var index = 0;
			var points = new HashList<TrianglePoint>();
			var uvs = default(List<Vector2>[]);

			var maxTrianglesPerMesh = triangles.Count * 3;

			//for vertices welding operation
			int invalidVerticeCount = 0;
			if(maximumUvs > 0)
			{
				uvs = new List<Vector2>[maximumUvs];
				for(int i = 0; i < maximumUvs; i++)
				{
					uvs[i] = new List<Vector2>();
				}
			}


			// Make triangles
			var progressString = string.Format("Processing shell {0}", id);
			for(int t = 0; t < triangles.Count; t++)
			{
				index = this.FindColorIndex(triangles[t].color);
				if(triangleDictionary[index] == null)
				{
					triangleDictionary[index] = new List<int>(maxTrianglesPerMesh);
				}

				if(this.TryAddNewTriangle(triangleDictionary[index], points, uvs, triangles[t].V1, triangles[t].N1, triangles[t].UV1, maximumUvs) == false)
				{
					++invalidVerticeCount;
				}
				if(this.TryAddNewTriangle(triangleDictionary[index], points, uvs, triangles[t].V2, triangles[t].N2, triangles[t].UV2, maximumUvs) == false)
				{
					++invalidVerticeCount;
				}
				if(this.TryAddNewTriangle(triangleDictionary[index], points, uvs, triangles[t].V3, triangles[t].N3, triangles[t].UV3, maximumUvs) == false)
				{
					++invalidVerticeCount;
				}

				progress = (float)t / (triangles.Count - 1);

				// progress info
				var triangleCount = 0;
				foreach(var triangleDico in triangleDictionary)
				{
					if(triangleDico != null)
					{
						triangleCount += triangleDico.Count;
					}
				}
				var reducedVerticePercent = ((float)invalidVerticeCount / ((float)triangleCount * 3)) * 100;
#if !UNITY_WEBPLAYER || UNITY_EDITOR
				Logging.Progress(progressString, string.Format("Processing sub-mesh ({0}/{1}) ({2} triangles) ({3} points) (Vertices reduction {4:0.00}%)", index + 1, subMeshCount, triangleCount, points.count, reducedVerticePercent), progress);
#endif
			}
#if !UNITY_WEBPLAYER || UNITY_EDITOR
			Logging.ProgressDone(progressString);
#endif
			// Create mesh arrays for submeshes
			meshes = new MeshData[1];
			{
				// Create array of vertices, triangles and uvs
				meshes[0] = new MeshData
				{
					repId = referenceRep.id.ToString(),
					name = referenceRep.name,
					materialId = materialId,
					vertices = new List<Vector3>(points.count),
					normals = new List<Vector3>(points.count),
				};
				var pointList = points.items;
				for(int index2 = 0; index2 < pointList.Count; index2++)
				{
					var triPoint = pointList[index2];
					meshes[0].vertices.Add(triPoint.vertice);
					meshes[0].normals.Add(triPoint.normal);
				}

				// Set the number of sub meshes used by this reference3D
				meshes[0].SetSubMeshCount(subMeshCount);
				for(int i = 0; i < subMeshCount; i++)
				{
					meshes[0].SetIndexes(triangleDictionary[i], i);
				}
				meshes[0].SetColors(subMeshColors);

				// Set all uvs for this mesh
				for(int i = 0; i < maximumUvs; i++)
				{
					meshes[0].AddUVs(uvs[i]);
				}
			}
			progress = 1;
		}

		private void AddNewTriangle(List<int> triangles, HashList<TrianglePoint> points, List<Vector2>[] uvs, TrianglePoint trianglePoint, UV[] uv, int maxUvs)
		{
			int newIndex = points.count;
			trianglePoint.index = newIndex;
			points.Add(trianglePoint);
			triangles.Add(newIndex);

			if(maxUvs > 0)
			{
				for(int i = 0; i < maxUvs; i++)
				{
					if(uv == null || i >= uv.Length)
					{
						uvs[i].Add(Vector2.zero);
						continue;
					}
					uvs[i].Add(uv[i].position);
				}
			}
		}

		private bool TryAddNewTriangle(List<int> triangles, HashList<TrianglePoint> points, List<Vector2>[] uvs, Vector3 v, Vector3 n, UV[] uv, int maxUvs)
		{
			var bAdded = false;
			var triangePoint = new TrianglePoint
			{
				vertice = v,
				normal = n,
			};
			if(!weldVertices || !points.Contains(triangePoint))
			{
				AddNewTriangle(triangles, points, uvs, triangePoint, uv, maxUvs);
				bAdded = true;
			}
			else
			{
				var index = -1;
				for(int i = points.count - 1; i >= 0; i--)
				{
					if(points.list[i] == triangePoint)
					{
						index = i;
						break;
					}
				}
				
				if(index < 0)
				{
					Logging.Text("[ERROR] Point not found");
				}
				else
				{
					triangles.Add(index);
				}
			}
			
			return bAdded;
		}

		private int FindColorIndex(Color color)
		{
			for(int i = 0; i < subMeshColors.Length; i++)
			{
				if(subMeshColors[i] == color)
				{
					return i;
				}
			}
			return 0;
		}
	}
}
