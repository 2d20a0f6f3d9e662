/*
 * Runs an ordered series of tracker steps for one difficulty level and records how the user moved
 * through them. Init must run first: it gathers string constants by reflection for step IDs and
 * files the child steps into per-level lists, with a parallel list of timing records. A start call
 * then subscribes to NotifyManager messages and opens the first step. Each allowed message, or a
 * half-second poll from DoUpdate, is handed to the current step, and a true result moves to the
 * next step that is not skipped. Messages can also step back or refresh directions, and the level
 * can change mid-run. Running past the last step writes tracker.json to the user's session log
 * folder and broadcasts SEQUENCE_FINISHED.
 */
using ZALRAZO.Unity.Activity.UI;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Tablet;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using UnityEngine;

using UnityEngine.Assertions;

namespace ZALRAZO.Unity.Activity.Tracker
{
	/// <summary>
	/// Subclasses supply ValidateSteps and can widen the accepted messages, the start calls or
	/// EvaluateInternal.
	/// </summary>
	public abstract class TrackerSequenceBase : MonoBehaviour, IActivityTracker, IGameObject, IInitable
	{
		#region CONSTANS
		/// <summary>
		/// Broadcast by EndSequence only after tracker.json has been written and OnMessage
		/// unsubscribed.
		/// </summary>
		public const string SEQUENCE_FINISHED = "TRACKER_SEQUENCE_FINISHED";

		/// <summary>
		/// Seconds between INTERNAL_UPDATE evaluations in DoUpdate; with 0.5, a step is polled
		/// about twice a second.
		/// </summary>
		private const float __UPDATE_FREQUENCY = 0.5f;

		public enum Type
		{
			activity,
			tutorial,
		}

		#endregion

		#region  PUBLIC DATA

		public string sequenceName = "sequenceName";
		/// <summary>
		/// OnStepFinished fires at the top of every GoToNextStep, including the first call when no
		/// step has run yet.
		/// </summary>
		public EmptyEvent OnStepFinished;
		/// <summary>
		/// OnStepStarted fires last in StartCurrentStep_Internal, so also after stepping back or
		/// changing level.
		/// </summary>
		public EmptyEvent OnStepStarted;
		public Type type;

		public bool allowCustomSequence;
		/// <summary>
		/// When true, no directions or navigation line are shown, and tablet_lock or tablet_unlock
		/// messages do not refresh directions.
		/// </summary>
		public bool hideDirections;

		/// <summary>
		/// When false, DoUpdate does nothing, so steps advance only on NotifyManager messages.
		/// </summary>
		[SerializeField]
		private bool _useUpdateLoop;
		private float _nextUpdateEvent;
		public Transform stepsTransformParent;
		private bool _started;
		/// <summary>
		/// Optional; when null, tablet events are recorded and exported as null.
		/// </summary>
		public TabletBehaviour tabletBehaviour;

		[SerializeField]
		protected ZALRAZO.Unity.XR.NavigationMark _navigationMark;
		/// <summary>
		/// Set from ShowDirections when a step starts; while true DoUpdate does not draw the line,
		/// and OnGhostedTextDisplayed clears it.
		/// </summary>
		private bool _textDisplaying;
		/// <summary>
		/// Level passed to the start call; it marks the main level in the export and is not moved
		/// by IncreaseLevel or DecreaseLevel.
		/// </summary>
		private int _trackerLevel;

		/// <summary>
		/// Key into orderedSteps and orderedTimes for the list now in use; level changes move it.
		/// </summary>
		private int _virtualLevel;
		/// <summary>
		/// Moves in lockstep with _currentStepIndex; ChangeLevelInternal reads it as a position in
		/// the new level's list.
		/// </summary>
		private int _virtualStepIndex;

		/// <summary>
		/// Position in orderedSteps[_virtualLevel]: -1 before the first step, equal to the list's
		/// Count once the sequence has ended.
		/// </summary>
		protected int _currentStepIndex;

		[SerializeField]
		protected bool _showArrowDirection = true;

		/// <summary>
		/// Every level visited, the starting one first; each becomes one level entry in the
		/// exported data.
		/// </summary>
		private List<int> _usedLevels = new List<int>();
		public bool started => _started;

		public int trackerLevel { get
			{
				return _trackerLevel;
			} set
			{
				_trackerLevel = value;
			} }
		public ActivityBase linkedActivity;
		public UISettingsBase linkedUISettings;
		[SerializeField]
		protected TrackerStep[] _steps;
		public int currentStepIndex => _currentStepIndex;

		/// <summary>
		/// Null on the first step of the list, otherwise the entry just before currentStep.
		/// </summary>
		public TrackerStep previousStep
        {
			get
            {
				if(_currentStepIndex == 0)
                {
					return null;
                }
				return orderedSteps[_virtualLevel][_currentStepIndex - 1];
            }
        }

		public TrackerStep currentStep
        {
			get
            {
				// Valid only while _currentStepIndex lies inside the active list; at -1 or at
				// Count it indexes outside it.
				return orderedSteps[_virtualLevel][_currentStepIndex];
            }
        }

		public TrackerStep nextStep
		{
			get
			{
				// Null when the current step is the last one of the active list.
				if(orderedSteps[_virtualLevel].Count <= (_currentStepIndex + 1))
                {
					return null;
                }
				return orderedSteps[_virtualLevel][_currentStepIndex + 1];
			}
		}


		/// <summary>
		/// Set only by StartActivityTracker; a tutorial start leaves it as it was.
		/// </summary>
		internal IActivitySettings currentBaseSettings { get; private set; }
		public TrackerStep[] steps => _steps;

		/// <summary>
		/// Read-only view of the starting level's list; it does not follow later level changes.
		/// </summary>
		public IEnumerable<TrackerStep> currentSteps { get; private set; }
		public float totalTime { get; private set; }
		/// <summary>
		/// Built by OrderSteps: level key to the steps working at that level, in _steps order.
		/// </summary>
		protected Dictionary<int, List<TrackerStep>> orderedSteps;
		/// <summary>
		/// Same keys and indexes as orderedSteps, holding one timing and statistics record per
		/// step.
		/// </summary>
		private Dictionary<int, List<StepData>> orderedTimes;

		/// <summary>
		/// Key "TypeName, FieldName" of a static ID field, value its text; step ids are resolved
		/// through it.
		/// </summary>
		private Dictionary<string, string> _constDictionary;
		protected IUser _activeUser;
		/// <summary>
		/// DoUpdate redraws the line only when the current step's position differs from this.
		/// </summary>
		private Vector3 _lastMarkPosition;

		/// <summary>
		/// Time.time at start; totalTime and every statistics consumption are measured from it.
		/// </summary>
		private float _startTime;

		[SerializeField]
		private ScriptableObject _spriteAsset;
		private bool _initDone;
		#endregion
		#region INIT

		/// <summary>
		/// Guarded by _initDone so repeat calls do nothing; StartTrackerInternal depends on the
		/// orderedSteps built here.
		/// </summary>
		public void Init()
        {
			if (!_initDone)
			{
				// OnDestroy removes this handler only when _initDone is set, matching this
				// subscription.
				ActivityManager.instance.messageBox.ghostedText.OnTextDisplayed += OnGhostedTextDisplayed;
				BuildConstDictionary();
				OrderSteps();

				ControllerDataInstances.instance.Init();
				ControllerDataInstances.instance.activeControllerData.navigationMark = _navigationMark;
				_initDone = true;
			}
		}

		#endregion INIT

		#region STATIC IDS
		/// <summary>
		/// Scans TypeCache.types for non-interface types implementing ITrackerStaticIDs and stores
		/// every public static readonly field as "TypeName, FieldName" with its ToString value;
		/// const fields are not IsInitOnly and are left out. Example: readonly field A on class X
		/// gives key "X, A". Two types sharing a Name and field name would make Add throw.
		/// </summary>
		private void BuildConstDictionary()
        {
			System.Type _type = typeof(ITrackerStaticIDs);

			_constDictionary = new Dictionary<string, string>(20);
			List<System.Type> types = TypeCache.types;
			for(int i = 0; i < types.Count; i++)
            {
				if(_type.IsAssignableFrom(types[i]) && types[i].IsInterface == false)
                {
					FieldInfo[] fileds = types[i].GetFields(BindingFlags.Static | BindingFlags.Public);
					for(int g = 0; g < fileds.Length; g++)
                    {
						if(fileds[g].IsInitOnly)
                        {
							_constDictionary.Add(string.Format("{0}, {1}", types[i].Name, fileds[g].Name),  fileds[g].GetValue(null).ToString());
						}
                    }
				}
            }
        }


        #endregion STATIC IDS
        #region VIRTUAL
		public abstract void ValidateSteps(bool resetPositions = true);

        /// <summary>
        /// Only these names reach step evaluation; any other message goes to the special cases in
        /// OnMessage.
        /// </summary>
        public virtual bool IsAllowedMessageForEvaluate(string message)
        {
            bool result = false;
			switch (message)
			{
				case "grab":
				case "release":
				case "added":
				case "removed":
				case "drop":
				case "opened":
				case "closed":
				case "user_teleport":
				case "user_teleport_init":
				case "user_teleport_pre":
				case "user_teleport_peri":
				case "user_teleport_post":
				case "player_area_changed":
				case "snapping_release_object":
				case "snapping_place_object":
				case "ui_application_changed":
				case "activity_finished":
					result = true;
					break;

				default:
					break;
			}

			return result;
		}

		public virtual void StartActivityTracker(int level, IActivitySettings baseSettings)
		{
			currentBaseSettings = baseSettings;
			StartTrackerInternal(level);
		}

		public virtual void StartTutorialTracker(int level)
		{
			StartTrackerInternal(level);
		}

		/// <summary>
		/// A level outside the keys built by OrderSteps is ignored and the tracker stays unstarted.
		/// Indexes reset to -1 so the first GoToNextStep lands on 0 without recording an end for a
		/// step that never ran.
		/// </summary>
		protected void StartTrackerInternal(int level)
		{
			if(orderedSteps.ContainsKey(level) == true)
			{
				trackerLevel = level;
				_virtualLevel = level;
				_usedLevels.Add(level);
				currentSteps = orderedSteps[level].AsReadOnly();
				_currentStepIndex = -1; _virtualStepIndex = -1;

				_activeUser = NotifyManager.instance.activeUser;
				_startTime = Time.time;
				NotifyManager.instance.OnMessage += OnMessage;

				// Every step in _steps is initialised with the level, not only those filed under
				// it.
				for(int i = 0; i < _steps.Length; i++)
				{
					_steps[i].Init(level);
				}
				GoToNextStep();

				if (_useUpdateLoop)
				{
					_nextUpdateEvent = Time.time + __UPDATE_FREQUENCY;
				}
				_started = true;
			}

		}

		/// <summary>
		/// Has no Update of its own and must be called from outside each frame.
		/// </summary>
		public void DoUpdate()
		{
			if (_started == true)
			{
				if (_useUpdateLoop == true)
				{
					if (hideDirections == false)
					{
						ControllerDataInstances.instance.activeControllerData.UpdateBlink();
						// A step without settings counts as having a path.
						if (currentStep.stepSettings == null || currentStep.stepSettings.containsPath == true)
						{
							if (_lastMarkPosition != currentStep.position && _textDisplaying == false)
							{
								_navigationMark.DrawLine(currentStep.position, _showArrowDirection);
								_lastMarkPosition = currentStep.position;
							}
						}
					}

					// Sender is null and the message is INTERNAL_UPDATE, so steps can complete on
					// time or state alone.
					if (Time.time > _nextUpdateEvent)
					{
						_nextUpdateEvent = Time.time + __UPDATE_FREQUENCY;

						EvaluateInternal(null, "INTERNAL_UPDATE");
					}
				}
			}

		}

		/// <summary>
		/// Children of each step are moved up to the step's parent first, so DestroyImmediate
		/// removes only the step object itself.
		/// </summary>
		public void ClearSteps()
		{
			for (int i = 0; i < _steps.Length; i++)
			{
				if (_steps[i] != null)
				{
					if (_steps[i].transform.childCount > 0)
					{
						do
						{
							_steps[i].transform.GetChild(0).SetParent(_steps[i].transform.parent);
						} while (_steps[i].transform.childCount > 0);
					}
					DestroyImmediate(_steps[i].gameObject);
				}
			}
			_steps = new TrackerStep[0];
		}

		/// <summary>
		/// The hierarchy order returned here becomes the order of steps within each level.
		/// </summary>
		public void CreateFromChilds()
		{
			_steps = GetComponentsInChildren<TrackerStep>();
		}

		//MAIN PART, OTHER THINGS AROUND ARE HELPPERS
		protected virtual bool EvaluateInternal(MonoBehaviour sender, string message, params object[] parameters)
		{
			// The step is cached because GoToNextStep changes the index; a skipped step is passed
			// over unevaluated and reported as true.
			TrackerStep currentStepPtr = currentStep;
			if (currentStepPtr.skipThisStep == true)
			{
				GoToNextStep();
				return true;
			}
			bool evalRes = currentStepPtr.Evaluate(sender, message, parameters);
			if (evalRes == true)
			{
				GoToNextStep();
			}
			return evalRes;
		}

		/// <summary>
		/// Messages not evaluated can still refresh directions on tablet lock or unlock, or step
		/// back on tracker_back.
		/// </summary>
		private void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
		{
			if(IsAllowedMessageForEvaluate(message) == true)
            {
				EvaluateInternal(sender, message, parameters);
            }
            else
            {
				if("tablet_lock" == message || "tablet_unlock" == message)
                {
                    if (hideDirections == false)
                    {
						currentStep.ForceUpdateDirections();
					}
                }
				if ("tracker_back" == message)
				{
					GoToPreviousStep();
				}
			}
		}

		/// <summary>
		/// Raised when the ghosted text finishes showing; draws or hides the line and clears
		/// _textDisplaying so DoUpdate may redraw.
		/// </summary>
		private void OnGhostedTextDisplayed()
		{
			if (hideDirections == false &&
				(currentStep.stepSettings == null || currentStep.stepSettings.containsPath == true))
			{
				_navigationMark.DrawLine(currentStep.position, _showArrowDirection);
				_lastMarkPosition = currentStep.position;
			}
			else
			{
				_navigationMark.Hide();
			}

			_textDisplaying = false;
		}
		/// <summary>
		/// The NotifyManager checks keep teardown from touching it after play has stopped or once
		/// it is gone.
		/// </summary>
		private void OnDestroy()
		{
			if (PlayMode.application.isPlaying &&
				NotifyManager.isInstantiated && NotifyManager.instance)
			{
				NotifyManager.instance.OnMessage -= OnMessage;
			}
			if (_initDone && ActivityManager.instance != null)
			{
				ActivityManager.instance.messageBox.ghostedText.OnTextDisplayed -= OnGhostedTextDisplayed;
			}
		}

		/// <summary>
		/// Returns the string "null" when there is no previous step; an id missing from
		/// _constDictionary makes the indexer throw.
		/// </summary>
		public string GetPreviousStepID()
        {
			ITrackerStep prevStep = previousStep;
			if (prevStep == null) return "null";
			return _constDictionary[prevStep.id];

		}
		public string GetCurrentStepID()
        {
			return _constDictionary[currentStep.id];
		}
		public string GetNextStepID()
        {
			ITrackerStep nextStep = this.nextStep;
			if (nextStep == null) return "null";
			return _constDictionary[nextStep.id];
		}

		/// <summary>
		/// Refreshes directions for the active user on each step and sub-step, names unnamed steps
		/// after their settings type through the private _stepName field, then finds the level
		/// range. Example: min levels 1 and 2 with max levels 2 and 3 give keys 1 to 3. With no
		/// steps the range is negative, no keys exist and any start is ignored.
		/// </summary>
		private void OrderSteps()
		{
			int minLvl = 999;
			int maxLvl = -999;
			FieldInfo stepName = typeof(TrackerStep).GetField("_stepName", BindingFlags.Instance | BindingFlags.NonPublic);

			IUser user = NotifyManager.instance.activeUser;
			for (int i = 0; i < _steps.Length; i++)
			{
				_steps[i].directionsData.baseDirections.UpdateUserType(user);

				if (_steps[i].isGroup == true)
                {
					for (int j = 0; j < _steps[i].subSteps.Length; j++)
                    {
						_steps[i].subSteps[j].directionsData.baseDirections.UpdateUserType(user);
					}
                }

				if (_steps[i].name == string.Empty && _steps[i].stepSettings != null)
				{
					stepName.SetValue(_steps[i], _steps[i].stepSettings.GetType().Name);
					UnityEngine.Debug.LogFormat("Setup name for {0} as settings type => {1}", _steps[i], _steps[i].stepSettings.GetType().Name);
				}

				if (_steps[i].minLevel < minLvl)
				{
					minLvl = _steps[i].minLevel;
				}
				if (_steps[i].maxLevel > maxLvl)
				{
					maxLvl = _steps[i].maxLevel;
				}
			}
			// Example: minLvl 1 and maxLvl 3 give range 3, so the loop below runs for 1, 2 and 3.
			int range = maxLvl - minLvl + 1;

			orderedSteps = new Dictionary<int, List<TrackerStep>>();
			orderedTimes = new Dictionary<int, List<StepData>>();
			// Levels are stored with keys minLvl to maxLvl; a step is filed under level i only if
			// isWorkingWithThisLevel(i) holds for it.
			for (int i = minLvl; i < minLvl + range; i++)
			{
				orderedSteps.Add(i, new List<TrackerStep>());
				orderedTimes.Add(i, new List<StepData>());
				for (int j = 0; j < _steps.Length; j++)
				{
					if (_steps[j].isWorkingWithThisLevel(i) == true)
					{
						orderedSteps[i].Add(_steps[j]);

						orderedTimes[i].Add(new StepData());
					}
				}
			}
		}
		/// <summary>
		/// Closes the running step by hiding UI directions, stamping its end time and consuming
		/// navigation, tablet and device statistics gathered since _startTime, then calling
		/// EndStep; afterwards it moves on past any skipped steps.
		/// </summary>
		private void GoToNextStep()
		{
			if (OnStepFinished != null)
			{
				OnStepFinished();
			}
			if (_currentStepIndex >= 0)
			{
				UIDirections.Hide();
				orderedTimes[_virtualLevel][_currentStepIndex].endTime = Time.time;
				orderedTimes[_virtualLevel][_currentStepIndex].navigationEvents = ActivityManager.instance.navigationStatistics.ConsumeDataAsJSONNode(_startTime);
				orderedTimes[_virtualLevel][_currentStepIndex].tabletEvents = tabletBehaviour != null ? tabletBehaviour.statistics.ConsumeDataAsJSONNode(_startTime) : null;
				orderedTimes[_virtualLevel][_currentStepIndex].deviceEvents = ActivityManager.instance.deviceStatistics.ConsumeDataAsJSONNode(_startTime);


				currentStep.EndStep();
			}
			_currentStepIndex++;
			_virtualStepIndex++;

			// Running past the last step of the level in use ends the sequence instead of starting
			// a step.
			if (_currentStepIndex >= orderedSteps[_virtualLevel].Count)
			{
				EndSequence();
				return;
			}
			else if (currentStep.skipThisStep == true)
			{
				// Starts at the current index, already known to skip. Example: steps A, B(skip),
				// C(skip), D from A: the index becomes 1, the loop raises it to 3, and D starts.
				for (int i = _currentStepIndex; i < orderedSteps[_virtualLevel].Count; i++)
				{
					if (orderedSteps[_virtualLevel][i].skipThisStep)
					{
						_currentStepIndex++;
						_virtualStepIndex++;
					}
					else
					{
						break;
					}
				}
				if (_currentStepIndex >= orderedSteps[_virtualLevel].Count)
				{
					EndSequence();
					return;
				}
			}

			StartCurrentStep_Internal();
		}

		/// <summary>
		/// endTime -1 marks the record as still open; starting the same step again overwrites both
		/// times.
		/// </summary>
		private void StartCurrentStep_Internal()
        {
			orderedTimes[_virtualLevel][_currentStepIndex].startTime = Time.time;
			orderedTimes[_virtualLevel][_currentStepIndex].endTime = -1;

			currentStep.StartStep(_virtualLevel);
			// Read after StartStep, which receives the level and may pick the group's active
			// sub-step.
			orderedTimes[_virtualLevel][_currentStepIndex].subGroupIndex = currentStep.groupIndex;

			// Settings receive the step's position in the whole _steps array, not in the level
			// list.
			StartStepSettings(currentStep, GetStepIndexWithoutLevel(currentStep));


			var messageBox = ActivityManager.instance.messageBox;
			messageBox.spriteAsset = _spriteAsset;


			if (hideDirections == false)
			{
				_textDisplaying = currentStep.ShowDirections(true);
			}
			_navigationMark.Hide();

            // In the editor with a ClassicUser the text-displayed handlers are invoked at once,
            // which draws the line without waiting for the ghosted text.
            if (hideDirections == false && _textDisplaying && Application.isEditor &&
				NotifyManager.instance.activeUser is ClassicUser && ActivityManager.instance.messageBox.ghostedText.OnTextDisplayed != null)
            {
				ActivityManager.instance.messageBox.ghostedText.OnTextDisplayed();
			}
			if (OnStepStarted != null)
			{
				OnStepStarted();
			}
		}

		/// <summary>
		/// The step being left is neither ended nor given an end time before the earlier one
		/// restarts.
		/// </summary>
		private void GoToPreviousStep()
        {
            // The first step has no step before it, so it goes on.
            if (_currentStepIndex == 0)
            {
                return;
            }
            _currentStepIndex--;
			_virtualStepIndex--;
            if (currentStep.skipThisStep == true)
            {
                // The skipped target and the skipped steps before it are walked back over until a
                // step that does not skip is found.
                for (int i = _currentStepIndex; i > -1; i--)
                {
                    // Example: A(skip), B(skip), C, stepping back from C: the index goes to 1, the
                    // loop brings it to -1, and GoToNextStep returns to C.
                    if (orderedSteps[_virtualLevel][i].skipThisStep == true)
                    {
                        _currentStepIndex--;
                        _virtualStepIndex--;
                    }
                    else
                    {
                        break;
                    }
                }
                // With no step before it that does not skip, the tracker goes forward again from
                // -1, as at its start, over the skipped steps to the step it came from.
                if (_currentStepIndex < 0)
                {
                    GoToNextStep();
                    return;
                }
            }
            StartCurrentStep_Internal();
        }

        /// <summary>
        /// _started is cleared first so DoUpdate stops evaluating; the index stays at Count
        /// afterwards, leaving currentStep out of range.
        /// </summary>
        private void EndSequence()
		{
			_started = false;

			totalTime = Time.time - _startTime;

			_navigationMark.Hide();

			GenerateSequencePostData();

            NotifyManager.instance.OnMessage -= OnMessage;
            NotifyManager.SendMessage(this, SEQUENCE_FINISHED);
		}

		/// <summary>
		/// Never goes below 0, even when lower level keys exist.
		/// </summary>
		public void DecreaseLevel()
		{
			_virtualLevel--;
			if (_virtualLevel < 0)
			{
				_virtualLevel = 0;
				return;
			}
			// Kept at the lowest level of the steps.
			if (orderedSteps.ContainsKey(_virtualLevel) == false)
			{
				_virtualLevel++;
				return;
			}

			ChangeLevelInternal();
		}

		public void IncreaseLevel()
		{
			_virtualLevel++;
			// Kept at the highest level of the steps.
			if (orderedSteps.ContainsKey(_virtualLevel) == false)
			{
				_virtualLevel--;
				return;
			}

			ChangeLevelInternal();
		}

		/// <summary>
		/// Marks the level as used and restarts the step found at the current position in the new
		/// level's list; the sibling search accepts a step whose siblingID is one above or below.
		/// The step being left is not ended.
		/// </summary>
		private void ChangeLevelInternal()
		{
			if (_usedLevels.Contains(_virtualLevel) == false)
			{
				_usedLevels.Add(_virtualLevel);
			}

			TrackerStep cached = orderedSteps[_virtualLevel][_virtualStepIndex];
			List<TrackerStep> nextLevel = orderedSteps[_virtualLevel];

			bool lvlUpdated = false;
			int foundIndex = -1;
			for (int i = 0; i < nextLevel.Count; i++)
			{
				if (nextLevel[i] == cached)
				{
					lvlUpdated = true;
					foundIndex = i;
					break;
				}
			}
			if (lvlUpdated == false)
			{
				int siblingIDUp = cached.siblingID - 1;
				int siblingIDDown = cached.siblingID + 1;

				for (int i = 0; i < nextLevel.Count; i++)
				{
					if (nextLevel[i].siblingID == siblingIDUp || nextLevel[i].siblingID == siblingIDDown)
					{
						lvlUpdated = true;
						foundIndex = i;
						break;
					}
				}
			}
			if (lvlUpdated)
			{
				_currentStepIndex = foundIndex;
				_virtualStepIndex = foundIndex;
				StartCurrentStep_Internal();
			}
		}
		/// <summary>
		/// Compares by reference; -1 when the step is not in _steps.
		/// </summary>
		private int GetStepIndexWithoutLevel(ITrackerStep trackerStep)
		{
			for (int i = 0; i < _steps.Length; i++)
			{
				if (_steps[i] == trackerStep)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// For a group, only the active sub-step's settings start, receiving that sub-step;
		/// settings that are null are skipped.
		/// </summary>
		private void StartStepSettings(TrackerStep mainStep, int stepIndex)
		{
			if (mainStep.isGroup == true)
			{
				if(mainStep.subSteps[mainStep.groupIndex].stepSettings != null)
                {
				mainStep.subSteps[mainStep.groupIndex].stepSettings.StartStep(mainStep.subSteps[mainStep.groupIndex], stepIndex);
				}
			}
			else
			{
                if (mainStep.stepSettings != null)
                {
				mainStep.stepSettings.StartStep(mainStep, stepIndex);
                }
			}
		}

		private string GetDataFilename()
        {
			// tracker.json goes into the session log folder of whichever user is active at the
			// end.
			return System.IO.Path.Combine(NotifyManager.instance.activeUser.GetSessionLogPath(true), "tracker.json");
		}

		/// <summary>
		/// currentStep is written as null when the run went past the last step, as it does when
		/// called from EndSequence.
		/// </summary>
		private void GenerateSequencePostData()
        {
			TrackerSequenceData jsonData = new TrackerSequenceData(this);

			jsonData.header = new ZALRAZO.Unity.Serialization.SerializationHeader
			{
				firstCreation = true,
				creationAuthor = ActivityManager.RetrieveUserName(),
				lastAuthor = ActivityManager.RetrieveUserName()
			};

			jsonData.type = GetType().Name;

			if (_currentStepIndex >= orderedSteps[_virtualLevel].Count)
            {
				jsonData.currentStep = null;
			}
            else
            {
				jsonData.currentStep = currentStep;
			}

			// One entry per used level, each carrying the same totalTime; isMainLevel marks the
			// starting level.
			for (int i = 0; i < _usedLevels.Count; i++)
			{
				TrackerSequenceData.SequenceLevelData levelData = new TrackerSequenceData.SequenceLevelData();

				int level = _usedLevels[i];

				levelData.level = _usedLevels[i];
				levelData.isMainLevel = (trackerLevel == _usedLevels[i]);
				levelData.totalTime = totalTime;

				levelData.SetSteps(orderedSteps[level], orderedTimes[level]);

				jsonData.levelData.Add(levelData);
			}

			ActivityManager.ExportAllStatistics(_startTime, ActivityManager.instance.deviceStatistics, ActivityManager.instance.navigationStatistics, tabletBehaviour != null ? tabletBehaviour.statistics : null);

			jsonData.Serialize(GetDataFilename());
		}


        #endregion
        #region STEP SKIPPING
        /// <summary>
        /// Null arrays and unmatched names are ignored; each name marks only the first matching
        /// step.
        /// </summary>
        protected void SkipSteps(string[] stepConstIDValues, string[] settingsTypes)
		{
			TrackerStep step = null;
			if(stepConstIDValues != null)
            {
				for (int i = 0; i < stepConstIDValues.Length; i++)
				{
					step = GetStep(stepConstIDValues[i]);
					if (step != null)
					{
						step.SkipThisStep();
					}
				}
			}

			if(settingsTypes != null)
            {
				for (int i = 0; i < settingsTypes.Length; i++)
				{
					step = GetStepWithSettingsType(settingsTypes[i]);
					if (step != null)
					{
						step.SkipThisStep();
					}
				}
			}

		}
		/// <summary>
		/// Matches on the constant's value, not its key: if "X, A" maps to "v", GetStep("v") finds
		/// the step whose id is "X, A".
		/// </summary>
		public TrackerStep GetStep(string stepConstIDValue)
		{
			for (int i = 0; i < _steps.Length; i++)
			{
				if (_constDictionary[_steps[i].id] == stepConstIDValue)
				{
					return _steps[i];
				}
			}
			return null;
		}

		public T GetStep<T>(string stepConstIDValue)
		{
			TrackerStep step = null;
			for (int i = 0; i < _steps.Length; i++)
			{
				if (_constDictionary[_steps[i].id] == stepConstIDValue)
				{
					step = _steps[i];
					break;
				}
			}
			return (T)Convert.ChangeType(step, typeof(T));
			
		}

		/// <summary>
		/// Exact type match, so steps of derived types are not returned.
		/// </summary>
		public T GetStep<T>()
        {
			TrackerStep step = null;
			for (int i = 0; i < _steps.Length; i++)
			{
				if(_steps[i].GetType() == typeof(T))
				{
					step = _steps[i];
					break;
				}
			}
			return (T)Convert.ChangeType(step, typeof(T));
		}

		/// <summary>
		/// A match on a sub-step's settings returns the group step that holds it.
		/// </summary>
		public TrackerStep GetStepWithSettingsType(string settingsType)
		{
			for (int i = 0; i < _steps.Length; i++)
			{
				if (_steps[i].stepSettings != null &&
					_steps[i].stepSettings.GetType().Name == settingsType)
				{
					return _steps[i];
				}
				if(_steps[i].isGroup == true)
                {
					for (int j = 0; j < steps[i].subSteps.Length; j++)
                    {
						if (steps[i].subSteps[j].stepSettings != null &&
							steps[i].subSteps[j].stepSettings.GetType().Name == settingsType)
                        {
							return _steps[i];
						}
					}	
                }
			}
			return null;
		}

		public T GetStepWithSettingsType<T>(string settingsType)
		{
			TrackerStep step = null;
			for (int i = 0; i < _steps.Length; i++)
			{
				if (_steps[i].stepSettings != null &&
					_steps[i].stepSettings.GetType().Name == settingsType)
				{
					step = _steps[i];
					break;
				}
				if (_steps[i].isGroup == true)
				{
					for (int j = 0; j < steps[i].subSteps.Length; j++)
					{
						if (steps[i].subSteps[j].stepSettings != null &&
							steps[i].subSteps[j].stepSettings.GetType().Name == settingsType)
						{
							step = _steps[i];
							break;
						}
					}
				}
			}
			return (T)Convert.ChangeType(step, typeof(T));
		}

		#endregion

		#region Statics

		/// <summary>
		/// Created on first use from the registered ILogging; stays null, and is retried, while
		/// none is registered.
		/// </summary>
		private static ZALRAZO.Utils.Log.ILogger _logger;
		public static ZALRAZO.Utils.Log.ILogger logger
		{
			get
			{
				if (_logger == null)
				{
					ILogging logging = Implementator.Get<ILogging>();
					if(logging != null)
                    {
						_logger = logging.Get("UnityLogger", "TRACKER");
					}
				}
				return _logger;
			}
		}

		/// <summary>
		/// ConditionalAttribute drops calls to these methods unless DEBUG_TRACKER is defined where
		/// they are called.
		/// </summary>
		[Conditional("DEBUG_TRACKER")]
		public static void Log(string format, params object[] paramList)
		{
			logger.Info(format, paramList);
		}

		[Conditional("DEBUG_TRACKER")]
		public static void LogWarning(string format, params object[] paramList)
		{
			logger.Warn(format, paramList);
		}

		[Conditional("DEBUG_TRACKER")]
		public static void LogError(string format, params object[] paramList)
		{
			logger.Error(format, paramList);
		}

		#endregion

		#region IGameObject

		 /// <summary>
		 /// Explicit interface members forward to the component's own transform, gameObject and
		 /// enabled.
		 /// </summary>
		 Transform IGameObject.transform { get { return transform; } }
		GameObject IGameObject.gameObject { get { return gameObject; } }
		bool IGameObject.enabled { get { return enabled; } set { enabled = value; } }

		#endregion IGameObject
	}
}
