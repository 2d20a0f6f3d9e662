/*
 * Produces a square-wave boolean from Unity's Time.time, like a PLC system clock bit. Each Type
 * picks a half period: S4 is 0.01 s, S5 is 0.1 s, S6 is 1 s and S7 is 60 s. Reading value computes
 * the phase on demand. The constructor records the start time and the first switching point.
 * Output reports false until that point passes, then derives the state from the time elapsed since
 * construction.
 */
using System;
using UnityEngine;

namespace ZALRAZO.Unity.PLC
{
    [Serializable]
    public class SystemTimer
    {
        public enum Type
        {
            S4,
            S5,
            S6,
            S7
        }

        public Type type;

        private bool _value;
        private float _nextEvent;
        private float _previousEvent;

        public SystemTimer(Type type)
        {
            this.type = type;

            float rate = 0;
            switch (type)
            {
                case Type.S4:
                    rate = 0.01f;
                    break;
                case Type.S5:
                    rate = 0.1f;
                    break;
                case Type.S6:
                    rate = 1f;
                    break;
                case Type.S7:
                    rate = 60f;
                    break;
            }

            _previousEvent = Time.time;
            _nextEvent = _previousEvent + rate;
        }

        public bool value
        {
            get
            {
                return Output();
            }
        }

        private bool Output()
        {
            if (Time.time > _nextEvent)
            {
                float rate = 0;
                switch (type)
                {
                    case Type.S4:
                        rate = 0.01f;
                        break;
                    case Type.S5:
                        rate = 0.1f;
                        break;
                    case Type.S6:
                        rate = 1f;
                        break;
                    case Type.S7:
                        rate = 60f;
                        break;
                }

                float delta = Time.time - _previousEvent;
                // Counts the whole half periods that have elapsed, and an odd count means the high
                // phase; e.g. S5 after 0.35 s gives 3, so true, and after 0.42 s gives 4, so
                // false.
                int num = (int)(delta / rate);

                if (num % 2 != 0)
                {
                    _value = true;
                }
                else
                {
                    _value = false;
                }
            }

            return _value;
        }
    }
}
