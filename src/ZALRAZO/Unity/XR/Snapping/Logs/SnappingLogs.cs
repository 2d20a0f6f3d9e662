/*
 * Keeps lists of objects taken, placed, released and released as clones, each entry a snapshot of
 * a SnappingSettings' guid, replayId, name and transform, and adds a matching French message to an
 * event log. The constructor registers that log with the SnappingOptions log manager and stores it
 * in a static field, so every instance writes to the log created by the most recent constructor
 * call.
 */
using System.Collections;
using System.Collections.Generic;
using ZALRAZO.Unity;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Snapping.Logs
{
	public class SnappingLogs
	{
		public const string EVENT_NAME = "Déplacement d'objet";
		public const string EVENT_DESCRIPTION = "Evenements déclenchés lors du déplacement d'un objet";

		static LogEvents _events;

		List<SnappingLogItem> _takenObjects = null;
		List<SnappingLogItem> _placedObjects = null;
		List<SnappingLogItem> _releasedObjects = null;
		List<SnappingLogItem> _releasedDestroyObjects = null;

		public SnappingLogs()
		{
			_events = SnappingOptions.instance.logEventsManager.RegisterElement(new LogEvents(EVENT_NAME, EVENT_DESCRIPTION));

			_takenObjects = new List<SnappingLogItem>();
			_placedObjects = new List<SnappingLogItem>();
			_releasedObjects = new List<SnappingLogItem>();
			_releasedDestroyObjects = new List<SnappingLogItem>();
		}

		// ------------------------------------------------------------------------
		public LogEvents events
		{
			get { return _events; }
		}

		/// <summary>
		/// takenObjects is wrapped in a read-only view; the other three properties return the
		/// underlying lists directly.
		/// </summary>
		public IEnumerable<SnappingLogItem> takenObjects
		{
			get { return _takenObjects.AsReadOnly(); }
		}

		public IEnumerable<SnappingLogItem> placedObjects
		{
			get { return _placedObjects; }
		}

		public IEnumerable<SnappingLogItem> releasedObjects
		{
			get { return _releasedObjects; }
		}

		public IEnumerable<SnappingLogItem> releasedDestroyObjects
		{
			get { return _releasedDestroyObjects; }
		}

		// ------------------------------------------------------------------------
		public void TakeObject(SnappingSettings settings)
		{
			// Each call appends a new entry even when the object is already listed, so taking one
			// object twice gives two entries.
			_takenObjects.Add(new SnappingLogItem(settings));
			_events.AddElement($"Sélection de l'objet {settings.name}");
		}

		public void ReleaseObject(SnappingSettings settings)
		{
			_releasedObjects.Add(new SnappingLogItem(settings));
			_events.AddElement($"Objet {settings.name} relâché");
		}

		public void ReleaseDestroyObject(SnappingSettings settings)
		{
			_releasedDestroyObjects.Add(new SnappingLogItem(settings));
			_events.AddElement($"Objet cloné {settings.name} relâché");
		}

		public void PlaceObject(SnappingSettings settings)
		{
			_placedObjects.Add(new SnappingLogItem(settings));
			_events.AddElement($"Objet {settings.name} placé");
		}

		// --------------------------------------------------------------------
		public class SnappingLogItem
		{
			public string guid;
			public string replayId;
			public string name;
			public Transform transform;

			/// <summary>
			/// Leaves every field null.
			/// </summary>
			public SnappingLogItem()
			{
			}

			/// <summary>
			/// Values are copied when the event is logged, but transform refers to the live
			/// Transform, not to a copy of its pose.
			/// </summary>
			public SnappingLogItem(SnappingSettings settings)
			{
				this.guid = settings.guid;
				this.replayId = settings.replayId;
				this.name = settings.name;
				this.transform = settings.transform;
			}
		}
	}
}
