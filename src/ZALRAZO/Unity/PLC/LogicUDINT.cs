/*
 * Holds a named 32-bit unsigned PLC value in LogicBase; the constructors default value or timing
 * to zero, and TimeUp reverts value to _previousValue.
 */
using System;

namespace ZALRAZO.Unity.PLC
{
    [Serializable]
    public class LogicUDINT : LogicBase<uint>
    {
        public LogicUDINT(string name, uint value = 0, float timing = 0) : base(name, value, timing)
        {
        }

        public LogicUDINT(string name, uint value) : base(name, value, 0)
        {

        }

        public LogicUDINT(string name, float timing) : base(name, 0, timing)
        {

        }

        protected override void TimeUp()
        {
            value = _previousValue;
        }
    }
}
