/*
 * Tracks teleport use for each hand of the active user and exports it as JSON. Each hand has a
 * TPData record holding its Teleporter and the times and positions of one teleport. OnMessage
 * marks a hand pending when its teleport is called and passes pending records to
 * ProcessPostTPEvent after the fade-out ends. Process hands each equipped hand's input to
 * Process_Interal. ConsumeDataAsJSONNode exports and clears the interval totals and records, while
 * GetAllDataAsJSONNode exports the all-time set.
 */
using ZALRAZO.Unity.XR;
using ZALRAZO.Utils.JSON;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace ZALRAZO.Unity.Statistics
{
    public partial class NavigationStatistics
    {
        /// <summary>
        /// Written as the version of the "navigation" node by GetAllDataAsJSONNode.
        /// </summary>
        public const int VERSION = 2;

        TPData _leftTPData;
        TPData _rightTPData;

        IUser _activeUser;
        /// <summary>
        /// Fixed at construction; both export methods subtract it from entry times.
        /// </summary>
        float _timeOffset;

        int _correctTP;
        int _allCorrectTP;
        /// <summary>
        /// Interval distance total; ConsumeDataAsJSONNode zeroes it together with _correctTP.
        /// </summary>
        float _TPDistance;
        float _allTPDistance;


        /// <summary>
        /// Teleport records keyed by time, one record per key rather than the list per key used in
        /// device statistics.
        /// </summary>
        Dictionary<float, TPData> _teleportationData;
        Dictionary<float, TPData> _allTeleportationData;

        /// <summary>
        /// Reflection handle to Teleporter's non-public instance field "_targetNone"; null if the
        /// type has no such field.
        /// </summary>
        FieldInfo _targetNoneFieldInfo;

        public NavigationStatistics(IUser activeUser, float timeOffset)
        {
            _activeUser = activeUser;
            _timeOffset = timeOffset;
            // A hand with no Teleporter among its children gets a null teleporter, and Process
            // then skips that side.
            _leftTPData = new TPData(Side.Left, _activeUser.GetHand(Side.Left).transform.GetComponentInChildren<Teleporter>());
            _rightTPData = new TPData(Side.Right, _activeUser.GetHand(Side.Right).transform.GetComponentInChildren<Teleporter>());

            _correctTP = 0;
            _allCorrectTP = 0;
            _TPDistance = 0;
            _allTPDistance = 0;

            _teleportationData = new Dictionary<float, TPData>();
            _allTeleportationData = new Dictionary<float, TPData>();

            _targetNoneFieldInfo = typeof(Teleporter).GetField("_targetNone", BindingFlags.Instance | BindingFlags.NonPublic);
        }

        public void Destroy()
        {
            if (NotifyManager.isInstantiated && NotifyManager.instance)
                NotifyManager.instance.OnMessage -= OnMessage;
        }

        /// <summary>
        /// TPData is passed by ref so that Process_Interal updates the stored record rather than a
        /// copy.
        /// </summary>
        public void Process()
        {
            if (_leftTPData.teleporter != null && _activeUser.GetDevice(Side.Left).input != null)
            {
                Process_Interal(ref _leftTPData, _activeUser.GetDevice(Side.Left).input);
            }
            if (_rightTPData.teleporter != null && _activeUser.GetDevice(Side.Right).input != null)
            {
                Process_Interal(ref _rightTPData, _activeUser.GetDevice(Side.Right).input);
            }
        }

        /// <summary>
        /// For "user_teleport_call" the side is the second parameter; for "user_teleport" the state
        /// is the first. Only AfterFadeOut acts. Each pending hand has its flag cleared before
        /// ProcessPostTPEvent, so a later fade-out does not handle it again, and both hands can be
        /// pending at once.
        /// </summary>
        public void OnMessage(MonoBehaviour sender, string message, object[] parameters)
        {
            switch (message)
            {
                case "user_teleport_call":
                    {
                        Side side = (Side)parameters[1];
                        switch (side)
                        {
                            case Side.Left:
                                ProcessCallTPEvent(ref _leftTPData);
                                break;
                            case Side.Right:
                                ProcessCallTPEvent(ref _rightTPData);
                                break;
                            default:
                                break;
                        }
                        break;
                    }
                case "user_teleport":
                    {
                        Teleport.State teleportState = (Teleport.State)parameters[0];
                        switch (teleportState)
                        {
                            case Teleport.State.BeforeFadeIn:
                                break;
                            case Teleport.State.AfterFadeIn:
                                break;
                            case Teleport.State.BeforeFadeOut:
                                break;
                            case Teleport.State.AfterFadeOut:
                                {
                                    if (_leftTPData.willBeNextEvent)
                                    {
                                        _leftTPData.willBeNextEvent = false;
                                        ProcessPostTPEvent(ref _leftTPData);
                                    }
                                    if (_rightTPData.willBeNextEvent)
                                    {
                                        _rightTPData.willBeNextEvent = false;
                                        ProcessPostTPEvent(ref _rightTPData);
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Marks the hand pending and records the time and the user's foot position at the call.
        /// These are the up values read by pressedTime, upDistance, tpDistance and fadeDuration.
        /// </summary>
        void ProcessCallTPEvent(ref TPData tp)
        {
            tp.willBeNextEvent = true;
            tp.inputUpTime = Time.time;
            tp.inputUpPosition = _activeUser.footPosition;
        }

        /// <summary>
        /// Exports and then resets the interval totals and records. Entry times subtract
        /// _timeOffset: a record at key 35 with offset 5 is written at 30.
        /// </summary>
        public JSONNode ConsumeDataAsJSONNode(float timeOffset = 0f)
        {
            JSONNode node = new JSONClass();
            node["correctTP"].AsInt = _correctTP;
            node["distance"].AsFloat = _TPDistance;

            JSONNode entries = node["teleportation"].AsArray;
            foreach (var kvp in _teleportationData)
            {
                kvp.Value.GetDataNode(entries, kvp.Key - _timeOffset);
            }

            _correctTP = 0;
            _TPDistance = 0;
            _teleportationData = new Dictionary<float, TPData>();
            return node;
        }

        /// <summary>
        /// Writes into rootNode["navigation"] without resetting anything, so each call exports the
        /// whole history.
        /// </summary>
        public JSONNode GetAllDataAsJSONNode(JSONNode rootNode, float timeOffset = 0f)
        {
            JSONNode node = rootNode["navigation"].AsObject;
            node["version"].AsInt = VERSION;
            node["correctTP"].AsInt = _allCorrectTP;
            node["distance"].AsFloat = _allTPDistance;

            JSONNode entries = node["teleportation"].AsArray;
            foreach (var kvp in _allTeleportationData)
            {
                kvp.Value.GetDataNode(entries, kvp.Key - _timeOffset);
            }
            return node;
        }
    }

    /// <summary>
    /// Per-hand teleport record; the derived values below are computed on each read from the stored
    /// times and positions.
    /// </summary>
    struct TPData
    {
        Teleporter _teleporter;
        Side _side;

        public bool willBeNextEvent;
        public string result;
        public int frame;
        public Vector3 inputDownPosition;
        public Vector3 inputUpPosition;
        public Vector3 tpPosition;
        public float inputDownTime;
        public float inputUpTime;
        public float postTime;

        /// <summary>
        /// frame is stamped with the creation frame; every time and position starts at zero.
        /// </summary>
        public TPData(Side side, Teleporter teleporter)
        {
            postTime = 0;
            inputDownTime = 0f;
            inputUpTime = 0f;
            result = string.Empty;
            frame = Time.frameCount;
            willBeNextEvent = false;
            inputDownPosition = Vector3.zero;
            inputUpPosition = Vector3.zero;
            tpPosition = Vector3.zero;

            _teleporter = teleporter;
            _side = side;
        }

        public Teleporter teleporter
        {
            get { return _teleporter; }
        }

        public Side side
        {
            get { return _side; }
        }

        /// <summary>
        /// Time between input down and input up; for example, down at 2.0 s and up at 2.6 s give
        /// 0.6.
        /// </summary>
        public float pressedTime
        {
            get { return inputUpTime - inputDownTime; }
        }

        /// <summary>
        /// Distance the user moved between input down and input up.
        /// </summary>
        public float upDistance
        {
            get { return Vector3.Distance(inputUpPosition, inputDownPosition); }
        }

        /// <summary>
        /// Distance from where the user stood at the call to the teleport position.
        /// </summary>
        public float tpDistance
        {
            get { return Vector3.Distance(tpPosition, inputUpPosition); }
        }

        /// <summary>
        /// Time from the call to postTime; for example, a call at 2.6 s and postTime 3.1 s give
        /// 0.5.
        /// </summary>
        public float fadeDuration
        {
            get { return postTime - inputUpTime; }
        }

        /// <summary>
        /// Writes one entry under parentNode with the caller's already-offset time and the derived
        /// values computed at this moment.
        /// </summary>
        public void GetDataNode(JSONNode parentNode, float time)
        {
            JSONNode node = parentNode["entry"].AsObject;
            node["time"].AsFloat = time;
            node["frame"].AsInt = frame;
            node["side"] = (JSONNode)side.ToString();
            node["result"] = (JSONNode)result;
            node["pressedTime"].AsFloat = pressedTime;
            node["distanceB4TP"].AsFloat = upDistance;
            node["tpDistance"].AsFloat = tpDistance;
            node["fadeDuration"].AsFloat = fadeDuration;
        }
    }
}
