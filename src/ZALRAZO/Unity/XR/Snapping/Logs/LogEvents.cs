/*
 * Holds one named log category and groups its messages by time since logging started. Messages
 * logged at an identical time merge into one LogElement. The category's hash comes only from its
 * name and description, and LogEventsManager uses that hash as the key.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Snapping.Logs
{
	public class LogEvents
	{
		/// <summary>
		/// Keyed by the exact float time. Two calls in the same frame see the same Time.time and so
		/// share one element.
		/// </summary>
		private Dictionary<float, LogElement> _elements;
        private float _lastTime;
        private string _name = string.Empty;
        private string _description = string.Empty;

        public LogEvents(string name, string description)
        {
            _name = name;
            _elements = new Dictionary<float, LogElement>(10);
            _description = description;
        }

        /// <summary>
        /// Returns a snapshot list, so later additions don't appear in an enumeration already
        /// taken.
        /// </summary>
        public IEnumerable<LogElement> elements => _elements.Values.ToList().AsReadOnly();
		public int count => _elements.Count;
        public string name => _name;
        public string description => _description;
        public void AddElement(string message)
		{
            LogElement element;
            // Times and frames are measured from LogEventsManager.StartLogger, so that method must
            // run before any entries are added.
            float time = Time.time - SnappingOptions.instance.logEventsManager.startTime;
            int frame = Time.frameCount - SnappingOptions.instance.logEventsManager.startFrame;
            if (_elements.TryGetValue(time, out element))
			{
				element.Add(message);
			}
			else
			{
                // On the very first entry _lastTime is still 0, so the gap is forced to 0. For
                // example, entries at 1.5 and 2.0 get sub-times of 0 and 0.5.
                if(Mathf.Approximately(_lastTime, 0.0f))
                {
                    _lastTime = time;
                }
				_elements.Add(time, new LogElement(time, message, time - _lastTime, frame));
			}
            // Updated on merges too, so the next gap is measured from the latest logged time.
            _lastTime = time;
        }

        public override int GetHashCode()
        {
            return CalculateHash(_name, _description);
        }

        /// <summary>
        /// Both strings must be non-null, or GetHashCode throws. The hash is (13*7 + hash(name))*7
        /// + hash(description), and equal name and description pairs give equal hashes.
        /// </summary>
        public static int CalculateHash(string name, string description)
        {
            int hash = 13;
            hash = hash * 7 + name.GetHashCode();
            hash = hash * 7 + description.GetHashCode();
            return hash;
        }
    }
}
