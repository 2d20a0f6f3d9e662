// Stand-in for the Unity engine (UnityEngine): Mesh, real vertex and index data (nothing is drawn).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals = new Vector3[0];
		// The uv channels, each kept with up to four components.
		Vector4[][] m_UVs = new Vector4[8][];
		List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
		Bounds m_Bounds;

		/// <summary>
		/// Always true here; Unity gives false for a mesh imported without read/write access.
		/// </summary>
		public bool isReadable => true;
		/// <summary>
		/// Fixed at one here; Unity counts the vertex buffers the mesh's vertex layout actually
		/// uses.
		/// </summary>
		public int vertexBufferCount => 1;
		public int vertexCount => m_Vertices.Length;

		public Vector3[] vertices
		{
			get => (Vector3[])m_Vertices.Clone();
			set
			{
				m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone();
				RecalculateBounds();
			}
		}

		public Vector3[] normals
		{
			get => (Vector3[])m_Normals.Clone();
			set => m_Normals = (Vector3[])(value ?? new Vector3[0]).Clone();
		}

		public Vector2[] uv { get => GetUVArray(0); set => m_UVs[0] = value?.Select(v => (Vector4)v).ToArray(); }

		Vector2[] GetUVArray(int channel) => m_UVs[channel] == null ? new Vector2[0] : m_UVs[channel].Select(v => (Vector2)v).ToArray();

		public void SetUVs(int channel, List<Vector3> uvs) => m_UVs[channel] = uvs?.Select(v => (Vector4)v).ToArray();

		public void GetVertices(List<Vector3> vertices)
		{
			vertices.Clear();
			vertices.AddRange(m_Vertices);
		}

		public void GetNormals(List<Vector3> normals)
		{
			normals.Clear();
			normals.AddRange(m_Normals);
		}

		public int subMeshCount
		{
			get => m_SubMeshes.Count;
			set
			{
				while (m_SubMeshes.Count < value)
					m_SubMeshes.Add(new int[0]);
				if (m_SubMeshes.Count > value)
					m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value);
			}
		}

		// All the submeshes' triangles; setting makes one submesh.
		public int[] triangles
		{
			get => m_SubMeshes.SelectMany(t => t).ToArray();
			set => m_SubMeshes = new List<int[]> { (int[])(value ?? new int[0]).Clone() };
		}

		public int[] GetTriangles(int submesh) => (int[])m_SubMeshes[submesh].Clone();
		public void GetTriangles(List<int> triangles, int submesh)
		{
			triangles.Clear();
			triangles.AddRange(m_SubMeshes[submesh]);
		}
		public int[] GetIndices(int submesh) => GetTriangles(submesh);

		public void SetTriangles(int[] triangles, int submesh)
		{
			// A submesh index past the end grows the submesh count here; Unity logs an error and
			// sets no triangles.
			if (submesh >= subMeshCount)
				subMeshCount = submesh + 1;
			m_SubMeshes[submesh] = (int[])triangles.Clone();
		}

		public Bounds bounds
		{
			get => m_Bounds;
			set => m_Bounds = value;
		}

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0)
			{
				m_Bounds = new Bounds();
				return;
			}
			Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
			foreach (Vector3 v in m_Vertices)
				b.Encapsulate(v);
			m_Bounds = b;
		}

		// Area-weighted vertex normals of the triangles.
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[m_Vertices.Length];
			int[] tris = triangles;
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				Vector3 a = m_Vertices[tris[i]], b = m_Vertices[tris[i + 1]], c = m_Vertices[tris[i + 2]];
				Vector3 face = Vector3.Cross(b - a, c - a);
				n[tris[i]] += face;
				n[tris[i + 1]] += face;
				n[tris[i + 2]] += face;
			}
			for (int i = 0; i < n.Length; i++)
				n[i] = n[i].normalized;
			m_Normals = n;
		}
	}
}
