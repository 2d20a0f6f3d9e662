// Stand-in for the Unity engine's player loop (not a Unity API): the host and the tests drive the frames with
// Step(), start afresh with Reset() and run the [RuntimeInitializeOnLoadMethod] methods with RunInitializers().
// It also runs the messages (Awake, OnEnable, Start, Update...) of the MonoBehaviours, by reflection as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
	public static class PlayerLoop
	{
		static float s_FrameTime = 0.02f;
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> s_Messages = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();
		// Counts the phases of the frames, so that a coroutine waits for the next phase of its kind.
		static int s_Phase;

		static PlayerLoop() => Time.Reset(s_FrameTime);

		// The game time of one frame, in seconds (0.02 by default, as Time.fixedDeltaTime: one FixedUpdate a frame).
		public static float frameTime
		{
			get => s_FrameTime;
			set => s_FrameTime = value;
		}

		// Set by Application.Quit.
		public static bool quitRequested { get; internal set; }

		// Called by a LoadScene, once the old scene's objects are destroyed and before sceneLoaded: the host builds the
		// new scene's objects here.
		public static Action<string> sceneBuilder;

		// Raised once a frame, after every Update and before LateUpdate (for the stand-ins of plug-ins, e.g. DOTween).
		public static event Action onUpdate;

		// Raised at the end of Reset (for the stand-ins of plug-ins to drop their own state).
		public static event Action onReset;

		// ---- Frames ----

		public static void Step(int frames)
		{
			for (int i = 0; i < frames; i++)
				Step();
		}

		// One frame: Start, FixedUpdate, Update, coroutines, LateUpdate, end of frame, then destroys and scene loads.
		public static void Step()
		{
			Time.Advance(s_FrameTime);
			InputState.NextFrame();

			foreach (MonoBehaviour b in Behaviours())
				if (b.m_Running && !b.m_Started)
				{
					b.m_Started = true;
					object result = Send(b, "Start");
					if (result is IEnumerator routine && b.m_Running)
						StartCoroutine(b, routine);
				}

			while (Time.fixedTime + Time.fixedDeltaTime <= Time.exactTime + 0.00001)
			{
				Time.fixedTime += Time.fixedDeltaTime;
				Time.s_InFixedStep = true;
				try
				{
					SendToStarted("FixedUpdate");
					SendCollisions();
					ResumeCoroutines(Coroutine.Wait.FixedUpdate);
				}
				finally
				{
					Time.s_InFixedStep = false;
				}
			}

			SendToStarted("Update");
			onUpdate?.Invoke();
			ResumeCoroutines(Coroutine.Wait.NextFrame);
			ResumeCoroutines(Coroutine.Wait.Seconds);
			SendToStarted("LateUpdate");
			ResumeCoroutines(Coroutine.Wait.EndOfFrame);

			ProcessDestroyQueue();
			ProcessSceneLoad();
		}

		// A fresh world for a new run or test: every object destroyed (their OnDisable/OnDestroy run), the clock,
		// the input, the scene, the player prefs and the quit request back to their start.
		public static void Reset()
		{
			foreach (GameObject go in Object.s_Live.OfType<GameObject>().Where(go => go.transform.parent == null).ToArray())
				DestroyGameObject(go);
			foreach (Object obj in Object.s_Live.ToArray())
				obj.DestroyNow();
			s_Coroutines.Clear();
			s_DestroyQueue.Clear();
			Time.Reset(s_FrameTime);
			InputState.Reset();
			SceneManager.Reset("Main");
			quitRequested = false;
			PlayerPrefs.Clear();
			onReset?.Invoke();
		}

		// Calls the static methods marked [RuntimeInitializeOnLoadMethod]: BeforeSceneLoad ones first, then the others.
		public static void RunInitializers(Assembly assembly)
		{
			Type[] types;
			try
			{
				types = assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				types = e.Types.Where(t => t != null).ToArray();
			}
			List<MethodInfo> methods = types
				.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				.Where(m => m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false) && m.GetParameters().Length == 0)
				.ToList();
			foreach (RuntimeInitializeLoadType loadType in new[] { RuntimeInitializeLoadType.BeforeSceneLoad, RuntimeInitializeLoadType.AfterSceneLoad })
				foreach (MethodInfo method in methods)
					if (method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>().loadType == loadType)
						Call(() => method.Invoke(null, null));
		}

		// ---- Messages ----

		static IEnumerable<MonoBehaviour> Behaviours() => Object.s_Live.OfType<MonoBehaviour>().ToArray();

		static void SendToStarted(string message)
		{
			foreach (MonoBehaviour b in Behaviours())
				if (b.m_Running && b.m_Started)
					Send(b, message);
		}

		// Calls the method of that name taking these arguments (any access, declared on the class or a base class).
		internal static object Send(Object target, string message, params object[] args)
		{
			MethodInfo method = FindMessage(target.GetType(), message, args.Select(a => a.GetType()).ToArray());
			if (method == null || target.m_Destroyed)
				return null;
			object result = null;
			Call(() => result = method.Invoke(target, args));
			return result;
		}

		// Each fixed step, OnCollisionStay goes to both sides of every pair of solid colliders whose world bounds
		// touch, where at least one side has a non-kinematic rigidbody.
		static void SendCollisions()
		{
			Collider[] solids = Object.s_Live.OfType<Collider>().Where(c => c.enabled && !c.isTrigger && c.gameObject.activeInHierarchy).ToArray();
			for (int i = 0; i < solids.Length; i++)
				for (int j = i + 1; j < solids.Length; j++)
				{
					Collider a = solids[i], b = solids[j];
					Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
					if (ra == rb || !(ra != null && !ra.isKinematic || rb != null && !rb.isKinematic) || !a.bounds.Intersects(b.bounds))
						continue;
					SendCollision(a, b);
					SendCollision(b, a);
				}
		}

		static void SendCollision(Collider self, Collider other)
		{
			Collision collision = new Collision { collider = other };
			Rigidbody body = self.attachedRigidbody;
			foreach (GameObject go in new[] { self.gameObject, body != null ? body.gameObject : null }.Where(g => g != null).Distinct())
				foreach (MonoBehaviour b in go.GetComponents<MonoBehaviour>())
					if (b.m_Running && b.m_Started)
						Send(b, "OnCollisionStay", collision);
		}

		static MethodInfo FindMessage(Type type, string message, Type[] parameters)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, message);
			if (s_Messages.TryGetValue(key, out MethodInfo found))
				return found;
			// The engine's core classes (namespace UnityEngine) have no messages; stand-ins of its modules and plug-ins may.
			for (Type t = type; t != null && !(t.Assembly == typeof(Object).Assembly && t.Namespace == "UnityEngine"); t = t.BaseType)
			{
				found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
					null, parameters, null);
				if (found != null)
					break;
			}
			s_Messages[key] = found;
			return found;
		}

		// An exception in a script is logged and the frame goes on, as in Unity.
		static void Call(Action action)
		{
			try
			{
				action();
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
		}

		// ---- Activation ----

		// After an object was activated, deactivated, re-parented, cloned: each behaviour below gets Awake, OnEnable
		// or OnDisable as its new state asks.
		internal static void RefreshActivation(GameObject root)
		{
			foreach (GameObject go in root.SelfAndDescendants(true).ToArray())
				foreach (Component component in go.m_Components.ToArray())
					RefreshComponent(component);
		}

		internal static void RefreshComponent(Component component)
		{
			if (!(component is Behaviour b) || b.m_Destroyed || b.gameObject == null)
				return;
			bool active = b.gameObject.activeInHierarchy;
			if (active && !b.m_Awoken)
			{
				b.m_Awoken = true;
				Send(b, "Awake");
				if (b.m_Destroyed)
					return;
				active = b.gameObject.activeInHierarchy;
			}
			bool run = active && b.enabled;
			if (run && !b.m_Running)
			{
				b.m_Running = true;
				Send(b, "OnEnable");
			}
			else if (!run && b.m_Running)
			{
				b.m_Running = false;
				Send(b, "OnDisable");
			}
			if (!active && b is MonoBehaviour mb)
				StopCoroutines(mb);
		}

		internal static void StartScriptable(ScriptableObject so)
		{
			Send(so, "Awake");
			Send(so, "OnEnable");
		}

		// ---- Destruction ----

		internal static void ScheduleDestroy(Object obj, float delay) =>
			s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(delay, 0f)));

		static void ProcessDestroyQueue()
		{
			foreach (KeyValuePair<Object, float> entry in s_DestroyQueue.ToArray())
				if (entry.Value <= Time.time + 0.00001f)
				{
					s_DestroyQueue.Remove(entry);
					if (entry.Key != null)
						entry.Key.DestroyNow();
				}
		}

		internal static void DestroyGameObject(GameObject root)
		{
			if (root.m_Destroyed)
				return;
			GameObject[] all = root.SelfAndDescendants(true).ToArray();
			foreach (GameObject go in all)
				foreach (Behaviour b in go.m_Components.OfType<Behaviour>().ToArray())
					if (b.m_Running)
					{
						b.m_Running = false;
						Send(b, "OnDisable");
					}
			foreach (GameObject go in all)
				foreach (Behaviour b in go.m_Components.OfType<Behaviour>().ToArray())
					if (b.m_Awoken)
						Send(b, "OnDestroy");
			Transform parent = root.transform.m_Parent;
			parent?.m_Children.Remove(root.transform);
			foreach (GameObject go in all)
			{
				foreach (Component component in go.m_Components.ToArray())
				{
					if (component is MonoBehaviour mb)
						StopCoroutines(mb);
					component.MarkDestroyed();
				}
				go.MarkDestroyed();
			}
		}

		internal static void DestroyComponent(Component component)
		{
			if (component.m_Destroyed)
				return;
			if (component is Transform && component.gameObject != null)
			{
				Debug.LogError("Destroying the transform component is not allowed; destroy the game object instead.");
				return;
			}
			if (component is Behaviour b)
			{
				if (b.m_Running)
				{
					b.m_Running = false;
					Send(b, "OnDisable");
				}
				if (b.m_Awoken)
					Send(b, "OnDestroy");
			}
			if (component is MonoBehaviour mb)
				StopCoroutines(mb);
			component.gameObject?.m_Components.Remove(component);
			component.MarkDestroyed();
		}

		internal static void DestroyScriptable(ScriptableObject so)
		{
			if (so.m_Destroyed)
				return;
			Send(so, "OnDisable");
			Send(so, "OnDestroy");
			so.MarkDestroyed();
		}

		// ---- Scenes and quit ----

		static void ProcessSceneLoad()
		{
			string sceneName = SceneManager.s_PendingScene;
			if (sceneName == null)
				return;
			SceneManager.s_PendingScene = null;
			int oldScene = SceneManager.activeHandle;
			foreach (GameObject root in new Scene(oldScene).GetRootGameObjects())
				DestroyGameObject(root);
			SceneManager.Unload(oldScene);
			SceneManager.activeHandle = SceneManager.NewScene(sceneName);
			Time.levelLoadTime = Time.time;
			sceneBuilder?.Invoke(sceneName);
			SceneManager.RaiseSceneLoaded(SceneManager.GetActiveScene(), LoadSceneMode.Single);
		}

		internal static void Quit()
		{
			foreach (MonoBehaviour b in Behaviours())
				if (b.m_Awoken)
					Send(b, "OnApplicationQuit");
			quitRequested = true;
		}

		// ---- Coroutines ----

		// Runs the routine at once up to its first yield, as Unity does.
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			if (owner.gameObject == null || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine coroutine = new Coroutine(owner, routine);
			s_Coroutines.Add(coroutine);
			Advance(coroutine);
			return coroutine;
		}

		static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
				if (c.m_Owner == owner && !c.m_Done)
				{
					Finish(c, false);
					if (c.m_Child != null)
						Finish(c.m_Child, false);
				}
		}

		static void ResumeCoroutines(Coroutine.Wait wait)
		{
			s_Phase++;
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.m_Done || c.m_Wait != wait || c.m_WaitPhase >= s_Phase)
					continue;
				if (wait == Coroutine.Wait.NextFrame && c.m_WaitFrame >= Time.frameCount)
					continue;
				if (wait == Coroutine.Wait.Seconds && (c.m_WaitFrame >= Time.frameCount || Time.time < c.m_ResumeTime))
					continue;
				Advance(c);
			}
			s_Coroutines.RemoveAll(c => c.m_Done);
		}

		// Moves the routine to its next yield and records what it now waits for.
		static void Advance(Coroutine c)
		{
			bool more;
			try
			{
				more = c.m_Routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (!more)
			{
				Finish(c, true);
				return;
			}
			c.m_WaitFrame = Time.frameCount;
			c.m_WaitPhase = s_Phase;
			switch (c.m_Routine.Current)
			{
				case WaitForSeconds seconds:
					c.m_Wait = Coroutine.Wait.Seconds;
					c.m_ResumeTime = Time.time + seconds.m_Seconds;
					break;
				case WaitForEndOfFrame _:
					c.m_Wait = Coroutine.Wait.EndOfFrame;
					break;
				case WaitForFixedUpdate _:
					c.m_Wait = Coroutine.Wait.FixedUpdate;
					break;
				case Coroutine child:
					WaitFor(c, child);
					break;
				case IEnumerator nested:
					WaitFor(c, StartCoroutine(c.m_Owner, nested));
					break;
				default:
					c.m_Wait = Coroutine.Wait.NextFrame;
					break;
			}
		}

		static void WaitFor(Coroutine parent, Coroutine child)
		{
			if (child == null || child.m_Done)
			{
				// Nothing to wait for: go on at the next frame.
				parent.m_Wait = Coroutine.Wait.NextFrame;
				return;
			}
			parent.m_Wait = Coroutine.Wait.Child;
			parent.m_Child = child;
			child.m_Parent = parent;
		}

		// A finished child resumes its parent at once.
		static void Finish(Coroutine c, bool resumeParent)
		{
			c.m_Done = true;
			Coroutine parent = c.m_Parent;
			c.m_Parent = null;
			if (parent != null && !parent.m_Done && parent.m_Child == c)
			{
				parent.m_Child = null;
				if (resumeParent)
					Advance(parent);
				else
					parent.m_Wait = Coroutine.Wait.NextFrame;
			}
		}
	}
}
