/*
 * Checks that XRLoader resets itself to the origin and links to the ReplayManager singleton. It
 * then checks saving and loading of application and user manifests, and the rewriting of #define
 * lines in an installer script. The manifest and installer tests reset the player loop instead of
 * starting a world.
 */
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.XR
{
	/// <summary>
	/// Job B: XRLoader keeps the loader at the origin. Job O: the application manifest and its
	/// installer defines.
	/// </summary>
	public class LoaderAndManifestTests
	{
		[Fact]
		public void TheLoaderStaysAtTheOriginAndShowsTheReplaySingletons()
		{
			World.Start(XRUser.Classic);
			var loader = new GameObject("XRLoader").AddComponent<XRLoader>();
			loader.transform.position = new Vector3(1, 2, 3);
			loader.transform.rotation = Quaternion.Euler(0, 90, 0);

			// One frame is enough to move the loader back to the origin and clear its rotation.
			PlayerLoop.Step();

			Assert.Equal(Vector3.zero, loader.transform.position);
			Assert.Equal(Quaternion.identity, loader.transform.rotation);
			Assert.Same(ReplayManager.instance, loader.replayManagerInstance);
		}

		[Fact]
		public void AManifestIsSavedAndLoadedBack()
		{
			PlayerLoop.Reset();
			string file = Path.Combine(World.TempFolder(), "app", "manifest.json");
			var data = new Manifest.Data { applicationName = "Training", applicationPath = "Training.exe", windowWidth = 1280, type = Manifest.Data.Type.Tool };

			Assert.True(data.Save(file));
			var loaded = new Manifest.Data();
			loaded.Load(file);

			Assert.Equal("Training", loaded.applicationName);
			// productName is never set here; it must come back as the upper-case form of
			// applicationName.
			Assert.Equal("TRAINING", loaded.productName);
			Assert.Equal(1280, loaded.windowWidth);
			Assert.Equal(Manifest.Data.Type.Tool, loaded.type);
			// Save with no path must return false on data that was loaded from a file.
			Assert.False(loaded.Save());
		}

		[Fact]
		public void AUserManifestLoadedAndSavedAgainKeepsTheUser()
		{
			PlayerLoop.Reset();
			string file = Path.Combine(World.TempFolder(), "Ann Smith", "manifest.json");
			new UserManifest.Data { firstname = "Ann", lastname = "Smith", birthdate = new System.DateTime(1990, 5, 12) }.Save(file);

			var loaded = new UserManifest.Data();
			loaded.Load(file);
			// The file is loaded, written back with no path and loaded again, and it must still
			// hold the names and the birth date.
			loaded.Save();
			var again = new UserManifest.Data();
			again.Load(file);

			Assert.Equal("Ann", again.firstname);
			Assert.Equal("Smith", again.lastname);
			Assert.Equal(new System.DateTime(1990, 5, 12), again.birthdate);
		}

		[Fact]
		public void TheDistFileDefinesAreRewrittenAndReadBack()
		{
			PlayerLoop.Reset();
			string file = Path.Combine(World.TempFolder(), "dist.iss");
			// The script holds a comment line, an old define and a section header; the export must
			// leave the first and last lines untouched.
			File.WriteAllText(file, "; installer\n#define Out \"old\"\n[Setup]\n");
			var manifest = new GameObject("Manifest").AddComponent<Manifest>();
			manifest.data = new Manifest.Data { applicationName = "Training", applicationPath = "Training.exe", outPath = @"\\server\apps", GUID = "{1234}" };

			manifest.ExportToDistFile(file);
			manifest.data.outPath = null;
			manifest.data.GUID = null;
			// outPath and GUID are cleared before the import, so the values checked below can only
			// come from the file.
			manifest.ImportFromDistFile(file);

			string text = File.ReadAllText(file);
			Assert.StartsWith("; installer\n", text);
			Assert.Contains("[Setup]\n", text);
			Assert.Equal(@"\\server\apps", manifest.data.outPath);
			Assert.Equal("{1234}", manifest.data.GUID);
		}
	}
}
