/*
 * Tests how potentials spread over a small network. A generator drives node A, a wire joins A and
 * B, and a sensor reads B (and an optional neutral) and drives C. Circuit builds that chain with
 * the wire and sensor set up asleep, so their references are in place before they wake. Potentials
 * settle on the first PlayerLoop step, while later SetNodePotential calls spread at once. The
 * theory checks what ComputePotentials reads between two potentials, in both orders.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity.XR.ElectricalSystem;

namespace ZALRAZO.Tests.Mechanics
{
	/// <summary>
	/// D6: the electrical network: a generator sets potentials that wires and sensors carry.
	/// </summary>
	public class ElectricalTests
	{
		private static ElectricalNode Node(string name)
		{
			return new GameObject(name).AddComponent<ElectricalNode>();
		}

		/// <summary>
		/// A component whose references are set before it wakes, as a scene loads it.
		/// </summary>
		private static T Asleep<T>(string name, System.Action<T> set) where T : Component
		{
			// The object is inactive while the component is added, so Unity runs its Awake only at
			// SetActive(true), after set has filled its fields.
			var go = new GameObject(name);
			go.SetActive(false);
			T component = go.AddComponent<T>();
			set(component);
			go.SetActive(true);
			return component;
		}

		private static ElectricalSensor Circuit(out ElectricalNode a, out ElectricalNode b, out ElectricalNode c, bool wired = true, ElectricalNode neutral = null)
		{
			// The locals na and nb copy the out parameters because a C# lambda cannot capture out
			// parameters.
			ElectricalNode na = a = Node("A"), nb = b = Node("B"), nc = c = Node("C");
			Asleep<ElectricalWire>("Wire", w => { w.connectedNodes.Add(na); w.connectedNodes.Add(nb); });
			var generator = new GameObject("Generator").AddComponent<ElectricalGenerator>();
			generator.outputNodes.Add(a);
			generator.outputPotentials.Add(Potential.Line1);
			// When neutral is null, the sensor powers up from its line input alone, as the first
			// test shows; with a neutral node, it also waits for that node's potential.
			return Asleep<ElectricalSensor>("Sensor", s => { s.inputLine1 = nb; s.inputNeutral = neutral; s.outputLine1 = nc; s.wired = wired; });
		}

		[Fact]
		public void TheGeneratorsLineReachesTheSensorThroughTheWireAndPowersItsOutput()
		{
			World.New();
			ElectricalNode a, b, c;
			ElectricalSensor sensor = Circuit(out a, out b, out c);
			// Counts OnPowerOn calls to check that the event fires exactly once, not on every
			// frame.
			int on = 0;
			sensor.OnPowerOn.AddListener(() => on++);
			ElectricalNode neutral = Node("N");
			// This neutral node is outside the circuit and is used only for the voltage reading at
			// the end.
			neutral.SetNodePotential(Potential.Neutral);

			PlayerLoop.Step();

			Assert.Equal(Potential.Line1, b.potential);
			Assert.Equal(Potential.Line1, c.potential);
			Assert.True(sensor.powered);
			Assert.Equal(1, on);
			// C carries Line1 and the separate node carries Neutral, which reads as 230.
			Assert.Equal("230", ElectricalSystemManager.ComputePotentials(c.potential, neutral.potential));
		}

		[Fact]
		public void AChangeOnEitherEndOfAWireReachesTheOtherAndAnotherLineCutsTheSensor()
		{
			World.New();
			ElectricalNode a, b, c;
			ElectricalSensor sensor = Circuit(out a, out b, out c);
			int off = 0;
			sensor.OnPowerOff.AddListener(() => off++);
			PlayerLoop.Step();

			// Set from B's end with no frame step: A, across the wire, and C, through the sensor,
			// change at once, and the sensor turns off.
			b.SetNodePotential(Potential.Neutral);

			Assert.Equal(Potential.Neutral, a.potential);
			Assert.Equal(Potential.Neutral, c.potential);
			Assert.False(sensor.powered);
			Assert.Equal(1, off);
		}

		[Fact]
		public void ASensorIsPoweredOnlyOnceItsNeutralTooHasItsPotential()
		{
			World.New();
			ElectricalNode a, b, c, neutral = Node("N");
			ElectricalSensor sensor = Circuit(out a, out b, out c, neutral: neutral);
			int on = 0;
			sensor.OnPowerOn.AddListener(() => on++);

			// After one frame B has the line, but the neutral node has no potential yet, so the
			// sensor stays off.
			PlayerLoop.Step();
			Assert.Equal(Potential.Line1, b.potential);
			Assert.False(sensor.powered);
			Assert.Equal(0, on);

			// Giving the neutral its potential powers the sensor at once, with no further frame.
			neutral.SetNodePotential(Potential.Neutral);
			Assert.True(sensor.powered);
			Assert.Equal(1, on);
		}

		[Fact]
		public void AnUnwiredSensorStaysOffAndPassesNothingOn()
		{
			World.New();
			ElectricalNode a, b, c;
			// With wired false, B still gets the line but C stays at Potential.None.
			ElectricalSensor sensor = Circuit(out a, out b, out c, wired: false);
			int on = 0;
			sensor.OnPowerOn.AddListener(() => on++);

			PlayerLoop.Step();

			Assert.Equal(Potential.Line1, b.potential);
			Assert.Equal(Potential.None, c.potential);
			Assert.False(sensor.powered);
			Assert.Equal(0, on);
		}

		[Fact]
		public void NodesAreRegisteredOncePerIdUntilDestroyedAndControlNodesApart()
		{
			World.New();
			ElectricalNode first = Node("First"), twin = Node("Twin"), unnamed = Node("Unnamed");
			// Both nodes share one id, and twin becomes a control node before the frame in which
			// nodes register.
			first.iD = twin.iD = "X1";
			twin.controlNode = true;
			PlayerLoop.Step();

			Assert.Contains(first, ElectricalSystemManager.nodes);
			Assert.DoesNotContain(twin, ElectricalSystemManager.nodes);
			// A node with no id gets a generated one with this prefix and can be looked up by it.
			Assert.StartsWith("NodeDefaultID#", unnamed.iD);
			Assert.Same(unnamed, ElectricalSystemManager.GetNode(unnamed.iD));
			// Twin goes only to the control list, while first, with the same id, goes to the node
			// list.
			Assert.Equal(new[] { twin }, ElectricalSystemManager.controlNodes);

			// DestroyImmediate removes first from the registry without a frame step; clearing
			// controlNode takes twin off the control list.
			Object.DestroyImmediate(first.gameObject);
			twin.controlNode = false;
			Assert.DoesNotContain(first, ElectricalSystemManager.nodes);
			Assert.Empty(ElectricalSystemManager.controlNodes);
		}

		/// <summary>
		/// Each row is checked in both orders; FLOAT is the reading when one side is None, and ---
		/// is the reading for Positive24V against Neutral.
		/// </summary>
		[Theory]
		[InlineData(Potential.Line1, Potential.Line1, "0")]
		[InlineData(Potential.Line3, Potential.Neutral, "230")]
		[InlineData(Potential.Line2, Potential.Line1, "400")]
		[InlineData(Potential.Positive24V, Potential.Ground24V, "24")]
		[InlineData(Potential.Line1, Potential.None, "FLOAT")]
		[InlineData(Potential.Positive24V, Potential.Neutral, "---")]
		public void TheTesterReadsTheVoltageBetweenTwoPotentialsWhateverTheirOrder(Potential first, Potential second, string reading)
		{
			Assert.Equal(reading, ElectricalSystemManager.ComputePotentials(first, second));
			Assert.Equal(reading, ElectricalSystemManager.ComputePotentials(second, first));
		}
	}
}
