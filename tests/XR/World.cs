using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using ZALRAZO.Host;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.XR
{
	/// <summary>
	/// Starts the application in the test's process as the host does: a fresh player loop, the
	/// scene for a user type, the users' settings in a temporary folder.
	/// </summary>
	internal static class World
	{
		/// <summary>
		/// The scene of the host for user; objects makes what else the scene holds (the objects of
		/// a part), loaded before the player wakes.
		/// </summary>
		public static Scene Start(XRUser user, bool assist = false, Action objects = null)
		{
			// The previous test's application closes first (XRPlayer keeps the chosen rig until then).
			Application.Quit();
			PlayerLoop.Reset();
			// A test that reset the world without closing the application leaves that rig behind:
			// forget it, as a new process would.
			foreach (string name in new[] { "_runtimeUser", "_runtimeCollaborative" })
			{
				typeof(XRPlayer).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			}
			PlayerLoop.RunInitializers(typeof(XRPlayer).Assembly);
			InputScript.ConnectDevices();
			folder = TempFolder();
			// A restart loads the scene again.
			PlayerLoop.sceneBuilder = name => Build(user, assist, objects);
			return Build(user, assist, objects);
		}

		static Scene Build(XRUser user, bool assist, Action objects)
		{
			objects?.Invoke();
			Scene scene = Scene.Build(user, assist);
			foreach (UserBase u in scene.root.GetComponentsInChildren<UserBase>(true))
			{
				u.userPath = Path.Combine(folder, "Default");
			}
			return scene;
		}

		/// <summary>
		/// A box collider of size, at position, with the components given.
		/// </summary>
		public static GameObject Box(string name, Vector3 position, Vector3 size, params Type[] types)
		{
			GameObject go = new GameObject(name, new[] { typeof(BoxCollider) }.Concat(types).ToArray());
			go.transform.position = position;
			go.GetComponent<BoxCollider>().size = size;
			return go;
		}

		/// <summary>
		/// The temporary folder of the test's users.
		/// </summary>
		public static string folder { get; private set; }

		public static IUser activeUser
		{
			get { return NotifyManager.instance.activeUser; }
		}

		public static string TempFolder()
		{
			string path = Path.Combine(Path.GetTempPath(), "zalrazo-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(path);
			return path;
		}

		/// <summary>
		/// Presses a key for one frame: down in the first step, up in the next.
		/// </summary>
		public static void Tap(KeyCode key)
		{
			InputState.SetKey(key, true);
			PlayerLoop.Step();
			InputState.SetKey(key, false);
			PlayerLoop.Step();
		}

		/// <summary>
		/// Runs Host.exe as a user does, with HOME in a temporary folder where the licence program
		/// stand-in is registered; returns its output (standard output, then standard error).
		/// </summary>
		public static string[] RunHost(string input, params string[] args)
		{
			string home = TempFolder();
			LicenceTool.Register(home);
			string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Host.exe");
			var info = new ProcessStartInfo("mono", string.Join(" ", new[] { exe }.Concat(args).Concat(new[] { "--input", "-" }).Select(a => "\"" + a + "\"")))
			{
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			info.EnvironmentVariables["HOME"] = home;
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (Process process = Process.Start(info))
			{
				var error = process.StandardError.ReadToEndAsync();
				process.StandardInput.Write(input);
				process.StandardInput.Close();
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return (output + error.Result).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToArray();
			}
		}
	}
}
