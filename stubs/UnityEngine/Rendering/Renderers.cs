// Stand-in for the Unity engine (UnityEngine): Renderer and its kinds, MeshFilter; they hold their materials and
// settings and draw nothing. Renderer.material makes the renderer's own copy of its shared material, as Unity does.
using System;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_Materials = new Material[0];
		// Which slots already hold this renderer's own copy (made by .material / .materials).
		[NonSerialized] bool[] m_Instanced = new bool[0];

		public bool enabled { get; set; } = true;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;
		public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
		public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;

		public Material sharedMaterial
		{
			get => m_Materials.Length > 0 ? m_Materials[0] : null;
			set
			{
				if (m_Materials.Length == 0)
					SetMaterials(new[] { value });
				else
				{
					m_Materials[0] = value;
					Instanced()[0] = false;
				}
			}
		}

		public Material[] sharedMaterials
		{
			get => (Material[])m_Materials.Clone();
			set => SetMaterials(value);
		}

		public Material material
		{
			get => OwnCopy(0);
			set => sharedMaterial = value;
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < m_Materials.Length; i++)
					OwnCopy(i);
				return (Material[])m_Materials.Clone();
			}
			set => SetMaterials(value);
		}

		void SetMaterials(Material[] value)
		{
			m_Materials = (Material[])(value ?? new Material[0]).Clone();
			m_Instanced = new bool[m_Materials.Length];
		}

		bool[] Instanced()
		{
			if (m_Instanced == null || m_Instanced.Length != m_Materials.Length)
				m_Instanced = new bool[m_Materials.Length];
			return m_Instanced;
		}

		Material OwnCopy(int index)
		{
			if (index >= m_Materials.Length)
				return null;
			bool[] instanced = Instanced();
			if (!instanced[index] && m_Materials[index] != null)
			{
				Material copy = new Material(m_Materials[index]);
				copy.name = m_Materials[index].name + " (Instance)";
				m_Materials[index] = copy;
				instanced[index] = true;
			}
			return m_Materials[index];
		}

		// The world box around the mesh of the object's MeshFilter (or the point at the position).
		public Bounds bounds
		{
			get
			{
				Mesh mesh = (this as SkinnedMeshRenderer)?.sharedMesh ?? GetComponent<MeshFilter>()?.sharedMesh;
				// A LineRenderer with no MeshFilter beside it gets this zero-size box at its
				// position, while Unity's LineRenderer bounds enclose the line it draws.
				if (mesh == null)
					return new Bounds(transform.position, Vector3.zero);
				Matrix4x4 m = transform.localToWorldMatrix;
				Bounds local = mesh.bounds;
				Bounds world = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
				Vector3 e = local.extents;
				for (int i = 0; i < 8; i++)
					world.Encapsulate(m.MultiplyPoint3x4(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
				return world;
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
	}

	public class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[0];

		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public int numCapVertices { get; set; }
		public int numCornerVertices { get; set; }

		public int positionCount
		{
			get => m_Positions.Length;
			set => Array.Resize(ref m_Positions, Math.Max(0, value));
		}

		public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
		public Vector3 GetPosition(int index) => m_Positions[index];
	}

	public class MeshFilter : Component
	{
		Mesh m_Mesh;
		[NonSerialized] bool m_Instanced;

		public Mesh sharedMesh
		{
			get => m_Mesh;
			set
			{
				m_Mesh = value;
				m_Instanced = false;
			}
		}

		// The filter's own copy of its shared mesh, made on first use.
		public Mesh mesh
		{
			get
			{
				if (!m_Instanced && m_Mesh != null)
				{
					Mesh copy = Object.Instantiate(m_Mesh);
					copy.name = m_Mesh.name + " Instance";
					m_Mesh = copy;
					m_Instanced = true;
				}
				return m_Mesh;
			}
			set => sharedMesh = value;
		}
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1,
		TwoSided = 2,
		ShadowsOnly = 3,
	}

	public enum ReflectionProbeUsage
	{
		Off = 0,
		BlendProbes = 1,
		BlendProbesAndSkybox = 2,
		Simple = 3,
	}

	public enum LightProbeUsage
	{
		Off = 0,
		BlendProbes = 1,
		UseProxyVolume = 2,
		CustomProvided = 4,
	}

	public enum CompareFunction
	{
		Disabled = 0,
		Never = 1,
		Less = 2,
		Equal = 3,
		LessEqual = 4,
		Greater = 5,
		NotEqual = 6,
		GreaterEqual = 7,
		Always = 8,
	}

	public enum BlendMode
	{
		Zero = 0,
		One = 1,
		DstColor = 2,
		SrcColor = 3,
		OneMinusDstColor = 4,
		SrcAlpha = 5,
		OneMinusSrcColor = 6,
		DstAlpha = 7,
		OneMinusDstAlpha = 8,
		SrcAlphaSaturate = 9,
		OneMinusSrcAlpha = 10,
	}
}
