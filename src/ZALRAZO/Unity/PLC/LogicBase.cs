/*
 * Holds a named value of type T that records its previous value and whether it has changed, and
 * can run a delayed action through TimeUp. Assigning a new value marks it updated and, when timer
 * is positive, stamps the time from PreDefaultTime. A caller must poll CheckTime to fire TimeUp
 * once that delay has passed, and call Reset to clear the updated and memorized flags. The class
 * also offers comparisons against raw values and other instances, and a lazily fetched shared
 * logger.
 */
using UnityEngine;
using ZALRAZO.Utils.Log;
using System.Collections.Generic;
using System.Diagnostics;

namespace ZALRAZO.Unity.PLC
{
    [System.Serializable]
    public abstract class LogicBase<T>
    {
        protected T _value = default;
        protected T _previousValue = default;
        public bool debug;
        [HideInInspector] [SerializeField] protected string _name;
        public float timer;
        private bool _updated;
        private bool _error;
        private bool _memorized;
        private float _valueSetTime;

        protected abstract void TimeUp();
        public LogicBase(string name, T value, float timing = 0)
        {
            _name = name;
            _value = value;
            timer = timing;
        }
        public string name {
            get{
                return _name;
            }
        }
        public virtual T value {
            get {
                return _value;
            }
            // Assigning an equal value does nothing, so the previous value, the updated flag and
            // the time stamp stay unchanged.
            set {
                if(!EqualityComparer<T>.Default.Equals(_value, value)){
                    _previousValue = _value;
                    _value = value;
                    _updated = true;
                    // The stamp restarts on each real change, so a pending timeout is pushed back
                    // by every new value.
                    if(timer > 0)
                        _valueSetTime = PreDefaultTime.instance.time;
                }
            }
        }
        public virtual T previousValue {
            get {
                return _previousValue;
            }
        }
        public bool isUpdated {
            get {
                return _updated;
            }
        }
        public bool errorReported {
            get {
                return _error;
            }
        }
        public bool isMemorized {
            get {
                return _memorized;
            }
        }
        public float valueSetTime {
            get {
                return _valueSetTime;
            }
        }
        public void ReportError(){
            _error = true;
        }
        public void ClearError(){
            _error = false;
        }
        public void CheckTime(){
            // A stamp of 0 means nothing is pending. For example, with timer 2 and a value set at
            // time 5.0, TimeUp fires at time 7.0 or later. The stamp is then zeroed, so TimeUp
            // runs only once per change.
            if(_valueSetTime > 0 && timer > 0 && (PreDefaultTime.instance.time - _valueSetTime) >= timer){
                TimeUp();
                _valueSetTime = 0;
            }
        }
        public void Memorize()
        {
            _memorized = true;
        }
        /// <summary>
        /// The error flag is kept; only ClearError resets it.
        /// </summary>
        public void Reset()
        {
            _updated = false;
            _memorized = false;
        }
        /// <summary>
        /// A null instance converts to default(T) instead of throwing.
        /// </summary>
        public static implicit operator T(LogicBase<T> x){
            if(x is object)
                return x._value;
            return default;
        }
        /// <summary>
        /// A null instance compares unequal to any value, even default(T).
        /// </summary>
        public static bool operator ==(LogicBase<T> a, T b) {
            bool retval = false;
            if (a is object)
            {
                retval = EqualityComparer<T>.Default.Equals(a.value, b);
            }
            return retval;
        }
        public static bool operator !=(LogicBase<T> a, T b) {
            return !(a == b);
        }
        /// <summary>
        /// Instances are equal only when they are the same reference; a null on either side gives
        /// false.
        /// </summary>
        public static bool operator ==(LogicBase<T> a, LogicBase<T> b) {
            bool retval = false;
            if (a is object && b is object)
            {
                retval = ReferenceEquals(a, b);
            }
            return retval;
        }

        public static bool operator !=(LogicBase<T> a, LogicBase<T> b) {
            return !(a == b);
        }

        public override bool Equals(object obj) {
            return base.Equals(obj);
        }
        public override int GetHashCode() {   
            unchecked // Overflow is fine, just wrap
            {
                int hash = 13;
                // The hash combines the value, name and timer, so it changes whenever the value
                // changes.
                hash = (hash * 7) + _value.GetHashCode();
                hash = (hash * 7) + _name.GetHashCode();
                hash = (hash * 7) + timer.GetHashCode();

                return hash;
            }
        }

        static ILogger _logger;
        public static ILogger logger {
            get {
                // If no ILogging implementation is found, the logger stays null and the lookup is
                // tried again on the next access.
                if (_logger == null) {
                    var logging = ZALRAZO.Utils.Implementator.Get<ILogging>();
                    if (!(logging is null))
                        _logger = logging.Get("UnityLogger", "LOGIC");
                }
                return _logger;
            }
        }
        /// <summary>
        /// Calls to this method are compiled in only when DEBUG_LOGIC is defined; the warning and
        /// error methods below need UNITY_EDITOR.
        /// </summary>
        [Conditional("DEBUG_LOGIC")]
        public static void Log (string format, params object [] paramList) {
            logger.Info(format, paramList);
        }
        [Conditional("UNITY_EDITOR")]
        public static void LogWarning(string format, params object [] paramList) {
            logger.Warn(format, paramList);
        }
        [Conditional("UNITY_EDITOR")]
        public static void LogError(string format, params object [] paramList) {
            logger.Error(format, paramList);
        }
    }
}
