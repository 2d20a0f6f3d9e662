/*
 * Binds a LogicBool to one Modbus coil address. Writes go out as a single-coil request to the
 * given unit, and the value is shown as one binary digit.
 */
namespace ZALRAZO.Unity.PLC
{
    public class ModbusCoil : ModbusVar<LogicBool, bool>
    {
        public ModbusCoil(LogicBool logic, ushort address) : base(logic, address)
        {
        }

        public ModbusCoil(LogicBool logic, ushort address, OnWriteValueDelegate OnWrite) : base(logic, address, OnWrite)
        {
        }

        public ModbusCoil(LogicBool logic, ushort address, Modbus.ModbusMaster modbusMaster, byte unitID, OnWriteValueDelegate OnWrite) : base(logic, address, modbusMaster, unitID, OnWrite)
        {
        }

        protected override void WriteTransaction(Modbus.ModbusMaster modbusMaster, byte unitID, Transaction transaction)
        {
            // Sends only the transaction's boolean to this coil's address, so each request writes
            // exactly one coil.
            modbusMaster.WriteSingleCoil(unitID, address, transaction.value);
        }

        protected override string GetBinaryRepresentation(bool value)
        {
            return value ? "1" : "0";
        }
    }
}
