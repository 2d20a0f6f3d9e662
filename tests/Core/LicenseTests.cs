/*
 * Exercises the licence components inside one process. The ApplicationLicense and DeveloperLicense
 * singletons load licence files, validate serials on a thread, run the licence tool named in the
 * current user's registry, and show a UILicense panel taken from a PrefabPool. Tests that touch
 * machine state go through WithLicenceTool, which holds a cross-process file lock around Run. Run
 * moves the licence files into memory and sets the registry value, log variable and product name,
 * restoring all of them in a finally block. Results produced on the thread are awaited with
 * Loop.Until, on conditions over licenseState, userEvent, usbEvent and the tool's log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using ZALRAZO.License;
using ZALRAZO.Unity;
using ZALRAZO.Unity.License;
using ZALRAZO.Unity.License.UI;
using ZALRAZO.Unity.UI;
using ZALRAZO.Utils.Checksum;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Tests.Core
{
	/// <summary>
	/// Part 001, the licence. The native License.Decrypt module and the dongle are not here, so
	/// every serial is refused (the code's own error path); the licence tool that the registry
	/// names is the refusing stand-in stubs/License/license. The licence server is never asked:
	/// the code has no setting for its address (Network.HOSTNAME is a constant), so every test that
	/// shows the panel (which starts an activation) names the tool in the registry first.
	/// </summary>
	public class LicenseTests
	{
		/// <summary>
		/// The key is under HKEY_CURRENT_USER; Run overwrites and later restores only its license
		/// value.
		/// </summary>
		const string ToolsKey = @"Software\ZALRAZO\Tools";
		/// <summary>
		/// Becomes Application.productName during a test; the stored JSON is keyed by it and the
		/// panel shows it as the app ID.
		/// </summary>
		const string Product = "ZALRAZO core tests";

		/// <summary>
		/// Both licence files sit in License&lt;ApplicationLicense&gt;.licenseFolder; the developer
		/// file is the one the DeveloperLicense tests read and write.
		/// </summary>
		static string licenseFile
		{
			get { return Path.Combine(License<ApplicationLicense>.licenseFolder, "license.json"); }
		}

		static string developerFile
		{
			get { return Path.Combine(License<ApplicationLicense>.licenseFolder, "license.developer.json"); }
		}

		/// <summary>
		/// Runs test on a fresh loop with the registry's licence tool set to the refusing stand-in
		/// (its runs logged to the file given to test), the machine's licence files put aside and
		/// the product named; all put back after.
		/// </summary>
		static void WithLicenceTool(Action<string> test)
		{
			// The lock covers the whole of Run, its restore included, so another process never
			// sees a half-restored machine.
			using (MachineLock())
			{
				Run(test);
			}
		}

		/// <summary>
		/// The licence folder and the registry are the machine's: test runs of other processes
		/// take their turn (a file created exclusively is the lock; one older than two minutes was
		/// left by a killed run).
		/// </summary>
		static IDisposable MachineLock()
		{
			// A fixed path under the temp folder, so every process running these tests contends
			// for the same file.
			string path = Path.Combine(Path.GetTempPath(), "zalrazo-tests", "licence-files.lock");
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			Stopwatch watch = Stopwatch.StartNew();
			while (true)
			{
				try
				{
					// FileMode.CreateNew throws IOException if the file exists, and FileShare.None
					// keeps others from opening it, so only one process at a time gets the lock.
					return new Lock(new FileStream(path, FileMode.CreateNew, FileAccess.Write, FileShare.None), path);
				}
				catch (IOException)
				{
					// A lock file last written more than two minutes ago is deleted so the next
					// try can take it; after five minutes of waiting the IOException is rethrown.
					if (File.Exists(path) && DateTime.UtcNow - File.GetLastWriteTimeUtc(path) > TimeSpan.FromMinutes(2))
						File.Delete(path);
					if (watch.Elapsed > TimeSpan.FromMinutes(5))
						throw;
					System.Threading.Thread.Sleep(100);
				}
			}
		}

		sealed class Lock : IDisposable
		{
			readonly FileStream _file;
			readonly string _path;

			public Lock(FileStream file, string path)
			{
				_file = file;
				_path = path;
			}

			public void Dispose()
			{
				// The stream is closed before the file is deleted, so the next waiter's CreateNew
				// can succeed.
				_file.Dispose();
				File.Delete(_path);
			}
		}

		static void Run(Action<string> test)
		{
			Loop.Fresh();
			// One fixed place: the code keeps the first tool path it finds (Environment.licenseExePath).
			string tool = LicenceTool.path;
			// The tool's run log goes in this test's temp folder; its path is passed through an
			// environment variable that the finally block clears.
			string log = Path.Combine(Loop.TempFolder(), "tool.log");
			System.Environment.SetEnvironmentVariable("ZALRAZO_LICENSE_STANDIN_LOG", log);

			// CreateSubKey opens the key, creating it if absent; previous is null when no license
			// value existed, which the finally block uses to delete rather than restore.
			RegistryKey key = Registry.CurrentUser.CreateSubKey(ToolsKey);
			object previous = key.GetValue("license");
			key.SetValue("license", tool);
			// Take reads and deletes each licence file, so every test starts with neither; Put
			// later rewrites them or removes whatever the test created.
			byte[] application = Take(licenseFile), developer = Take(developerFile);
			string product = Application.productName;
			Application.productName = Product;
			try
			{
				test(log);
			}
			finally
			{
				PlayerLoop.Reset();
				Application.productName = product;
				Put(licenseFile, application);
				Put(developerFile, developer);
				if (previous == null)
					key.DeleteValue("license", false);
				else
					key.SetValue("license", previous);
				// Mono writes its registry lazily (a timer that may never fire before the process ends).
				key.Flush();
				key.Close();
				System.Environment.SetEnvironmentVariable("ZALRAZO_LICENSE_STANDIN_LOG", null);
			}
		}

		/// <summary>
		/// Returns null for a missing file, which Put takes to mean the file must not exist
		/// afterwards.
		/// </summary>
		static byte[] Take(string file)
		{
			if (!File.Exists(file))
				return null;
			byte[] content = File.ReadAllBytes(file);
			File.Delete(file);
			return content;
		}

		static void Put(string file, byte[] content)
		{
			// File.Delete does not throw for a missing file, so restoring "absent" works whether
			// or not the test wrote one.
			if (content == null)
				File.Delete(file);
			else
				File.WriteAllBytes(file, content);
		}

		/// <summary>
		/// The "UILicense" prefab in the scene's prefab pool, as the scene holds it.
		/// </summary>
		static void PanelPrefab()
		{
			// The pool root is inactive, so the prefab under it stays inactive in the hierarchy
			// and does not run as part of the scene.
			GameObject prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
			GameObject panel = Loop.Child(prefabs, "UILicense", typeof(RectTransform), typeof(CanvasGroup));
			UILicense ui = panel.AddComponent<UILicense>();
			ui.appID = Label(panel, "AppID");
			ui.dongleID = Label(panel, "DongleID");
			ui.checksum = Label(panel, "Checksum");
			ui.title = Label(panel, "Title");
			ui.intro = Label(panel, "Intro");
			ui.message = Label(panel, "Message");
			ui.legal = Label(panel, "Legal");
			ui.input = Loop.Child(panel, "Input", typeof(RectTransform), typeof(InputField)).GetComponent<InputField>();
			ui.image = Loop.Child(panel, "Image", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
			ui.Ok = Picture("Ok");
			ui.Fail = Picture("Fail");
			ui.Wait = Picture("Wait");
			ui.Query = Picture("Query");
			ui.Wrong = Picture("Wrong");
			ui.Web = Picture("Web");
			// The panel is registered with a PrefabPool; the tests later find the running
			// UILicense under the licence object.
			new GameObject("Pools", typeof(PrefabPool)).GetComponent<PrefabPool>().items.Add(panel);
		}

		static Text Label(GameObject panel, string name)
		{
			return Loop.Child(panel, name, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
		}

		static Sprite Picture(string name)
		{
			// A 1x1 sprite is enough, because the tests check only the name of the sprite shown in
			// panel.image.
			Sprite sprite = UnityEngine.Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
			sprite.name = name;
			return sprite;
		}

		static string Crc(string text)
		{
			// CRC-16 of the ASCII bytes as four upper-case hex digits, the form the panel's
			// checksum label is compared against.
			return Crc16.ComputeChecksum(Encoding.ASCII.GetBytes(text)).ToString("X4");
		}

		static List<LicenseData> Stored<T>(License<T> licence) where T : ZALRAZO.Unity.License.License
		{
			// Reads the licence's field named datas, the list of entries loaded from its file.
			return Loop.Get<List<LicenseData>>(licence, "datas");
		}

		[Fact]
		public void AtStartTheStoredSerialIsRefusedOnTheThreadAndThePanelLocksNavigation()
		{
			WithLicenceTool(log =>
			{
				// The entry is filed under the test's product name, so it is the one loaded at
				// start.
				string stored = "{\"version\":2,\"all\":{\"app\":{\"" + Product + "\":{\"licenses\":[{\"serial\":\"AAAA-BBBB-CCCC-DDDD\"," +
					"\"id\":\"0001-0002-0003-0004\",\"serialNumber\":7,\"applicationID\":65535,\"classic\":true}]}}}}";
				File.WriteAllText(licenseFile, stored);
				PanelPrefab();
				// Counts are taken before the licence starts, so the +1 checks below measure only
				// its panel.
				int visible = UIBase.visibleCount, modal = UIBase.modalCount, queries = 0;
				GameObject scene = Loop.Asleep("ApplicationLicense");
				ApplicationLicense component = scene.AddComponent<ApplicationLicense>();
				component.OnInputQuery.AddListener(() => queries++);
				scene.SetActive(true);
				ApplicationLicense licence = License<ApplicationLicense>.instance;

				// Unity's == null is true for a destroyed object: the added component is gone, and
				// the instance lives on an object named ApplicationLicenseManager.
				Assert.True(component == null);
				Assert.Equal("ApplicationLicenseManager", licence.name);
				// Waits until the thread has refused the serial, the tool has logged a run, and
				// both the user and USB event counts are back at 0.
				Assert.True(Loop.Until(() => licence.licenseState == LicenseState.Invalid && File.Exists(log) && licence.userEvent == 0 && licence.usbEvent == 0));
				PlayerLoop.Step(20);

				Assert.Equal("AAAA-BBBB-CCCC-DDDD", Assert.Single(Stored(licence)).serial);
				Assert.Equal(LicenseState.Invalid, licence.licenseState);
				Assert.False(licence.dongleReady);
				// The stored list still keeps the refused serial, but GetSerial returns an empty
				// string.
				Assert.Equal(string.Empty, licence.GetSerial());
				UILicense panel = licence.GetComponentInChildren<UILicense>();
				Assert.NotNull(panel);
				Assert.Equal(visible + 1, UIBase.visibleCount);
				Assert.Equal(modal + 1, UIBase.modalCount);
				Assert.Equal(1, queries);
				Assert.Equal(Product, panel.appID.text);
				Assert.StartsWith("Clé INCONNUE", panel.message.text);
				Assert.Equal("?", panel.dongleID.text);
				Assert.Equal(Color.red, panel.checksum.color);
				Assert.Equal("Fail", panel.image.sprite.name);
				Assert.True(panel.input.readOnly);
				Assert.Equal(string.Empty, panel.input.text);
				// The refusal leaves the stored file byte for byte as written.
				Assert.Equal(stored, File.ReadAllText(licenseFile));
			});
		}

		[Fact]
		public void OnlineActivationRunsTheRegistrysToolAtPanelStartAndOnF5AndItsRefusalAppliesNoSerial()
		{
			WithLicenceTool(log =>
			{
				PanelPrefab();
				new GameObject("ApplicationLicense", typeof(ApplicationLicense));
				ApplicationLicense licence = License<ApplicationLicense>.instance;
				// runs counts the log's "run" lines, one per tool start; refused holds once the
				// thread has finished and refused.
				Func<int> runs = () => File.Exists(log) ? File.ReadAllLines(log).Count(l => l == "run") : 0;
				Func<bool> refused = () => licence.licenseState == LicenseState.Invalid && licence.userEvent == 0 && licence.usbEvent == 0;

				Assert.True(Loop.Until(() => runs() == 1 && refused()));
				string[] arguments = File.ReadAllLines(log);
				// The tool is given empty dongle and target arguments, the application ID, and an
				// agent argument beginning with Unity.
				Assert.Equal(new[] { "run", "--dongle=", "--application=65535", "--target=" }, arguments.Take(4));
				Assert.StartsWith("--agent=Unity ", arguments[4]);

				// F5 held for one frame starts a second run.
				InputState.SetKey(KeyCode.F5, true);
				PlayerLoop.Step();
				InputState.SetKey(KeyCode.F5, false);
				Assert.True(Loop.Until(() => runs() == 2 && refused()));

				// With left Shift held, F5 starts nothing, so the count is still 2 afterwards.
				InputState.SetKey(KeyCode.LeftShift, true);
				InputState.SetKey(KeyCode.F5, true);
				PlayerLoop.Step();
				InputState.SetKey(KeyCode.F5, false);
				// The condition never holds, so Loop.Until just keeps frames running for its full
				// time of 1.5 before the count is read.
				Loop.Until(() => false, 1.5);
				Assert.Equal(2, runs());

				Assert.Equal(LicenseState.Invalid, licence.licenseState);
				Assert.Equal(string.Empty, licence.GetSerial());
				Assert.Equal(string.Empty, licence.GetComponentInChildren<UILicense>().input.text);
				// No licence file is written when activation is refused.
				Assert.False(File.Exists(licenseFile));
			});
		}

		/// <summary>
		/// The XR 1-* developer licence clears the dongle error (DeveloperLicense.LicenseValidate), so
		/// its panel stays editable: the serial typed is filtered, grouped, validated on the thread
		/// and refused (it is not the build's serial).
		/// </summary>
		[Fact]
		public void ThePanelTakesATypedSerialValidatesItOnTheThreadAndShowsTheRefusalAndChecksum()
		{
			WithLicenceTool(log =>
			{
				PanelPrefab();
				GameObject scene = Loop.Asleep("DeveloperLicense");
				DeveloperLicense component = scene.AddComponent<DeveloperLicense>();
				component.developerLicenseType = DeveloperLicense.Type.XR1n;
				// Sets the build's licence data on the component before activation; the serial
				// typed below differs from it, so validation refuses that serial.
				Loop.Set(component, "buildLicenseData", new LicenseData { serial = "ZZZZ-9999-ZZZZ-9999", publicDongleID = "1111-2222-3333-4444", applicationID = 3 });
				scene.SetActive(true);
				DeveloperLicense licence = License<DeveloperLicense>.instance;
				UILicense panel = null;

				Assert.True(Loop.Until(() => (panel = licence.GetComponentInChildren<UILicense>()) != null && panel.message.text.StartsWith("Licence INCORRECTE")));
				Assert.Equal("Licence développement", panel.title.text);
				Assert.Equal("Type DEV-1-*", panel.appID.text);
				Assert.Equal("1111-2222-3333-4444", panel.dongleID.text);
				Assert.False(panel.input.readOnly);

				// The input is 17 letters and digits with a dash, a * and a space; the panel keeps
				// the first 16, capitalises them and groups them by four with dashes, dropping the
				// trailing z.
				UIInput.Type(panel.input, "ab12-cd34*ef56 gh78z");

				Assert.Equal("AB12-CD34-EF56-GH78", panel.input.text);
				// The checksum is computed over the same 16 characters without dashes.
				Assert.Equal(Crc("AB12CD34EF56GH78"), panel.checksum.text);
				Assert.Equal("AB12-CD34-EF56-GH78", licence.GetSerial());
				// While the thread validates, the input is read-only, the message asks to wait and
				// userEvent is above 0; after the refusal these are undone and the checksum turns
				// yellow.
				Assert.True(panel.input.readOnly);
				Assert.StartsWith("Merci de PATIENTER", panel.message.text);
				Assert.True(licence.userEvent > 0);

				Assert.True(Loop.Until(() => File.Exists(log) && licence.licenseState == LicenseState.Invalid && licence.userEvent == 0
					&& panel.message.text.StartsWith("Licence INCORRECTE")));
				Assert.False(panel.input.readOnly);
				Assert.Equal(Color.yellow, panel.checksum.color);
				Assert.Equal("AB12-CD34-EF56-GH78", panel.input.text);
				// A refused serial is not saved to the developer file.
				Assert.False(File.Exists(developerFile));
			});
		}

		[Fact]
		public void TheChecksumIsTheCrc16OfTheSerialWithoutDashesInCapitals()
		{
			Loop.Fresh();
			ApplicationLicense licence = new GameObject("ApplicationLicense").AddComponent<ApplicationLicense>();

			// Dashes and case do not change the checksum: the lower-case undashed form matches the
			// upper-case dashed one, and an empty serial gives 0000.
			Assert.Equal("BB3D", License<ApplicationLicense>.instance.GetChecksum("1234-5678-9"));
			Assert.Equal(licence.GetChecksum("ABCD-EF12"), License<ApplicationLicense>.instance.GetChecksum("abcdef12"));
			Assert.Equal("0000", License<ApplicationLicense>.instance.GetChecksum(string.Empty));
		}

		[Fact]
		public void TheDeveloperLicenceReadsItsFileRefusesTheStoredSerialAndWritesItBackMerged()
		{
			WithLicenceTool(log =>
			{
				// Only the XR11 entry is expected in the loaded list; the CAD entry must survive
				// Save untouched.
				File.WriteAllText(developerFile, "{\"version\":1,\"all\":{\"app\":{" +
					"\"XR11\":{\"licenses\":[{\"serial\":\"AAAA-BBBB-CCCC-DDDD\",\"id\":\"0001-0002-0003-0004\",\"serialNumber\":7,\"applicationID\":1,\"classic\":true}]}," +
					"\"CAD\":{\"licenses\":[{\"serial\":\"CCCC-AAAA-DDDD-0000\",\"id\":\"0009-0009-0009-0009\",\"applicationID\":2}]}}}}");
				new GameObject("DeveloperLicense", typeof(DeveloperLicense));
				DeveloperLicense licence = License<DeveloperLicense>.instance;

				LicenseData stored = Assert.Single(Stored(licence));
				Assert.Equal("AAAA-BBBB-CCCC-DDDD", stored.serial);
				// The file's serialNumber field loads as privateDongleID.
				Assert.Equal(7u, stored.privateDongleID);
				Assert.True(stored.classic);
				Assert.Equal(LicenseState.Invalid, licence.licenseState);
				Assert.Equal(string.Empty, licence.GetSerial());

				// Save rewrites the file in the version 1 layout and merges the loaded entry back
				// in beside the CAD entry, rather than replacing the file.
				licence.Save();

				JSONNode file = JSONNode.Parse(File.ReadAllText(developerFile));
				Assert.Equal(1, file["version"].AsInt);
				JSONNode entry = file["all"]["app"]["XR11"]["licenses"][0];
				Assert.Equal("AAAA-BBBB-CCCC-DDDD", entry["serial"].AsString);
				Assert.Equal("0001-0002-0003-0004", entry["id"].AsString);
				Assert.Equal(7u, entry["serialNumber"].AsUint);
				Assert.Equal(1, file["all"]["app"]["XR11"]["licenses"].count);
				Assert.Equal("CCCC-AAAA-DDDD-0000", file["all"]["app"]["CAD"]["licenses"][0]["serial"].AsString);
			});
		}

		[Fact]
		public void AFileOfANewerFormatIsNeitherReadNorOverwritten()
		{
			WithLicenceTool(log =>
			{
				// A developer file marked version 2 is not understood: nothing is loaded, and Save
				// must leave its text exactly as written.
				string newer = "{\"version\":2,\"all\":{\"app\":{\"XR11\":{\"licenses\":[{\"serial\":\"AAAA-BBBB-CCCC-DDDD\",\"applicationID\":1}]}}}}";
				File.WriteAllText(developerFile, newer);
				new GameObject("DeveloperLicense", typeof(DeveloperLicense));
				DeveloperLicense licence = License<DeveloperLicense>.instance;

				licence.Save();

				Assert.Empty(Stored(licence));
				Assert.Equal(newer, File.ReadAllText(developerFile));
			});
		}

		[Fact]
		public void DeveloperLicenceGetFindsTheLicenceOfATypeAndValidatesItOnRequest()
		{
			WithLicenceTool(log =>
			{
				new GameObject("DeveloperLicense", typeof(DeveloperLicense));
				DeveloperLicense licence = License<DeveloperLicense>.instance;

				// Get with false returns the instance without validating; without the second
				// argument it validates and the refusal gives null, and a type other than the
				// instance's also gives null.
				Assert.Same(licence, DeveloperLicense.Get(DeveloperLicense.Type.XR11, false));
				Assert.Null(DeveloperLicense.Get(DeveloperLicense.Type.XR11));
				Assert.Null(DeveloperLicense.Get(DeveloperLicense.Type.CAD, false));
				Assert.Equal(LicenseState.Invalid, licence.licenseState);
			});
		}
	}
}
