using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ZALRAZO.Tests.Tools
{
	/// <summary>
	/// Runs one of the shipped command-line tools under Mono, as a user or a parent process does,
	/// and returns its standard output.
	/// </summary>
	internal static class ToolProcess
	{
		public static string[] Run(string exe, params string[] args)
		{
			var info = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) }.Concat(args).Select(a => "\"" + a + "\"")))
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
			};
			using (var process = Process.Start(info))
			{
				var output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToArray();
			}
		}

		public static string TempFolder()
		{
			var folder = Path.Combine(Path.GetTempPath(), "zalrazo-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}
	}
}
