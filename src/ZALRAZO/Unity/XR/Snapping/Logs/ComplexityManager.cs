/*
 * Tallies interaction scores for a VR session in four categories (selection, manipulation,
 * navigation, tablet) and exports them as JSON, CSV and a generated report. StartLogger must run
 * first: it subscribes to NotifyManager messages, registers with ReplayManager, creates the two
 * teleporter event logs and stamps the start time and frame. While recording,
 * ReplayUpdateRecording polls each hand's input to log teleport presses, aborted teleports and
 * miss clicks. The "user_teleport_post" message completes a teleport begun on a press and adds its
 * distance. Every scored entry goes through ValidateComplexityObject, and FinalizeLogFile writes
 * out the collected lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System.IO;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.XR.Snapping.Logs
{
	/// <summary>
	/// Implements IGameObject by forwarding enabled, gameObject and transform to the
	/// SnappingOptions singleton; their setters discard assignments, so the values always reflect
	/// that singleton.
	/// </summary>
	public class ComplexityManager : IReplayable, ILoggerManager, IGameObject
	{
		/// <summary>
		/// Refreshed by StartLogger and by each active_user_change message; ReplayUpdateRecording
		/// does nothing while it is null.
		/// </summary>
		private IUser _activeUser = null;

		public bool enabled
		{
			get { return SnappingOptions.instance.enabled; }
			set { }
		}

		public GameObject gameObject
		{
			get { return SnappingOptions.instance.gameObject; }
			set { }
		}

		public Transform transform
		{
			get { return SnappingOptions.instance.transform; }
			set { }
		}

		// ------------------------------------------------------------------------
		// ------------------------------------------------------------------------

		private float _totalSelection = 0;
		/// <summary>
		/// Running sums of the values passed to ValidateComplexityObject, one per category; the CSV
		/// section headers print these sums, while each section's closing total is recomputed from
		/// the detail list.
		/// </summary>
		private float _totalManipulation = 0;
		private float _totalNavigation = 0;
		private float _totalTablet = 0;

		private LogEvents _leftTeleporterEvents = null;
		private Teleporter _leftTeleporter = null;
		private Vector3 _leftInitPosition;
		/// <summary>
		/// Set to -1 when no left teleport is in progress; a press on an active teleporter sets it
		/// to Time.time, and a completed or aborted teleport resets it to -1.
		/// </summary>
		private float _leftInitTime = -1f;
		/// <summary>
		/// Count of completed left teleports and their summed distance; only the CSV export writes
		/// these.
		/// </summary>
		private int _leftValidTPs = 0;
		private float _leftTotalTPDistance = 0f;

		private LogEvents _rightTeleporterEvents = null;
		private Teleporter _rightTeleporter = null;
		private Vector3 _rightInitPosition;
		private float _rightInitTime = -1f;
		private int _rightValidTPs = 0;
		private float _rightTotalTPDistance = 0f;

		/// <summary>
		/// Detail records per category, kept in the order they were scored.
		/// </summary>
		private List<ComplexityPDFElement> _selectionDetails = new List<ComplexityPDFElement>();
		private List<ComplexityPDFElement> _manipulationDetails = new List<ComplexityPDFElement>();
		private List<ComplexityPDFElement> _navigationDetails = new List<ComplexityPDFElement>();
		private List<ComplexityPDFElement> _tabletDetails = new List<ComplexityPDFElement>();

		// ------------------------------------------------------------------------
		public float startTime { get; private set; }

		public int startFrame { get; private set; }

		/// <summary>
		/// Seconds since StartLogger; before StartLogger runs, startTime is 0, so this equals
		/// Time.time.
		/// </summary>
		public float elapsedTime
		{
			get { return Time.time - startTime; }
		}

		public int elapsedFrames
		{
			get { return Time.frameCount - startFrame; }
		}

		// ------------------------------------------------------------------------
		void OnMessage(MonoBehaviour sender, string message, object[] parameters)
		{
			// Handles NotifyManager broadcasts once StartLogger has subscribed; any other message
			// is ignored.
			switch (message)
			{
				case "active_user_change":
					// Re-resolves both hand teleporters whenever the active user changes, so later
					// checks use the new user's hands; if no user is active, the previous
					// references stay.
					_activeUser = NotifyManager.instance.activeUser;
					if (_activeUser != null)
					{
						_rightTeleporter = _activeUser.GetHand(Side.Right).transform.GetComponentInChildren<Teleporter>();
						_leftTeleporter = _activeUser.GetHand(Side.Left).transform.GetComponentInChildren<Teleporter>();
					}
					break;

				case "user_teleport_post":
					// A hand's teleport counts only if its press started tracking (init time >= 0)
					// and its teleporter still reports an allowed hit; each hand is checked on its
					// own, so one message can complete both.
					if (_leftInitTime >= 0 && _leftTeleporter.hit && _leftTeleporter.allowed)
					{
						// Straight-line distance from the foot position at the press to the
						// current foot position, e.g. (0,0,0) to (3,0,4) adds 5 m; time is the
						// seconds between the press and this message.
						float distance = Vector3.Distance(_leftInitPosition, _activeUser.footPosition);
						_leftTotalTPDistance += distance;
						float time = Time.time - _leftInitTime;

						// Adds another 0.5 navigation, so a completed teleport scores 1.0 together
						// with the 0.5 from its press.
						ValidateComplexityObject(_leftTeleporter.transform, 0.5f, ComplexityType.navigation, "Player teleported [LEFT]");
						_leftTeleporterEvents.AddElement($"Player teleported [LEFT];distance={distance}m;time={time}s");
						// Resetting to -1 stops a later teleport message from counting the same
						// press twice.
						_leftInitTime = -1f;
						_leftValidTPs++;
					}

					if (_rightInitTime >= 0 && _rightTeleporter.hit && _rightTeleporter.allowed)
					{
						float distance = Vector3.Distance(_rightInitPosition, _activeUser.footPosition);
						_rightTotalTPDistance += distance;
						float time = Time.time - _rightInitTime;

						ValidateComplexityObject(_rightTeleporter.transform, 0.5f, ComplexityType.navigation, "Player teleported [RIGHT]");
						_rightTeleporterEvents.AddElement($"Player teleported [RIGHT];distance={distance}m;time={time}s");
						_rightInitTime = -1f;
						_rightValidTPs++;
					}

					break;
			}
		}

		// ------------------------------------------------------------------------
		void OnDestroy()
		{
			// Unsubscribes only while playing and while the NotifyManager singleton still exists
			// and is alive, so shutdown does not reach for an absent or destroyed instance.
			if (Unity.PlayMode.application.isPlaying)
			{
				if (NotifyManager.isInstantiated && NotifyManager.instance)
				{
					NotifyManager.instance.OnMessage -= OnMessage;
				}
			}
		}

		public void StartLogger()
		{
			_activeUser = NotifyManager.instance.activeUser;

			NotifyManager.instance.OnMessage += this.OnMessage;
			// Registers this IReplayable; its replayId is the fixed string "@ComplexityManager".
			ReplayManager.instance.Register(this);

			_leftTeleporterEvents = SnappingOptions.instance.logEventsManager.RegisterElement(new LogEvents("LeftTeleporter", "Left teleporter events"));
			_rightTeleporterEvents = SnappingOptions.instance.logEventsManager.RegisterElement(new LogEvents("RightTeleporter", "Right teleporter events"));

			// Time and frame origin for every record's elapsedTime and elapsedFrames and for the
			// CSV time line.
			this.startTime = Time.time;
			this.startFrame = Time.frameCount;
		}

		/// <summary>
		/// Adds value to the category's running total and appends a record with the elapsed time
		/// and frames, the source name, the value and the total after adding; e.g. two navigation
		/// calls of 0.5 store totals 0.5 then 1.0. A value of 0 still adds a record, which is how
		/// misses and aborted teleports are listed without raising the score. A type outside the
		/// four cases is ignored.
		/// </summary>
		public void ValidateComplexityObject(Transform sourceTransform, float value, ComplexityType type, string message = "")
		{
			switch (type)
			{
				case ComplexityType.selection:
					_totalSelection += value;
					// The French label becomes the record's type column in both exports.
					_selectionDetails.Add(new ComplexityPDFElement(elapsedTime, elapsedFrames, "Sélection", sourceTransform, value, _totalSelection, message));
					break;
				case ComplexityType.manipulation:
					_totalManipulation += value;
					_manipulationDetails.Add(new ComplexityPDFElement(elapsedTime, elapsedFrames, "Manipulation", sourceTransform, value, _totalManipulation, message));
					break;
				case ComplexityType.navigation:
					_totalNavigation += value;
					_navigationDetails.Add(new ComplexityPDFElement(elapsedTime, elapsedFrames, "Navigation", sourceTransform, value, _totalNavigation, message));
					break;
				case ComplexityType.tablet:
					_totalTablet += value;
					_tabletDetails.Add(new ComplexityPDFElement(elapsedTime, elapsedFrames, "Tablette", sourceTransform, value, _totalTablet, message));
					break;
			}
		}

		/// <summary>
		/// Casts the hand's ray up to the click distance; the click is a miss unless the hit
		/// collider carries one of the device's target component types. Misses are logged as
		/// zero-value selections and name the collider when a non-target object was hit.
		/// </summary>
		void CheckMissClick(IUserDevice device)
		{
			var ray = _activeUser.GetRay(device.side);
			RaycastHit hit = new RaycastHit();
			// Stays true when the ray hits nothing or hits only objects without a target
			// component.
			var defaultRay = true;

			if (Physics.Raycast(ray, out hit, device.click.distance))
			{
				for (int i = 0; i < device.targetTypes.Count; ++i)
				{
					if (SnappingFunctions.GetComponent(device.targetTypes[i], hit.collider.transform) != null)
					{
						defaultRay = false;
						break;
					}
				}
			}

			if (defaultRay)
			{
				if (hit.collider != null)
					ValidateComplexityObject(device.transform, 0f, ComplexityType.selection, $"Miss click on collider {hit.collider.name}");
				else
					ValidateComplexityObject(device.transform, 0f, ComplexityType.selection, $"Miss click");
			}
		}

		/// <summary>
		/// Writes the CSV into rootFolder and the JSON to a temporary path, then passes that JSON
		/// path, the complexityLog.html name and the PDF and HTML output paths under rootFolder to
		/// Report.Generate.
		/// </summary>
		public void FinalizeLogFile(string rootFolder)
		{
			string pdfFilePath = Path.Combine(rootFolder, "ComplexityLog.pdf");
			string htmlFilePath = Path.Combine(rootFolder, "ComplexityLog.html");
			string csvFilePath = Path.Combine(rootFolder, "ComplexityLog.csv");
			// ".json" is appended to the name from GetTempFileName, so the JSON goes next to the
			// empty temporary file that call creates.
			string complexityDetailsFile = $"{Path.GetTempFileName()}.json";

			ExportCompleteLog(complexityDetailsFile);
			ExportCSV(csvFilePath);

			Report.Generate("complexityLog.html", pdfFilePath, htmlFilePath, complexityDetailsFile, false, false, true);
		}

		// --------------------------------------------------------------------
		void ExportCompleteLog(string file)
		{
			// Builds one "complexity" object with a label, count, details array and value sum for
			// each category, the sums recomputed from the detail lists; exceptions are logged
			// rather than thrown, so FinalizeLogFile still goes on to the CSV and the report.
			try
			{
				JSONNode complexityDetails = new JSONClass();

				var complexity = complexityDetails["complexity"].AsObject;

				float selectionTotal = 0;
				complexity["selection"] = "Nombre de sélections";
				complexity["selectionAmount"].AsInt = _selectionDetails.Count;
				var selectionDetails = complexity["selectionDetails"].AsArray;
				for (int i = 0; i < _selectionDetails.Count; ++i)
				{
					selectionTotal += _selectionDetails[i].value;
					_selectionDetails[i].PushToJsonNode(selectionDetails);
				}
				complexity["selectionTotalValue"].AsFloat = selectionTotal;

				complexity["navigation"] = "Nombre de navigations";
				complexity["navigationAmount"].AsInt = _navigationDetails.Count;
				// The selectionDetails and selectionTotal locals are reused for each later
				// category.
				selectionDetails = complexity["navigationDetails"].AsArray;
				selectionTotal = 0;
				for (int i = 0; i < _navigationDetails.Count; ++i)
				{
					selectionTotal += _navigationDetails[i].value;
					_navigationDetails[i].PushToJsonNode(selectionDetails);
				}
				complexity["navigationTotalValue"].AsFloat = selectionTotal;

				complexity["manipulation"] = "Nombre de manipulations";
				complexity["manipulationAmount"].AsInt = _manipulationDetails.Count;
				selectionDetails = complexity["manipulationDetails"].AsArray;
				selectionTotal = 0;
				for (int i = 0; i < _manipulationDetails.Count; ++i)
				{
					selectionTotal += _manipulationDetails[i].value;
					_manipulationDetails[i].PushToJsonNode(selectionDetails);
				}
				complexity["manipulationTotalValue"].AsFloat = selectionTotal;

				complexity["tablet"] = "Nombre de d'interactions sur la tablette virtuelle";
				// Unlike the other categories' counts, the tablet amount is stored as the string
				// of the running tablet total.
				complexity["tabletAmount"] = _totalTablet.ToString();
				selectionDetails = complexity["tabletDetails"].AsArray;
				selectionTotal = 0;
				for (int i = 0; i < _tabletDetails.Count; ++i)
				{
					selectionTotal += _tabletDetails[i].value;
					_tabletDetails[i].PushToJsonNode(selectionDetails);
				}
				complexity["tabletTotalValue"].AsFloat = selectionTotal;

				// With a null or empty path the JSON is built but not written.
				if (!string.IsNullOrEmpty(file))
					File.WriteAllText(file, complexityDetails.ToString(JSONFormat.PrettyPrint));
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// Writes a UTF-16, semicolon-separated file with one section per category: a line with the
		/// running total, a column header built by CSVParser from ComplexityPDFElement, one row per
		/// record and a recomputed sum, with two blank lines between sections. File.Create
		/// overwrites an existing file, and exceptions here reach the caller.
		/// </summary>
		private void ExportCSV(string file)
		{
			using (StreamWriter logger = new StreamWriter(File.Create(file), Encoding.Unicode))
			{
				float value = 0;
				logger.WriteLine("ComplexityLog");
				// Elapsed time at the moment of export, not at the last record.
				logger.WriteLine($"Time = {Time.time - startTime}s");

				logger.WriteLine($"Nombre de sélections;{_totalSelection}");
				logger.WriteLine(Unity.CSVParser.GetObjectHeader(typeof(ComplexityPDFElement)));
				for (int i = 0; i < _selectionDetails.Count; ++i)
				{
					value += _selectionDetails[i].value;
					logger.WriteLine(CSVParser.ParseObject(_selectionDetails[i]));
				}
				logger.WriteLine($"Total des valeurs;{value}");

				logger.WriteLine();
				logger.WriteLine();

				logger.WriteLine($"Nombre de navigations;{_totalNavigation}");
				logger.WriteLine(Unity.CSVParser.GetObjectHeader(typeof(ComplexityPDFElement)));
				value = 0;
				for (int i = 0; i < _navigationDetails.Count; ++i)
				{
					value += _navigationDetails[i].value;
					logger.WriteLine(CSVParser.ParseObject(_navigationDetails[i]));
				}
				logger.WriteLine($"Total des valeurs;{value}");
				// Teleport counts and distances per hand and combined are written only in the
				// navigation section.
				logger.WriteLine($"Nombre de TP avec la main gauche;{_leftValidTPs}");
				logger.WriteLine($"Distance totale parcourue avec le TP gauche;{_leftTotalTPDistance}");
				logger.WriteLine($"Nombre de TP avec la main droite;{_rightValidTPs}");
				logger.WriteLine($"Distance totale parcourue avec le TP droite;{_rightTotalTPDistance}");
				logger.WriteLine($"Nombre de TP total;{_leftValidTPs + _rightValidTPs}");
				logger.WriteLine($"Distance totale;{_leftTotalTPDistance + _rightTotalTPDistance}");

				logger.WriteLine();
				logger.WriteLine();

				logger.WriteLine($"Nombre de manipulations;{_totalManipulation}");
				logger.WriteLine(Unity.CSVParser.GetObjectHeader(typeof(ComplexityPDFElement)));
				value = 0;
				for (int i = 0; i < _manipulationDetails.Count; ++i)
				{
					value += _manipulationDetails[i].value;
					logger.WriteLine(CSVParser.ParseObject(_manipulationDetails[i]));
				}
				logger.WriteLine($"Total des valeurs;{value}");

				logger.WriteLine();
				logger.WriteLine();

				logger.WriteLine($"Nombre d'interactions sur la tablette;{_totalTablet}");
				logger.WriteLine(Unity.CSVParser.GetObjectHeader(typeof(ComplexityPDFElement)));
				value = 0;
				for (int i = 0; i < _tabletDetails.Count; ++i)
				{
					value += _tabletDetails[i].value;
					logger.WriteLine(CSVParser.ParseObject(_tabletDetails[i]));
				}
				logger.WriteLine($"Total des valeurs;{value}");
			}
		}

		// --------------------------------------------------------------------
		// [IReplayable]
		// --------------------------------------------------------------------
		public void ReplayPreUpdate()
		{
		}

		/// <summary>
		/// Only ReplayUpdateRecording does work; the other replay callbacks and SaveData and
		/// LoadData are empty, so this logger puts nothing into replay data and restores nothing
		/// from it.
		/// </summary>
		public void ReplayUpdate()
		{
		}

		public void ReplayPostUpdate()
		{
		}

		public void ReplayAwake()
		{
		}

		/// <summary>
		/// Runs the per-frame input checks for each hand whose device has input; teleporters are
		/// looked up here if no active_user_change has set them yet.
		/// </summary>
		public void ReplayUpdateRecording()
		{
			if (_activeUser != null)
			{
				if (_activeUser.leftDevice.input != null)
				{
					if (_leftTeleporter == null)
						_leftTeleporter = _activeUser.GetHand(Side.Left).transform.GetComponentInChildren<Teleporter>();

					// Pressing the teleport trigger on an active teleporter scores 0.5 navigation
					// and records the start position and time that user_teleport_post later uses.
					if (_activeUser.leftDevice.input.buttonDown.Contains(ButtonID.TeleportTrigger))
					{
						if (_leftTeleporter.active)
						{
							ValidateComplexityObject(_leftTeleporter.transform, 0.5f, ComplexityType.navigation, "Left teleporter button pressed");
							_leftTeleporterEvents.AddElement("Left teleporter button pressed");
							_leftInitPosition = _activeUser.footPosition;
							_leftInitTime = Time.time;
						}
					}
					// A release without an allowed hit logs a zero-value aborted attempt with its
					// duration to three decimals and stops tracking; e.g. a press at 10.0 s and a
					// release at 11.25 s logs 1.250s.
					if (_activeUser.leftDevice.input.buttonUp.Contains(ButtonID.TeleportTrigger))
					{
						if (!_leftTeleporter.hit || !_leftTeleporter.allowed)
						{
							var logElement = $"Left teleporter button released without teleportation. TP Time {(Time.time - _leftInitTime).ToString("F3")}s";
							ValidateComplexityObject(_leftTeleporter.transform, 0f, ComplexityType.navigation, logElement);
							_leftTeleporterEvents.AddElement(logElement);
							_leftInitTime = -1f;
						}
					}
					// A click press on this hand is checked for a miss.
					if (_activeUser.leftDevice.input.buttonDown.Contains(ButtonID.Click))
					{
						CheckMissClick(_activeUser.leftDevice);
					}
				}

				// The right hand goes through the same steps with its own fields.
				if (_activeUser.rightDevice.input != null)
				{
					if (_rightTeleporter == null)
						_rightTeleporter = _activeUser.GetHand(Side.Right).transform.GetComponentInChildren<Teleporter>();

					if (_activeUser.rightDevice.input.buttonDown.Contains(ButtonID.TeleportTrigger))
					{
						if (_rightTeleporter.active)
						{
							ValidateComplexityObject(_rightTeleporter.transform, 0.5f, ComplexityType.navigation, "Right teleporter button pressed");
							_rightTeleporterEvents.AddElement("Right teleporter button pressed");
							_rightInitPosition = _activeUser.footPosition;
							_rightInitTime = Time.time;
						}
					}
					if (_activeUser.rightDevice.input.buttonUp.Contains(ButtonID.TeleportTrigger))
					{
						if (!_rightTeleporter.hit || !_rightTeleporter.allowed)
						{
							var logElement = $"Right teleporter button released without teleportation. TP Time {(Time.time - _rightInitTime).ToString("F3")}s";
							ValidateComplexityObject(_rightTeleporter.transform, 0f, ComplexityType.navigation, logElement);
							_rightTeleporterEvents.AddElement(logElement);
							_rightInitTime = -1f;
						}
					}
					if (_activeUser.rightDevice.input.buttonDown.Contains(ButtonID.Click))
					{
						CheckMissClick(_activeUser.rightDevice);
					}
				}
			}
		}

		public void ReplayUpdateReplaying()
		{
		}

		public void SaveData(long tick, long subtick)
		{
		}

		public void LoadData(long tick, long subtick, float ratio)
		{
		}

		public IReplayData replayData { get; set; }

		/// <summary>
		/// Fixed identifier; assignments are discarded.
		/// </summary>
		public string replayId
		{
			get { return "@ComplexityManager"; }
			set { }
		}

		#region Types

		/// <summary>
		/// One scored interaction, with read-only properties; each column carries a French Name
		/// attribute, and the same fields feed the CSV rows and PushToJsonNode.
		/// </summary>
		class ComplexityPDFElement
		{
			public ComplexityPDFElement(float elapsedTime, int elapsedFrames, string type, Transform sourceTransform, float value, float totalValuesAtCreation, string message = "")
			{
				this.elapsedTime = elapsedTime;
				this.elapsedFrames = elapsedFrames;
				// The name is captured when the record is made, so renaming the object later does
				// not change the log.
				this.name = SnappingFunctions.FormatName(sourceTransform.name);
				this.value = value;
				this.message = message;
				this.totalValuesAtCreation = totalValuesAtCreation;
				this.type = type;
			}

			[Name("Temps depuis le début de l'activité")]
			public float elapsedTime { get; private set; }

			[Name("Trames depuis le début de l'activité")]
			public int elapsedFrames { get; private set; }

			[Name("Type d'interaction")]
			public string type { get; private set; }

			[Name("Nom de l'interaction")]
			public string name { get; private set; }

			[Name("Détails supplémentaires")]
			public string message { get; private set; }

			[Name("Valeur de l'interaction")]
			public float value { get; private set; }

			/// <summary>
			/// The category's running total including this record's value.
			/// </summary>
			[Name("Cumul des valeurs")]
			public float totalValuesAtCreation { get; private set; }

			/// <summary>
			/// Writes the fields under the parent's "detail" key; elapsed time is stored as a
			/// string with three decimals, and the other numbers use typed setters.
			/// </summary>
			public void PushToJsonNode(JSONNode parent)
			{
				var complexityDetail = parent["detail"].AsObject;

				complexityDetail["elapsedTime"] = this.elapsedTime.ToString("F3");
				complexityDetail["elapsedFrames"].AsInt = this.elapsedFrames;
				complexityDetail["type"] = this.type;
				complexityDetail["name"] = this.name;
				complexityDetail["message"] = this.message;
				complexityDetail["value"].AsFloat = this.value;
				complexityDetail["totalValuesAtCreation"].AsFloat = this.totalValuesAtCreation;
			}
		}

		#endregion
	}
}
