/*
 * Turns per-frame two-axis stick samples into swap gestures reported as Info values. Each Update
 * first runs CheckStart, which locks onto whichever axis has moved more than CRANK from the first
 * off-center sample. Later calls read only that axis. A return to center within QUICK_SWAP_TIMEOUT
 * gives a quick swap, a new whole CRANK step or a direction reversal gives a crank, and anything
 * else reports the per-sample change as precision.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;
using Axis = ZALRAZO.Unity.XR.Axis;

namespace ZALRAZO.Unity.XR.Swapping
{
    public class Swapper
    {
        #region FIELDS

        private const float           QUICK_SWAP_TIMEOUT     = 0.5f;
        /// <summary>
        /// Smallest magnitude change counted as real movement, both for direction changes and for
        /// telling a value apart from the start value.
        /// </summary>
        private const float           MIN_VALUE_OFFSET       = 0.05f;
        /// <summary>
        /// Axis travel per crank step, and also the travel needed to start a gesture.
        /// </summary>
        private const float           CRANK                  = 0.2f;
        public const  float           DEG_PER_CRANK          = 10f;
        public const  float           PRECISION_FACTOR       = 10f;
        /// <summary>
        /// Codes stored in _direction; its default of 0 means a fresh instance reads as POSITIVE.
        /// </summary>
        public const  byte 			  POSITIVE               = 0;
        public const  byte 			  NEGATIVE               = 1;
		  
		private float                 _lastValue;
        private bool                  _started;   
        private float                 _timer;  
		private float                 _startTime;
        private float                 _startValue;
        private int                   _lastCrank;
        private byte    			  _direction;
        private float				  _precisionValue;
        private Axis                  selectedAxis;
        private bool                  _startSequenceInit;

		private Vector2          _startPos;
        private Vector2          startDelta;

        #endregion

        #region METHODS
		  
		public Swapper()
        {
			 _started    = false;
            _lastValue  = 0;
            _lastCrank = 0;
            startDelta = new Vector2(CRANK, CRANK);
			_startSequenceInit = false;
        }

		/// <summary>
		/// Equal deltas fall to the Y branch. Example: first sample (0.1, 0), later (0.35, 0.05)
		/// gives delta (0.25, 0.05), so X is chosen with start value 0.35.
		/// </summary>
		private void CheckStart(float horizontal, float vertical)
		{
			if (_started)
				return;

			// Returning to center drops a half-begun start, so the reference point is always the
			// first off-center sample of the current push.
			if (Mathf.Approximately(horizontal, 0) && Mathf.Approximately(vertical, 0))
			{
				_startSequenceInit = false;
				return;
			}

			if (!_startSequenceInit)
			{
				_startSequenceInit = true;
				_startPos          = new Vector2(horizontal, vertical);

				return;
			}

			var delta = new Vector2(Mathf.Abs(_startPos.x - horizontal),
									Mathf.Abs(_startPos.y - vertical));

			if (delta.x > delta.y)
			{
				if (delta.x > startDelta.x)
				{
					selectedAxis       = Axis.X;
					_startValue        = horizontal;
					_started           = true;
					_startSequenceInit = false;
					_lastValue         = horizontal;
					_startTime         = Time.time;
					_lastCrank         = 0;
				}
			}
			else
			if (delta.y > startDelta.y)
			{
				selectedAxis       = Axis.Y;
				_startValue        = vertical;
				_started           = true;
				_startSequenceInit = false;
				_lastValue         = vertical;
				_startTime         = Time.time;
				_lastCrank         = 0;
			}
		}

        /// <summary>
        /// Returns the swap info: axis, result, direction, crank, precision value and whether the swap is active
        /// Result: 0 - no action, 1 - quick swap, 2 - crank, 3 - precision
        /// </summary>
        public Info Update(float horizontal, float vertical, bool isPressed = false)
        {
			CheckStart(horizontal, vertical);
			  
            if (!_started)
            { 
                return new Info(selectedAxis, Result.MISS, _direction, _lastCrank, _precisionValue, false);
            }

			if (isPressed)
			{
				_started = false;
				_lastValue = 0;
				return new Info(selectedAxis, Result.MISS, _direction, _lastCrank, _precisionValue, false);
            }

            var currentValue     = selectedAxis == Axis.X ? horizontal : vertical;
            var delta            = currentValue - _startValue;
            _precisionValue      = Mathf.Abs(currentValue - _lastValue);

			// Whole steps from the start value, truncated toward zero: start 0.3, current 0.75
			// gives delta 0.45 and result 2.
			var result           = (int)(delta / CRANK);

			// Past the timeout, a centered sample still runs the checks below and reports active,
			// though _started is already cleared.
			if (Mathf.Approximately(currentValue, 0))
            {
                _started   = false;
                
                if (Time.time <= _startTime + QUICK_SWAP_TIMEOUT)
                {
                    // With current near zero, this rejects gestures whose start value was itself
                    // within MIN_VALUE_OFFSET of center.
                    if (Mathf.Abs(Mathf.Abs(currentValue) - Mathf.Abs(_startValue)) < MIN_VALUE_OFFSET)
                    {
                        _lastValue = currentValue;
                        return new Info(selectedAxis, Result.MISS, _direction, _lastCrank, _precisionValue, false);
                    }
                    _lastValue = currentValue;
                    return new Info(selectedAxis, Result.QUICK, _direction, _lastCrank, _precisionValue, false);						 
                }
            }

			var directionChanged = false;
			// Compares magnitudes, so 0.3 to -0.3 counts as no movement, and steps under 0.05 per
			// call never change direction.
			if (Mathf.Abs(Mathf.Abs(currentValue) - Mathf.Abs(_lastValue)) >= MIN_VALUE_OFFSET)
			{
				if (currentValue - _lastValue < 0)
				{
					if (_direction == POSITIVE)
						directionChanged = true;

					_direction = NEGATIVE;
				}
				else
				{
					if (_direction == NEGATIVE)
						directionChanged = true;

					_direction = POSITIVE;
				}
			}

            if (result != _lastCrank || directionChanged)
            {
                // Near the start magnitude the step is swallowed but stays active; _lastCrank
                // keeps its old value, so the crank fires once the stick moves away.
                if (Mathf.Abs(Mathf.Abs(currentValue) - Mathf.Abs(_startValue)) < MIN_VALUE_OFFSET)
                {
                    _lastValue = currentValue;
                    return new Info(selectedAxis, Result.MISS, _direction, _lastCrank, _precisionValue, true);
                }
                _lastCrank = result;
                _lastValue = currentValue;

                return new Info(selectedAxis, Result.CRANK, _direction, _lastCrank, _precisionValue, true);
            }

            _lastValue = currentValue;
            return new Info(selectedAxis, Result.PRECISION, _direction, _lastCrank, _precisionValue, true);
        }
		  

        #endregion
    }
}
