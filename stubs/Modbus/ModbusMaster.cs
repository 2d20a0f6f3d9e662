// Stand-in for the Modbus library (Modbus.ModbusMaster): no Modbus device is here, so the master keeps the
// coils and registers written to it per unit and address.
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
	}
}
