/*
 * Holds one mesh's geometry (vertex and normal lists, per-submesh triangle index arrays,
 * per-vertex colours, UV sets and a material id) and writes it to or rebuilds it from
 * ThreeDXMLWriter and ThreeDXMLReader field by field. The Setups methods fill it during loading.
 * SetSubMeshCount allocates the outer index array before SetIndexes fills each submesh. AddUVs
 * appends UV sets and records where each one ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ZALRAZO.CAD.Serialization;
using UnityEngine;

namespace ZALRAZO.CAD.Data
{
	public sealed class MeshData
	{
		/// <summary>
		/// Stays "-1" until a representation id is assigned.
		/// </summary>
		public string repId = "-1";
		public string name;

		public int subMeshCount
		{
			get
			{
				return _subMeshCount;
			}
			set
			{
				_subMeshCount = value;
			}
		}

		private int _subMeshCount = 1;

		public List<Vector3> vertices;
		public List<Vector3> normals;

		public int[][] indexes;
		public UnityEngine.Color[] colors;

		public List<Vector2> uvs;
		public List<int> uvsIndexes;

		public int materialId;

		public MeshData()
		{
			vertices = new List<Vector3>();
			normals  = new List<Vector3>();
		}

		/// <summary>
		/// Reads fields in exactly the order GetObjectData writes them, so changing either order
		/// alone misreads every field after the change.
		/// </summary>
		public MeshData(SerializationInfo info, StreamingContext context)
		{
			ThreeDXMLReader reader = ThreeDXMLReader.GetReader(info);

			repId = reader.ReadString();
			name  = reader.ReadString();

			vertices = reader.ReadVector3List();
			normals  = reader.ReadVector3List();
			
			colors = reader.ReadColorArray();
			indexes = reader.Read2DInt32Array();
			// The submesh count is not stored; it is recovered from the number of index arrays.
			_subMeshCount = indexes.Length;
			uvs = reader.ReadVector2List();
			uvsIndexes = reader.ReadIntList();
			materialId = reader.ReadInt32();
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			ThreeDXMLWriter writer = ThreeDXMLWriter.GetWriter();

			writer.Write(repId);
			writer.Write(name);

			writer.Write(vertices);
			writer.Write(normals);

			writer.Write(colors);
			writer.Write(indexes);
			writer.Write(uvs);
			writer.Write(uvsIndexes);

			writer.Write(materialId);

			writer.AddToInfo(info);
		}

		#region Setups

		internal void SetVertices(List<Vector3> vertices)
		{
			// Copies into a new list, so later changes to the caller's list do not reach this
			// mesh.
			this.vertices = new List<Vector3>(vertices.Count);
			this.vertices.AddRange(vertices);
		}

		internal void SetNormals(List<Vector3> normals)
		{
			this.normals = new List<Vector3>(normals.Count);
			this.normals.AddRange(normals);
		}

		internal void SetColors(Color[] colors)
		{
			this.colors = colors;
		}

		internal void SetSubMeshCount(int subMesh)
		{
			this.indexes = new int[subMesh][];
		}

		/// <summary>
		/// SetSubMeshCount must run first, or indexes is null. An existing array for the submesh is
		/// reused rather than resized, so it must already hold at least triangles.Count entries.
		/// </summary>
		internal void SetIndexes(List<int> triangles, int subMeshId)
		{
			if (indexes[subMeshId] == null)
			{
				indexes[subMeshId] = new int[triangles.Count];
			}

			for (int i = 0; i < triangles.Count; i ++)
			{
				indexes[subMeshId][i] = triangles[i];
			}
		}

		internal void AddUVs(List<Vector2> uvs)
		{
			if (this.uvs == null)
			{
				this.uvs = new List<Vector2>();
				this.uvsIndexes = new List<int>();
			}

			this.uvs.AddRange(uvs);
			// uvsIndexes keeps the running total after each set. Adding 4 and then 6 coordinates
			// gives [4, 10], so set k ends at its own entry and starts at the previous one.
			this.uvsIndexes.Add(this.uvs.Count);
		}

		#endregion
	}
}
