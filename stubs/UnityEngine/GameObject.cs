// Stand-in for the Unity engine (UnityEngine): GameObject, a named node holding components, with activation,
// tags, layers and the component and object searches of Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum PrimitiveType
	{
		Sphere = 0,
		Capsule = 1,
		Cylinder = 2,
		Cube = 3,
		Plane = 4,
		Quad = 5,
	}

	/// <summary>
	/// Unlike Unity's GameObject, this stub has no CompareTag, SendMessage, FindWithTag or
	/// FindGameObjectsWithTag.
	/// </summary>
	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
		[NonSerialized] internal Transform m_Transform;
		[NonSerialized] internal bool m_ActiveSelf = true;
		// The scene of a root object (children take their root's).
		[NonSerialized] internal int m_Scene;
		string m_Tag = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, typeof(Transform)) { }

		public GameObject(string name, params Type[] components) : this(name, components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform))
		{
			foreach (Type type in components)
				if (type != typeof(Transform) && type != typeof(RectTransform))
					AddComponent(type);
		}

		// A bare object with its transform only, no messages run: the first step of a clone or an asset.
		internal GameObject(string name, Type transformType)
		{
			this.name = name;
			m_Scene = SceneManager.activeHandle;
			m_Transform = (Transform)Activator.CreateInstance(transformType, true);
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
		}

		public Transform transform => m_Transform;
		public GameObject gameObject => this;
		/// <summary>
		/// Any int is kept as the layer here; Unity takes only layers 0 to 31 and logs an error for
		/// others.
		/// </summary>
		public int layer { get; set; }
		public bool isStatic { get; set; }

		/// <summary>
		/// Any string is taken as a tag in this stub, and null becomes Untagged; Unity throws for a
		/// tag not defined in its tag manager.
		/// </summary>
		public string tag { get => m_Tag; set => m_Tag = value ?? "Untagged"; }

		public bool activeSelf => m_ActiveSelf;
		public bool activeInHierarchy =>
			!m_Destroyed && !m_IsAsset && m_ActiveSelf && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value)
				return;
			m_ActiveSelf = value;
			PlayerLoop.RefreshActivation(this);
		}

		public Scene scene => m_IsAsset ? new Scene(0) : new Scene(transform.root.gameObject.m_Scene);

		// ---- Components ----

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type componentType)
		{
			Component component = AddComponentInternal(componentType);
			if (component != null)
				PlayerLoop.RefreshComponent(component);
			return component;
		}

		// Adds the component (and those it requires) without running any message.
		internal Component AddComponentInternal(Type componentType)
		{
			if (componentType == null || componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
			{
				Debug.LogError("AddComponent: can't add a component of type " + componentType);
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform))
					m_Transform.ReplaceBy((Transform)Activator.CreateInstance(typeof(RectTransform), true));
				return m_Transform;
			}
			foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
					if (required != null && GetComponent(required) == null)
						AddComponent(required);
			Component component = (Component)Activator.CreateInstance(componentType, true);
			Cloner.FillSerializedNulls(component);
			component.m_GameObject = this;
			component.m_IsAsset = m_IsAsset;
			m_Components.Add(component);
			return component;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type) => m_Components.FirstOrDefault(type.IsInstanceOfType);
		public Component GetComponent(string type) => m_Components.FirstOrDefault(c => c.GetType().Name == type || c.GetType().FullName == type);

		public T[] GetComponents<T>() => m_Components.OfType<T>().ToArray();

		// Only objects active in the hierarchy are searched, unless includeInactive.
		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		public Component GetComponentInChildren(Type type, bool includeInactive) =>
			SelfAndDescendants(includeInactive).Select(go => go.GetComponent(type)).FirstOrDefault(c => c != null);

		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) =>
			SelfAndDescendants(includeInactive).SelectMany(go => go.m_Components.OfType<T>()).ToArray();

		public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
		public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
		public Component GetComponentInParent(Type type, bool includeInactive) =>
			SelfAndAncestors(includeInactive).Select(go => go.GetComponent(type)).FirstOrDefault(c => c != null);

		public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
		public T[] GetComponentsInParent<T>(bool includeInactive) =>
			SelfAndAncestors(includeInactive).SelectMany(go => go.m_Components.OfType<T>()).ToArray();

		// Depth first, this object first; an inactive branch is skipped unless includeInactive.
		internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				yield break;
			yield return this;
			foreach (Transform child in m_Transform.m_Children.ToArray())
				foreach (GameObject go in child.gameObject.SelfAndDescendants(includeInactive))
					yield return go;
		}

		IEnumerable<GameObject> SelfAndAncestors(bool includeInactive)
		{
			for (Transform t = m_Transform; t != null; t = t.parent)
				if (includeInactive || t.gameObject.activeInHierarchy)
					yield return t.gameObject;
		}

		// An object with a renderer and a collider of the primitive's size; its mesh is a blank one of that name.
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			Mesh mesh = new Mesh { name = type.ToString() };
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
			switch (type)
			{
				case PrimitiveType.Sphere:
					go.AddComponent<SphereCollider>();
					mesh.bounds = new Bounds(Vector3.zero, Vector3.one);
					break;
				case PrimitiveType.Capsule:
					go.AddComponent<CapsuleCollider>();
					mesh.bounds = new Bounds(Vector3.zero, new Vector3(1f, 2f, 1f));
					break;
				case PrimitiveType.Cylinder:
					go.AddComponent<CapsuleCollider>();
					mesh.bounds = new Bounds(Vector3.zero, new Vector3(1f, 2f, 1f));
					break;
				case PrimitiveType.Cube:
					go.AddComponent<BoxCollider>();
					mesh.bounds = new Bounds(Vector3.zero, Vector3.one);
					break;
				case PrimitiveType.Plane:
					mesh.bounds = new Bounds(Vector3.zero, new Vector3(10f, 0f, 10f));
					go.AddComponent<MeshCollider>().sharedMesh = mesh;
					break;
				case PrimitiveType.Quad:
					mesh.bounds = new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f));
					go.AddComponent<MeshCollider>().sharedMesh = mesh;
					break;
			}
			return go;
		}

		// ---- Searches over the scene ----

		// Every scene object, roots in creation order, each followed by its descendants.
		internal static IEnumerable<GameObject> AllInHierarchyOrder() =>
			s_Live.OfType<GameObject>().Where(go => !go.m_IsAsset && go.transform.parent == null).ToArray()
				.SelectMany(root => root.SelfAndDescendants(true));

		// By name, or by path ("a/b/c", "/root/child"); active objects only.
		public static GameObject Find(string name)
		{
			if (name == null)
				return null;
			string[] parts = name.Split('/');
			bool fromRoot = name.StartsWith("/");
			if (fromRoot)
				parts = parts.Skip(1).ToArray();
			foreach (GameObject go in AllInHierarchyOrder())
			{
				if (!go.activeInHierarchy || go.name != parts[parts.Length - 1])
					continue;
				Transform t = go.transform;
				bool match = true;
				for (int i = parts.Length - 2; i >= 0 && match; i--)
				{
					t = t.parent;
					match = t != null && t.name == parts[i];
				}
				if (match && (!fromRoot || t.parent == null))
					return go;
			}
			return null;
		}

		internal override void DestroyNow() => PlayerLoop.DestroyGameObject(this);
	}
}
