using System.Collections.Generic;

namespace ZALRAZO.Unity.PLC
{
    /// <summary>
    /// Binds a logic value to one Modbus address. <see cref="Update"/> queues the value each time
    /// the logic value has changed, then sends the queue to the Modbus master (when there is one),
    /// calling the write callback with each value sent and its bit string.
    /// </summary>
    public abstract class ModbusVar<TLogic, TValue> where TLogic : LogicBase<TValue>
    {
        /// <summary>
        /// A value waiting to be written.
        /// </summary>
        public class Transaction
        {
            public readonly TValue value;

            public Transaction(TValue value)
            {
                this.value = value;
            }
        }

        public delegate void OnWriteValueDelegate(ushort address, TValue value, string binaryRepresentation);

        public readonly TLogic logic;
        public readonly ushort address;
        public Modbus.ModbusMaster modbusMaster;
        public byte unitID;

        private readonly OnWriteValueDelegate _onWrite;
        private readonly Queue<Transaction> _transactions = new Queue<Transaction>();

        protected ModbusVar(TLogic logic, ushort address) : this(logic, address, null, 0, null)
        {
        }

        protected ModbusVar(TLogic logic, ushort address, OnWriteValueDelegate OnWrite) : this(logic, address, null, 0, OnWrite)
        {
        }

        protected ModbusVar(TLogic logic, ushort address, Modbus.ModbusMaster modbusMaster, byte unitID, OnWriteValueDelegate OnWrite)
        {
            this.logic = logic;
            this.address = address;
            this.modbusMaster = modbusMaster;
            this.unitID = unitID;
            _onWrite = OnWrite;
        }

        /// <summary>
        /// Queues the logic value when it changed (clearing its change flag), then sends every
        /// queued value if a master is set.
        /// </summary>
        public void Update()
        {
            if (logic.isUpdated)
            {
                _transactions.Enqueue(new Transaction(logic.value));
                logic.Reset();
            }

            if (modbusMaster == null)
                return;

            while (_transactions.Count > 0)
            {
                Transaction transaction = _transactions.Dequeue();
                WriteTransaction(modbusMaster, unitID, transaction);
                if (_onWrite != null)
                    _onWrite(address, transaction.value, GetBinaryRepresentation(transaction.value));
            }
        }

        protected abstract void WriteTransaction(Modbus.ModbusMaster modbusMaster, byte unitID, Transaction transaction);

        protected abstract string GetBinaryRepresentation(TValue value);
    }
}
