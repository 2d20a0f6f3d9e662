/*
 * Binds a LogicWord to one Modbus holding-register address. Writes go out as a single-register
 * request, and values are shown as 16 binary digits in groups of four.
 */
namespace ZALRAZO.Unity.PLC
{
    public class ModbusRegister : ModbusVar<LogicWord, ushort>
    {
        public ModbusRegister(LogicWord logic, ushort address) : base(logic, address)
        {
        }

        public ModbusRegister(LogicWord logic, ushort address, OnWriteValueDelegate OnWrite) : base(logic, address, OnWrite)
        {
        }

        public ModbusRegister(LogicWord logic, ushort address, Modbus.ModbusMaster modbusMaster, byte unitID, OnWriteValueDelegate OnWrite) : base(logic, address, modbusMaster, unitID, OnWrite)
        {
        }

        protected override void WriteTransaction(Modbus.ModbusMaster modbusMaster, byte unitID, Transaction transaction)
        {
            modbusMaster.WriteSingleRegister(unitID, address, transaction.value);
        }

        protected override string GetBinaryRepresentation(ushort value)
        {
            // Builds the string from bit 0 upward, prepending each bit and adding a space after
            // every fourth, so 0x00A5 gives "0000 0000 1010 0101" with no leading or trailing
            // space.
            string result = string.Empty;
            int i = 0;
            while (true)
            {
                char bit = '0';
                if ((value & 1 << i) != 0)
                    bit = '1';
                result = bit + result;

                i++;
                // The loop breaks before the space check once the count reaches 16, which keeps a
                // space off the front.
                if (i == 16)
                    break;

                if (i % 4 == 0)
                    result = ' ' + result;
            }

            return result;
        }
    }
}
