// Stand-in for the Modbus library (Modbus.ModbusMaster): no Modbus device is here, so the master keeps the
// coils and registers written to it per unit and address, and reads them back (false/0 where nothing was written).
using System.Collections.Generic;

namespace Modbus
{
	public class ModbusMaster
	{
		readonly Dictionary<KeyValuePair<byte, ushort>, bool> coils = new Dictionary<KeyValuePair<byte, ushort>, bool>();
		readonly Dictionary<KeyValuePair<byte, ushort>, ushort> registers = new Dictionary<KeyValuePair<byte, ushort>, ushort>();

		public void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value)
		{
			coils[new KeyValuePair<byte, ushort>(slaveAddress, coilAddress)] = value;
		}

		public void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value)
		{
			registers[new KeyValuePair<byte, ushort>(slaveAddress, registerAddress)] = value;
		}

		public bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
		{
			var values = new bool[numberOfPoints];
			for (int i = 0; i < numberOfPoints; i++)
				coils.TryGetValue(new KeyValuePair<byte, ushort>(slaveAddress, (ushort)(startAddress + i)), out values[i]);
			return values;
		}

		public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
		{
			var values = new ushort[numberOfPoints];
			for (int i = 0; i < numberOfPoints; i++)
				registers.TryGetValue(new KeyValuePair<byte, ushort>(slaveAddress, (ushort)(startAddress + i)), out values[i]);
			return values;
		}
	}
}
