/*
 * Holds a named 16-bit unsigned PLC value in LogicBase; the constructors default value or timing
 * to zero, and TimeUp reverts value to _previousValue.
 */
using System;

namespace ZALRAZO.Unity.PLC
{
    [Serializable]
    public class LogicWord : LogicBase<ushort>
    {
        public LogicWord(string name, ushort value = 0, float timing = 0) : base(name, value, timing)
        {
        }

        public LogicWord(string name, ushort value) : base(name, value, 0)
        {

        }

        public LogicWord(string name, float timing) : base(name, 0, timing)
        {

        }

        protected override void TimeUp()
        {
            value = _previousValue;
        }
    }
}
