using System;

namespace ZALRAZO.Unity.PLC
{
    /// <summary>
    /// Boolean logic value, the type carried by Modbus coils.
    /// </summary>
    [Serializable]
    public class LogicBool : LogicBase<bool>
    {
        public LogicBool(string name, bool value = false, float timing = 0) : base(name, value, timing)
        {
        }

        public LogicBool(string name, bool value) : base(name, value, 0)
        {
        }

        public LogicBool(string name, float timing) : base(name, false, timing)
        {
        }

        /// <summary>
        /// Reverts to the previous value once the timing expires, as the word types do.
        /// </summary>
        protected override void TimeUp()
        {
            value = _previousValue;
        }
    }
}
