/*
 * Tests for Conveyor in three of its modes. Belt builds the belt inactive and sets its fields,
 * then activates it, so the component wakes with those values. Turned 90° about y, the belt's
 * local forward is world +x. A crate without gravity rests on the belt, so only the conveyor can
 * move it. The tests check the crate's position, its velocity and the scrolled texture offset.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity;

namespace ZALRAZO.Tests.Core
{
	/// <summary>
	/// Part 004's conveyor: the rigidbodies touching its collider move along its (local)
	/// direction at a speed that ramps up when it is switched on and down when switched off.
	/// </summary>
	public class ConveyorTests
	{
		/// <summary>
		/// A 4 m belt turned a quarter to the right (its forward is world +x), with a scrolling
		/// material, and a crate resting on it.
		/// </summary>
		static Conveyor Belt(Conveyor.Mode mode, out Rigidbody crate)
		{
			Loop.Fresh();
			GameObject belt = Loop.Asleep("Belt");
			belt.transform.rotation = Quaternion.Euler(0, 90, 0);
			belt.AddComponent<BoxCollider>().size = new Vector3(1, 0.2f, 4);
			belt.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Belt" };
			Conveyor conveyor = belt.AddComponent<Conveyor>();
			conveyor.mode = mode;
			conveyor.direction = Vector3.forward;
			conveyor.normal = Vector3.up;
			conveyor.materialObject = belt;
			conveyor.materialTextureDirection = new Vector2(1, 0);
			conveyor.speed = 1;
			conveyor.acceleration = 0.5f;
			conveyor.deceleration = 0.5f;
			belt.SetActive(true);

			GameObject box = new GameObject("Crate", typeof(BoxCollider), typeof(Rigidbody));
			box.GetComponent<BoxCollider>().size = Vector3.one * 0.4f;
			// The belt's top is at y 0.1 and the crate's bottom at 0.28 − 0.2 = 0.08, so the
			// colliders overlap by 0.02 and touch.
			box.transform.position = new Vector3(-1, 0.28f, 0);
			crate = box.GetComponent<Rigidbody>();
			crate.useGravity = false;
			return conveyor;
		}

		[Fact]
		public void ATouchingBodyIsCarriedAlongTheBeltAtItsSpeedAndTheTextureScrolls()
		{
			Conveyor conveyor = Belt(Conveyor.Mode.SetPosition, out Rigidbody crate);
			GameObject apart = new GameObject("Apart", typeof(BoxCollider), typeof(Rigidbody));
			apart.transform.position = new Vector3(0, 3, 0);
			apart.GetComponent<Rigidbody>().useGravity = false;
			// The first 0.6 s lets the belt get going. Over the next 0.5 s at speed 1, the crate
			// moves 0.5 m in x only and the texture offset x grows by the same 0.5. The body at y
			// 3 touches nothing and does not move.
			Loop.Seconds(0.6f);
			float start = crate.position.x;
			Vector2 offset = conveyor.GetComponent<Renderer>().material.mainTextureOffset;

			Loop.Seconds(0.5f);

			Assert.Equal(start + 0.5f, crate.position.x, 2);
			Assert.Equal(0.28f, crate.position.y, 3);
			Assert.Equal(0f, crate.position.z, 3);
			Assert.Equal(offset.x + 0.5f, conveyor.GetComponent<Renderer>().material.mainTextureOffset.x, 2);
			Assert.Equal(new Vector3(0, 3, 0), apart.transform.position);
		}

		[Fact]
		public void RelativeImpulsesPushATurnedBodyAlongTheBelt()
		{
			Belt(Conveyor.Mode.AddRelativeForceWithImpulse, out Rigidbody crate);
			// The crate is turned like the belt, so a force relative to the crate still pushes it
			// along world +x, with no z.
			crate.rotation = Quaternion.Euler(0, 90, 0);

			Loop.Seconds(0.6f);

			Assert.True(crate.velocity.x > 0.1f);
			Assert.Equal(0f, crate.velocity.z, 3);
		}

		[Fact]
		public void SwitchedOffItStopsTheBodiesAndRampsDownAndSetVelocityDrivesTheirVelocity()
		{
			Conveyor conveyor = Belt(Conveyor.Mode.SetVelocity, out Rigidbody crate);
			Loop.Seconds(0.6f);
			Assert.True(Loop.Near(new Vector3(1, 0, 0), crate.velocity));

			// Switching off zeroes the touching body's velocity at once. Within three steps it
			// ramps down from speed 1 to between 0.5 and 0.99.
			conveyor.active = false;
			Assert.Equal(Vector3.zero, crate.velocity);
			PlayerLoop.Step(3);
			Assert.InRange(crate.velocity.x, 0.5f, 0.99f);
			Loop.Seconds(0.6f);
			// Once the ramp-down is over, a zeroed velocity stays zero.
			crate.velocity = Vector3.zero;
			PlayerLoop.Step(3);

			Assert.Equal(Vector3.zero, crate.velocity);
		}
	}
}
