/*
 * Totals the time a point spends inside one CubicArea and reports when the total reaches timer
 * seconds. Start arms the timer and records whether the point begins inside. ProcessEnterEvent
 * then receives the areas containing the point and logs entries and exits. UpdateTimer is polled
 * to test the running total.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public class CubicAreaTimer
	{
		public CubicArea cubicArea;
		public float timer = 1 * 60;

		public bool resetAfterExit = false;

		private float _currentTimer = 0f;
		private bool _isInside = false;
		/// <summary>
		/// -1 means the point is not being timed; a positive value is the Time.time of the last
		/// entry.
		/// </summary>
		private float _lastEnterTime = -1;

		public ObjectEvent OnTimerTriggered;

		public float currentTimer => _currentTimer;

		private bool _started;
		public bool started => _started;

		public CubicAreaTimer(CubicArea cubicArea, float timer)
		{
			this.cubicArea = cubicArea;
			this.timer = timer;
		}

		public void Start(Vector3 posToCheck, float timer)
		{
			this.timer = timer;

			_started = true;

			if (cubicArea.isInside(posToCheck))
			{
				_isInside = true;
				_lastEnterTime = Time.time;
			}
			else
			{
				_isInside = false;
				_lastEnterTime = -1;
			}
		}

		public void Stop()
		{
			_currentTimer = 0;
			_lastEnterTime = -1;
			_started = false;
		}

		public bool UpdateTimer()
		{
			bool isTriggered = false;

			if (_started && _lastEnterTime > 0)
			{
				// The total is banked time plus the current stay. For example, 45 s banked and 15
				// s since entry reach a 60 s timer; resetting _lastEnterTime then stops repeat
				// triggers until the next entry.
				float currentSum = Time.time - _lastEnterTime + _currentTimer;

				if (currentSum >= timer)
				{
					if (OnTimerTriggered != null)
						OnTimerTriggered.Invoke(this);

					_lastEnterTime = -1;
					isTriggered = true;
				}
			}

			return isTriggered;
		}
		

		public bool ProcessEnterEvent(List<CubicArea> areasToCheck)
		{
			bool wasAlreadyInArea = _isInside;
			bool isInside = false;

			if (_started)
			{
				foreach (var area in areasToCheck)
				{
					if (area == cubicArea)
					{
						isInside = true;
						if (wasAlreadyInArea && _lastEnterTime > 0)
							_currentTimer += (Time.time - _lastEnterTime);
						_lastEnterTime = Time.time;
						_isInside = true;
						break;
					}
				}

				if (!isInside)
				{
					_isInside = false;

					if (resetAfterExit)
						_currentTimer = 0;
					else if (wasAlreadyInArea && _lastEnterTime > 0)
						_currentTimer += (Time.time - _lastEnterTime);

					_lastEnterTime = -1;
				}
			}

			return isInside;
		}
	}
}
