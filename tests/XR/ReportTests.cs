/*
 * Tests Report.Generate by placing the report script in a temporary data folder and pointing the
 * registry's python value at this machine's python3. The tests then check which files exist after
 * the run. WithPython does this set-up and restores the registry value even when a test fails.
 * Repository finds the script by walking up from the test's base folder, and Python3 takes the
 * first python3 on PATH. The tests cover HTML and PDF output with the JSON kept, a JSON flagged
 * temporary being deleted, and a relative JSON path being refused with a message on standard
 * error.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace ZALRAZO.Tests.XR
{
	/// <summary>
	/// Job P: Report.Generate runs the python that the registry names on the report script of the
	/// application's data folder (here the stand-in script stubs/Report/report.py).
	/// </summary>
	public class ReportTests
	{
		/// <summary>
		/// The current user's registry key whose "python" value names the interpreter.
		/// </summary>
		const string ToolsKey = @"Software\ZALRAZO\Tools";

		/// <summary>
		/// Runs test with the registry's python set to this machine's python3 and the report script
		/// installed under Application.dataPath, in folder; the registry value is put back after.
		/// </summary>
		static void WithPython(Action<string> test)
		{
			PlayerLoop.Reset();
			string folder = World.TempFolder();
			Application.dataPath = Path.Combine(folder, "Assets");
			// The folder, relative to the data folder, where Generate is expected to find
			// report.py.
			string scripts = Path.Combine(Application.dataPath, "Plugins", "ZALRAZO", "Assets", "Python", "Report");
			Directory.CreateDirectory(scripts);
			File.Copy(Repository("stubs/Report/report.py"), Path.Combine(scripts, "report.py"));

			// CreateSubKey opens the key if it exists. The old value is saved so that it can be
			// put back.
			RegistryKey key = Registry.CurrentUser.CreateSubKey(ToolsKey);
			object previous = key.GetValue("python");
			key.SetValue("python", Python3());
			try
			{
				test(folder);
			}
			finally
			{
				// A null value means none existed, so it is removed. Passing false to DeleteValue
				// stops it throwing if the value is already gone.
				if (previous == null)
					key.DeleteValue("python", false);
				else
					key.SetValue("python", previous);
				key.Close();
			}
		}

		static string Repository(string path)
		{
			// The nearest ancestor folder containing the path wins. FileNotFoundException is
			// thrown once the root is passed.
			for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
			{
				if (File.Exists(Path.Combine(dir.FullName, path)))
					return Path.Combine(dir.FullName, path);
			}
			throw new FileNotFoundException(path);
		}

		static string Python3()
		{
			// PATH is split on ':', its separator on Unix. First throws if no folder holds
			// python3, and a missing PATH also throws.
			return Environment.GetEnvironmentVariable("PATH").Split(':').Select(d => Path.Combine(d, "python3")).First(File.Exists);
		}

		[Fact]
		public void TheScriptRunsOnTheJsonAndTemplateAndTheReportFilesAppear()
		{
			WithPython(folder =>
			{
				string json = Path.Combine(folder, "activity.json"), template = Path.Combine(folder, "template.html");
				string html = Path.Combine(folder, "out", "report.html"), pdf = Path.Combine(folder, "out", "report.pdf");
				Directory.CreateDirectory(Path.Combine(folder, "out"));
				File.WriteAllText(json, "{\"user\": {\"name\": \"Ana\"}}");
				File.WriteAllText(template, "<h1>{{ user.name }}</h1>");

				ZALRAZO.Unity.Report.Generate(template, pdf, html, json);

				Assert.True(File.Exists(html));
				Assert.True(File.Exists(pdf));
				Assert.True(File.Exists(json));
			});
		}

		[Fact]
		public void TheTemporaryFilesAreDeletedOnceTheScriptIsDone()
		{
			WithPython(folder =>
			{
				string json = Path.Combine(folder, "temp.json"), template = Path.Combine(folder, "template.html");
				string pdf = Path.Combine(folder, "report.pdf");
				File.WriteAllText(json, "{\"score\": 3}");
				File.WriteAllText(template, "<p>{{ score }}</p>");

				// With no HTML path, only the PDF is expected. tempJsonFile makes Generate delete
				// the JSON afterwards.
				ZALRAZO.Unity.Report.Generate(template, pdf, null, json, tempJsonFile: true);

				Assert.True(File.Exists(pdf));
				Assert.False(File.Exists(json));
			});
		}

		[Fact]
		public void ARelativeJsonPathIsRefused()
		{
			WithPython(folder =>
			{
				string html = Path.Combine(folder, "report.html");
				var error = new StringWriter();
				TextWriter stderr = Console.Error;
				// Standard error is captured to read the refusal, and it is restored in finally so
				// that later output reaches the real stream.
				Console.SetError(error);
				try
				{
					ZALRAZO.Unity.Report.Generate("template.html", null, html, "activity.json");
				}
				finally
				{
					Console.SetError(stderr);
				}

				Assert.Contains("activity.json path must be absolute", error.ToString());
				// The refused call writes no report.
				Assert.False(File.Exists(html));
			});
		}
	}
}
