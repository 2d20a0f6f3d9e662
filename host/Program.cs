using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Host
{
	/// <summary>
	/// The Unity application's start: Host.exe --user Classic|Cave|Rift|Vive [--assist]
	/// [--frames N] [--input &lt;file&gt;|-]. It builds the scene for that user, runs N frames of the
	/// player loop in real time (PlayerLoop.frameTime each), feeding the input script's events,
	/// then closes the application as its window would, and prints one summary line.
	/// </summary>
	public static class Program
	{
		const string Usage = "usage: Host.exe --user Classic|Cave|Rift|Vive [--assist] [--frames N] [--input <file>|-]";

		public static int Main(string[] args)
		{
			XRUser? user = null;
			bool assist = false;
			int frames = 300;
			string input = null;
			try
			{
				for (int i = 0; i < args.Length; i++)
				{
					switch (args[i])
					{
						case "--user":
							user = (XRUser)Enum.Parse(typeof(XRUser), args[++i], true);
							break;
						case "--assist":
							assist = true;
							break;
						case "--frames":
							frames = int.Parse(args[++i], CultureInfo.InvariantCulture);
							break;
						case "--input":
							input = args[++i];
							break;
						default:
							throw new ArgumentException("unknown option " + args[i]);
					}
				}
				if (user == null)
				{
					throw new ArgumentException("--user is missing");
				}
			}
			catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
			{
				Console.Error.WriteLine(e.Message);
				Console.Error.WriteLine(Usage);
				return 2;
			}

			InputScript script;
			try
			{
				script = ReadInput(input);
			}
			catch (Exception e) when (e is IOException || e is FormatException || e is UnauthorizedAccessException)
			{
				Console.Error.WriteLine(e.Message);
				return 2;
			}

			PlayerLoop.RunInitializers(typeof(XRPlayer).Assembly);
			InputScript.ConnectDevices();
			Scene scene = Scene.Build(user.Value, assist);
			// A restart loads the scene again.
			PlayerLoop.sceneBuilder = name => scene = Scene.Build(user.Value, assist);

			Stopwatch clock = Stopwatch.StartNew();
			int frame = 0;
			while (frame < frames && !PlayerLoop.quitRequested)
			{
				frame++;
				script.Apply(frame);
				PlayerLoop.Step();
				// Unity's frames follow the wall clock; so do the threads of the program.
				int wait = (int)(frame * PlayerLoop.frameTime * 1000 - clock.ElapsedMilliseconds);
				if (wait > 0)
				{
					System.Threading.Thread.Sleep(wait);
				}
			}

			Console.WriteLine(Summary(scene, frame));
			if (!PlayerLoop.quitRequested)
			{
				Application.Quit();
			}
			PlayerLoop.Reset();
			return 0;
		}

		static InputScript ReadInput(string input)
		{
			if (input == null)
			{
				return InputScript.Parse(new StringReader(string.Empty));
			}
			if (input == "-")
			{
				return InputScript.Parse(Console.In);
			}
			using (StreamReader reader = File.OpenText(input))
			{
				return InputScript.Parse(reader);
			}
		}

		/// <summary>
		/// Frames run, who the active user is and where its feet are, the licence state and the
		/// panels open (the licence panel counts).
		/// </summary>
		static string Summary(Scene scene, int frames)
		{
			IUser user = NotifyManager.isActiveUserAssigned ? NotifyManager.instance.activeUser : null;
			var license = ZALRAZO.Unity.License.License<ZALRAZO.Unity.License.ApplicationLicense>.instance;
			return string.Format(CultureInfo.InvariantCulture,
				"Summary: frames {0}, active user {1}, feet at ({2:0.00}, {3:0.00}, {4:0.00}), facing {5:0}°, licence {6}, panels open {7}{8}",
				frames,
				user != null ? user.GetType().Name : "none",
				user != null ? user.footPosition.x : 0, user != null ? user.footPosition.y : 0, user != null ? user.footPosition.z : 0,
				user != null ? user.transform.eulerAngles.y : 0,
				license != null ? license.licenseState.ToString() : "none",
				ZALRAZO.Unity.UI.UIBase.visibleCount,
				PlayerLoop.quitRequested ? ", quit by the user" : string.Empty);
		}
	}
}
