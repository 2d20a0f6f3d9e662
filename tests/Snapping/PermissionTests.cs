/*
 * Checks the permission registry that Rig sets up, three defaults followed by P = 777, and a mount
 * point whose optionalSurface holds a permission hash.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Snapping;

namespace ZALRAZO.Tests.Snapping
{
	/// <summary>
	/// Job J17: the permission registry of SnappingOptions, and the mount points that use it.
	/// </summary>
	public class PermissionTests
	{
		[Fact]
		public void J17_ThePermissionRegistryNamesAndNumbersTheDefaultThenTheCustomPermissions()
		{
			Rig.Start();
			SnappingPermissionsManager registry = Rig.options.permissionsManager;

			// Defaults come first, so P's index is 3.
			Assert.Equal(new[] { "none", "unknown", "useID", "P" }, registry.GetAllPermissionNames());
			Assert.Equal(Rig.P, registry.GetGuidFromName("P"));
			Assert.Equal("P", registry.GetNameFromGuid(Rig.P));
			Assert.Equal(3, registry.GetIndexFromGuid(Rig.P));
			Assert.Equal(Rig.P, registry.GetGuidFromIndex(3));
			// An unknown name gives -1; an unknown hash gives the name none and the index -1.
			Assert.Equal(-1, registry.GetGuidFromName("Q"));
			Assert.Equal("none", registry.GetNameFromGuid(12345));
			Assert.Equal(-1, registry.GetIndexFromGuid(12345));
		}

		[Fact]
		public void AMountPointReservedForAnotherPermissionIsSkippedAndOneForNoneIsNot()
		{
			Rig.Start();
			SnappingSurface table = Rig.Table();
			table.useMountPoint = true;
			// optionalSurface 4242 is none of the registry's hashes and not the cube's P.
			var point = new MountPoint { localPosition = new Vector3(0, 0.5f, 0), radius = 0.3f, optionalSurface = 4242 };
			table.mountPointPositions = new[] { point };
			GameObject box = Rig.Movable("Box", new Vector3(0.5f, 1.5f, 1.5f));
			box.GetComponent<SnappingSettings>().bounds[0].useMountPoint = true;
			PlayerLoop.Step(2);
			Rig.Grab(box);

			Rig.Aim(new Vector3(0, 1, 2));
			PlayerLoop.Step(3);
			// Green: the reserved point is skipped and the cube goes onto the plain surface.
			Assert.Equal(Color.green, SnappingOptions.GetVisualTarget(Side.Right).GetColor());
			// Switching to none's hash, 0, opens the point to the cube, so the mark turns cyan.
			point.optionalSurface = Rig.options.permissionsManager.GetGuidFromName("none");
			PlayerLoop.Step(2);

			Assert.Equal(Color.cyan, SnappingOptions.GetVisualTarget(Side.Right).GetColor());
		}
	}
}
