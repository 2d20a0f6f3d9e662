using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using ZALRAZO.Unity;

namespace ZALRAZO.Tests.Core
{
	/// <summary>
	/// The player loop of the stand-in as these tests drive it, and the little a test needs around it.
	/// </summary>
	internal static class Loop
	{
		/// <summary>
		/// A fresh scene in play mode: the loop reset and the program's BeforeSceneLoad methods run
		/// (PlayMode.Initialize among them, which puts the application in play).
		/// </summary>
		public static void Fresh()
		{
			PlayerLoop.Reset();
			PlayerLoop.RunInitializers(typeof(PlayMode).Assembly);
		}

		/// <summary>
		/// Steps the loop (about a frame per 10 ms of real time, for the program's threads) until the
		/// condition holds; false when it did not within the time.
		/// </summary>
		public static bool Until(Func<bool> condition, double seconds = 20)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (watch.Elapsed.TotalSeconds < seconds)
			{
				PlayerLoop.Step();
				if (condition())
					return true;
				System.Threading.Thread.Sleep(10);
			}
			return condition();
		}

		/// <summary>
		/// Steps the loop until that much game time has passed.
		/// </summary>
		public static void Seconds(float seconds)
		{
			float end = Time.time + seconds;
			while (Time.time < end - 0.0001f)
				PlayerLoop.Step();
		}

		/// <summary>
		/// Sets a serialized field (private ones too), as the scene file would.
		/// </summary>
		public static void Set(object target, string field, object value) => Members.Set(target, field, value);

		public static T Get<T>(object target, string field) => Members.Get<T>(target, field);

		/// <summary>
		/// An object made inactive, as a scene object is before it is loaded: add its components and
		/// set their fields, then activate it to wake them.
		/// </summary>
		public static GameObject Asleep(string name, Transform parent = null)
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			go.transform.SetParent(parent, false);
			return go;
		}

		public static GameObject Child(GameObject parent, string name, params Type[] types)
		{
			GameObject go = new GameObject(name, types);
			go.transform.SetParent(parent.transform, false);
			return go;
		}

		public static string TempFolder()
		{
			string path = Path.Combine(Path.GetTempPath(), "zalrazo-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(path);
			return path;
		}

		/// <summary>
		/// A file of the repository, found from the test's folder upwards.
		/// </summary>
		public static string Repository(string path)
		{
			for (DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
			{
				if (File.Exists(Path.Combine(dir.FullName, path)))
					return Path.Combine(dir.FullName, path);
			}
			throw new FileNotFoundException(path);
		}

		/// <summary>
		/// What the console (standard output and error, where the stand-in's Debug writes) receives
		/// while action runs.
		/// </summary>
		public static string Console(Action action)
		{
			TextWriter output = System.Console.Out, error = System.Console.Error;
			StringWriter captured = new StringWriter();
			TextWriter synchronized = TextWriter.Synchronized(captured);
			System.Console.SetOut(synchronized);
			System.Console.SetError(synchronized);
			try
			{
				action();
			}
			finally
			{
				System.Console.SetOut(output);
				System.Console.SetError(error);
			}
			return captured.ToString();
		}

		/// <summary>
		/// A parameter the code set on an Animator (the stand-in keeps them, but has no GetBool /
		/// GetFloat yet).
		/// </summary>
		public static T Parameter<T>(Animator animator, string name)
		{
			return (T)Get<System.Collections.Generic.Dictionary<string, object>>(animator, "m_Parameters")[name];
		}

		public static bool HasParameter(Animator animator, string name)
		{
			return Get<System.Collections.Generic.Dictionary<string, object>>(animator, "m_Parameters").ContainsKey(name);
		}

		/// <summary>
		/// Whether two vectors are within a millimetre.
		/// </summary>
		public static bool Near(Vector3 a, Vector3 b, float tolerance = 0.001f)
		{
			return (a - b).magnitude <= tolerance;
		}
	}
}
