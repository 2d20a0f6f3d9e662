using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity;

namespace ZALRAZO.Tests.Core
{
	/// <summary>
	/// Part 004's 1-euro filters: a tracked transform smoothed onto another, once a frame.
	/// </summary>
	public class FilterTests
	{
		[Fact]
		public void TheFiltersSmoothAJumpOfTheSourceAndCopyItWhenInactive()
		{
			Loop.Fresh();
			Transform source = new GameObject("Tracker").transform, target = new GameObject("Shown").transform;
			PositionFilter position = new PositionFilter();
			RotationFilter rotation = new RotationFilter();
			System.Action frame = () =>
			{
				PlayerLoop.Step();
				position.Update(source, target);
				rotation.Update(source, target);
			};
			frame();
			source.position = new Vector3(1, 0, 0);
			source.rotation = Quaternion.Euler(0, 90, 0);

			frame();

			Assert.Equal(0.0498f, target.position.x, 3);
			Assert.Equal(0.0498f * 90, Quaternion.Angle(Quaternion.identity, target.rotation), 1);
			for (int i = 0; i < 300; i++)
				frame();
			Assert.True(Loop.Near(source.position, target.position));
			Assert.True(Quaternion.Angle(source.rotation, target.rotation) < 0.1f);

			position.active = rotation.active = false;
			source.position = new Vector3(5, 5, 5);
			source.rotation = Quaternion.Euler(10, 20, 30);
			frame();
			Assert.Equal(source.position, target.position);
			Assert.Equal(source.rotation, target.rotation);
		}

		/// <summary>
		/// With beta the cutoff rises with the speed, so a moving source is followed more
		/// closely; the rotation filter does it as the position filter does at the same speed
		/// (0.6 m/s, 0.6 rad/s, 120 samples a second).
		/// </summary>
		[Fact]
		public void WithBetaAFasterSourceIsFollowedMoreCloselyByBothFilters()
		{
			Loop.Fresh();
			float slow = Lags(0f, out float slowTurn), fast = Lags(1f, out float fastTurn);

			Assert.Equal(0.095f, slow, 3);
			Assert.Equal(slow, slowTurn, 3);
			Assert.InRange(fast, 0.05f, 0.07f);
			Assert.InRange(fastTurn, fast * 0.85f, fast * 1.15f);
		}

		/// <summary>
		/// How far (m) and how much (rad) the targets lag after a second of steady motion.
		/// </summary>
		static float Lags(float beta, out float turnLag)
		{
			Transform source = new GameObject("Tracker").transform, target = new GameObject("Shown").transform;
			PositionFilter position = new PositionFilter { beta = beta };
			RotationFilter rotation = new RotationFilter { beta = beta };
			for (int i = 0; i < 120; i++)
			{
				source.position = new Vector3(0.005f * i, 0, 0);
				source.rotation = Quaternion.AngleAxis(0.005f * i * Mathf.Rad2Deg, Vector3.up);
				position.Update(source, target);
				rotation.Update(source, target);
			}
			turnLag = Quaternion.Angle(source.rotation, target.rotation) * Mathf.Deg2Rad;
			return source.position.x - target.position.x;
		}
	}
}
