/*
 * Checks that FloorCustomSlope accepts a teleport only while it is a teleportation target and the
 * hit surface is no steeper than its maximumSlopeAngle, whose default lets 30° through but not
 * 45°.
 */
using UnityEngine;
using Xunit;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.Mechanics
{
	/// <summary>
	/// D11: a floor that takes teleports up to its own slope limit.
	/// </summary>
	public class FloorTests
	{
		private static bool Allows(FloorCustomSlope floor, float slope)
		{
			// Tilting the up vector by slope degrees about x gives a surface normal that far from
			// vertical.
			var hit = new RaycastHit { normal = Quaternion.Euler(slope, 0, 0) * Vector3.up };
			return floor.AllowTeleportation(null, ref hit, 90);
		}

		[Fact]
		public void TeleportsLandOnSlopesUnderTheFloorsOwnLimitOnlyWhenItIsATarget()
		{
			World.New();
			var floor = new GameObject("Ramp").AddComponent<FloorCustomSlope>();

			Assert.True(Allows(floor, 30));
			Assert.False(Allows(floor, 45));
			floor.maximumSlopeAngle = 60;
			Assert.True(Allows(floor, 45));
			floor.teleportationTarget = false;
			Assert.False(Allows(floor, 0));
		}
	}
}
