using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Method, Inherited = false)]
	internal sealed class ModuleInitializerAttribute : Attribute
	{
	}
}

namespace ZALRAZO.Tests
{
	/// <summary>
	/// The licence's online activation runs the program that the registry value
	/// HKCU\Software\ZALRAZO\Tools\license names (its installer sets it), and asks the licence
	/// server only when there is none. Before any test, that value names the licence program's
	/// stand-in (stubs/License/license, which always refuses), so no test or host run started by a
	/// test asks the server.
	/// </summary>
	internal static class LicenceTool
	{
		public static readonly string path = Path.Combine(Path.GetTempPath(), "zalrazo-tests", "licence-tool", "license");

		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Install()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			for (DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
			{
				string standIn = Path.Combine(dir.FullName, "stubs", "License", "license");
				if (File.Exists(standIn))
				{
					File.Copy(standIn, path, true);
					break;
				}
			}
			Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\ZALRAZO\Tools"))
			{
				key.SetValue("license", path);
				key.Flush();
			}
		}

		/// <summary>
		/// Registers the stand-in in the registry of another HOME too, for a program started with
		/// that HOME: Mono keeps HKCU under $HOME/.mono/registry/CurrentUser, a folder per key
		/// holding its values.xml, which is copied there.
		/// </summary>
		public static void Register(string home)
		{
			string key = Path.Combine(".mono", "registry", "CurrentUser", "software", "zalrazo", "tools");
			string target = Path.Combine(home, key);
			Directory.CreateDirectory(target);
			File.Copy(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), key, "values.xml"), Path.Combine(target, "values.xml"), true);
		}
	}
}
