/*
 * Tests logic values and their Modbus bindings by driving them by hand. Each test resets the scene
 * with Loop.Fresh, sets values, and then calls Update or CheckTime itself, so writes and reverts
 * happen only when the test asks. Register and coil writes go to a ModbusMaster whose reads return
 * what was written. Each binding's callback records the address together with the value or its bit
 * string. The timed test also steps PlayerLoop, because a value's set time comes from the loop's
 * clock.
 */
using System.Collections.Generic;
using Modbus;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity.PLC;

namespace ZALRAZO.Tests.Core
{
	/// <summary>
	/// Part 013's PLC values: logic values with change, error and memorise flags and a timed
	/// revert, and their Modbus coils and registers (the stand-in master keeps what is written).
	/// </summary>
	public class PlcTests
	{
		[Fact]
		public void AChangedValueIsWrittenOnceToItsRegisterOrCoilWithItsBitString()
		{
			Loop.Fresh();
			ModbusMaster master = new ModbusMaster();
			var written = new List<string>();
			LogicWord speed = new LogicWord("speed");
			LogicBool motor = new LogicBool("motor");
			// The register is bound to address 40 on slave 3. Its callback gets the address, the
			// value and a bit string grouped in fours, so 0x00A5 arrives as "0000 0000 1010 0101".
			ModbusRegister register = new ModbusRegister(speed, 40, master, 3, (address, value, bits) => written.Add(address + "=" + bits));
			ModbusCoil coil = new ModbusCoil(motor, 7, master, 3, (address, value, bits) => written.Add(address + "=" + bits));

			speed.value = 0x00A5;
			motor.value = true;
			register.Update();
			coil.Update();
			// The second pair of Update calls finds no new change and writes nothing, so the list
			// holds exactly two entries.
			register.Update();
			coil.Update();

			Assert.Equal(new ushort[] { 0x00A5 }, master.ReadHoldingRegisters(3, 40, 1));
			Assert.Equal(new[] { true }, master.ReadCoils(3, 7, 1));
			// Reading slave 2 at the same address gives 0, which shows the write reached only
			// slave 3.
			Assert.Equal(new ushort[] { 0 }, master.ReadHoldingRegisters(2, 40, 1));
			Assert.Equal(new[] { "40=0000 0000 1010 0101", "7=1" }, written);
			// Update clears the change flag once the value has been written.
			Assert.False(speed.isUpdated);
			Assert.False(motor.isUpdated);
		}

		[Fact]
		public void WritesWaitInOrderUntilTheVariableHasAMaster()
		{
			Loop.Fresh();
			LogicWord level = new LogicWord("level");
			var values = new List<ushort>();
			// This register has no master, so its writes wait in a queue instead of being sent.
			ModbusRegister register = new ModbusRegister(level, 12, (address, value, bits) => values.Add(value));
			level.value = 1;
			register.Update();
			level.value = 2;
			register.Update();
			Assert.Empty(values);

			// Assigning a master and calling Update once sends both queued values in order. The
			// register then holds the last one, 2.
			register.modbusMaster = new ModbusMaster();
			register.Update();

			Assert.Equal(new ushort[] { 1, 2 }, values);
			Assert.Equal(new ushort[] { 2 }, register.modbusMaster.ReadHoldingRegisters(0, 12, 1));
		}

		[Fact]
		public void ALogicValueFlagsRealChangesAndKeepsItsErrorAcrossAReset()
		{
			Loop.Fresh();
			LogicUDINT count = new LogicUDINT("count", 5);

			// Assigning 5, the same as the initial value, does not count as a change.
			count.value = 5;
			Assert.False(count.isUpdated);
			count.value = 9;
			Assert.True(count.isUpdated);
			Assert.Equal(5u, count.previousValue);
			Assert.True(count == 9u);
			Assert.Equal(9u, (uint)count);
			// Reset clears isUpdated and isMemorized but leaves errorReported set. Only ClearError
			// clears that flag.
			count.ReportError();
			count.Memorize();
			count.Reset();
			Assert.False(count.isUpdated);
			Assert.False(count.isMemorized);
			Assert.True(count.errorReported);
			count.ClearError();
			Assert.False(count.errorReported);
			Assert.Equal(0f, count.valueSetTime);
		}

		/// <summary>
		/// A value with a timing is a pulse: once the timing has passed on the player loop's clock
		/// (PreDefaultTime), CheckTime puts the value back, once.
		/// </summary>
		[Fact]
		public void ATimedValueRevertsOnceItsTimeIsUp()
		{
			Loop.Fresh();
			LogicBool pulse = new LogicBool("pulse", 1f);
			LogicWord untimed = new LogicWord("untimed");
			// One step first moves the clock past zero, so the set time can be checked as
			// positive.
			PlayerLoop.Step();
			pulse.value = true;
			untimed.value = 4;
			float set = pulse.valueSetTime;
			Assert.True(set > 0);

			var seen = new List<bool>();
			// The value is still true at frame 40 and must be false by frame 150. Because seen
			// records only transitions, { true, false } proves the value reverted exactly once and
			// never flipped back.
			for (int frame = 0; frame < 150; frame++)
			{
				PlayerLoop.Step();
				pulse.CheckTime();
				untimed.CheckTime();
				if (seen.Count == 0 || seen[seen.Count - 1] != pulse.value)
					seen.Add(pulse.value);
				if (frame == 40)
					Assert.True(pulse.value);
			}

			Assert.Equal(new[] { true, false }, seen);
			// A value with no timing keeps its 4, however often CheckTime is called.
			Assert.Equal((ushort)4, untimed.value);
		}
	}
}
