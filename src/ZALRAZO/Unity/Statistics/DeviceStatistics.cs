/*
 * Collects per-device interaction statistics for the active user and exports them as JSON. Grab
 * and release notifications arrive through OnMessage and are stored under their Time.time. Each
 * Process call passes ProcessTargets the target lists captured by the previous call. Every record
 * and counter is kept twice. ConsumeDataAsJSONNode exports and clears the interval set, while
 * GetAllDataAsJSONNode exports the all-time set without clearing it. TargetInteractionData and
 * DeviceSwitchData are value records, and each one writes a single JSON entry.
 */
using System.Collections.Generic;
using ZALRAZO.Unity.XR;
using ZALRAZO.Utils.JSON;
using UnityEngine;

namespace ZALRAZO.Unity.Statistics
{
    public partial class DeviceStatistics
    {
        /// <summary>
        /// Written as the version of the "devices" node by GetAllDataAsJSONNode.
        /// </summary>
        public const int VERSION = 2;

        /// <summary>
        /// Interval grab/release records keyed by Time.time; several events in the same frame share
        /// one key and its list.
        /// </summary>
        Dictionary<float, List<DeviceSwitchData>> _deviceSwitches;
        /// <summary>
        /// All-time copy of the same records; the consume path never clears it.
        /// </summary>
        Dictionary<float, List<DeviceSwitchData>> _allDeviceSwitches;
        /// <summary>
        /// Per-hand scratch records passed by ref to ProcessTargets, so changes land in these
        /// fields rather than in a copy of the struct.
        /// </summary>
        TargetInteractionData _leftTargetData;
        TargetInteractionData _rightTargetData;
        /// <summary>
        /// Interval target-interaction records keyed by time; replaced by ConsumeDataAsJSONNode.
        /// </summary>
        Dictionary<float, List<TargetInteractionData>> _targetInteractions;
        /// <summary>
        /// All-time target interactions; GetAllDataAsJSONNode totals their button flags and lists
        /// them.
        /// </summary>
        Dictionary<float, List<TargetInteractionData>> _allTargetInteractions;

        /// <summary>
        /// ConsumeDataAsJSONNode exports and zeroes the interval counters. The matching _all
        /// counters are exported by GetAllDataAsJSONNode and are not reset in this code.
        /// </summary>
        int _exitCount;
        int _allExitCount;
        int _enterCount;
        int _allEnterCount;
        int _missClickCount;
        int _allMissClickCount;
        int _clickCount;
        int _allClickCount;

        /// <summary>
        /// Targets each device reported at the end of the previous Process call; empty until the
        /// first call.
        /// </summary>
        List<ITargetInteractive> _leftTargets;
        List<ITargetInteractive> _rightTargets;

        IUser _activeUser;

        /// <summary>
        /// Starts with empty maps and snapshots and zeroed counters; each per-hand record gets its
        /// Side here, and that Side cannot change afterwards.
        /// </summary>
        public DeviceStatistics(IUser activeUser)
        {
            _deviceSwitches = new Dictionary<float, List<DeviceSwitchData>>();
            _allDeviceSwitches = new Dictionary<float, List<DeviceSwitchData>>();
            _targetInteractions = new Dictionary<float, List<TargetInteractionData>>();
            _allTargetInteractions = new Dictionary<float, List<TargetInteractionData>>();
            _leftTargets = new List<ITargetInteractive>();
            _rightTargets = new List<ITargetInteractive>();
            _activeUser = activeUser;
            _leftTargetData = new Statistics.TargetInteractionData(Side.Left);
            _rightTargetData = new Statistics.TargetInteractionData(Side.Right);
        }

        /// <summary>
        /// Detaches OnMessage from the notifier; the guard skips a NotifyManager that was never
        /// created or has already been destroyed.
        /// </summary>
        public void Destroy()
        {
            if (NotifyManager.isInstantiated && NotifyManager.instance)
                NotifyManager.instance.OnMessage -= OnMessage;
        }

        /// <summary>
        /// ProcessTargets receives the snapshot stored by the previous call, and snapshots are
        /// replaced only after both sides are handled. A missing device is skipped and leaves an
        /// empty snapshot. Copies are taken so that the stored lists do not change when a device
        /// edits its own activeTargets.
        /// </summary>
        public void Process()
        {
            if (_activeUser.leftDevice != null)
            {
                ProcessTargets(_activeUser.leftDevice, ref _leftTargets, ref _leftTargetData);
            }
            if (_activeUser.rightDevice != null)
            {
                ProcessTargets(_activeUser.rightDevice, ref _rightTargets, ref _rightTargetData);
            }

            _leftTargets = _activeUser.leftDevice != null ? new List<ITargetInteractive>(_activeUser.leftDevice.activeTargets) : new List<ITargetInteractive>();
            _rightTargets = _activeUser.rightDevice != null ? new List<ITargetInteractive>(_activeUser.rightDevice.activeTargets) : new List<ITargetInteractive>();
        }

        /// <summary>
        /// Only "grab" and "release" are recorded, and only when the first parameter is an
        /// IUserDevice; other messages and parameter types are ignored.
        /// </summary>
        public void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            switch (message)
            {
                case "grab":
                case "release":
                    if (parameters.Length > 0)
                    {
                        IUserDevice device = parameters[0] as IUserDevice;
                        if (device != null)
                        {
                            // Events in the same frame share Time.time, so they go into one list;
                            // a new key is added to the interval map and the all-time map
                            // together.
                            float t = Time.time;
                            if (!_deviceSwitches.ContainsKey(t))
                            {
                                _deviceSwitches.Add(t, new List<DeviceSwitchData>(2));
                                _allDeviceSwitches.Add(t, new List<DeviceSwitchData>(2));
                            }

                            // deviceName here is the device object's name and deviceType is its
                            // class name. A device without an IReplayable component gets the
                            // literal "null" as replay id.
                            var data = new DeviceSwitchData(device.side)
                            {
                                action = message,
                                deviceName = device.transform.name,
                                deviceType = device.GetType().Name,
                                frame = Time.frameCount,
                            };

                            IReplayable replayable = device.transform.GetComponent<IReplayable>();
                            if (replayable != null) data.replayId = replayable.replayId;
                            else data.replayId = "null";

                            // DeviceSwitchData is a struct, so each map holds its own copy of the
                            // record.
                            _deviceSwitches[t].Add(data);
                            _allDeviceSwitches[t].Add(data);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Fills a record by ref with the current frame, the action, names and the device's button
        /// state this frame. The replay id comes from the device, not the target. If the target is
        /// destroyed, the replay id, target name and target type become the literal "null", while
        /// deviceName still records the device's class name.
        /// </summary>
        void SetTargetDetails(ref TargetInteractionData interactionData, string action, ITargetInteractive target, IUserDevice userDevice)
        {
            interactionData.frame = Time.frameCount;
            interactionData.action = action;
            if (!target.IsDestroyed())
            {
                IReplayable replayable = userDevice.transform.GetComponent<IReplayable>();
                if (replayable != null) interactionData.replayId = replayable.replayId;
                else interactionData.replayId = "null";
                interactionData.targetName = target.transform.name;
                interactionData.targetType = target.GetType().Name;
                interactionData.deviceName = userDevice.GetType().Name;
            }
            else
            {
                interactionData.replayId = "null";
                interactionData.targetName = "null";
                interactionData.targetType = "null";
                interactionData.deviceName = userDevice.GetType().Name;

            }
            // Each flag is true when the button is in the device's down or up set this frame. For
            // example, the frame Action is pressed gives actionClickDown true and actionClickUp
            // false.
            interactionData.actionClickDown = userDevice.input.buttonDown.Contains(ButtonID.Action);
            interactionData.actionClickUp = userDevice.input.buttonUp.Contains(ButtonID.Action);
            interactionData.releaseClickDown = userDevice.input.buttonDown.Contains(ButtonID.Release);
            interactionData.releaseClickUp = userDevice.input.buttonUp.Contains(ButtonID.Release);
            interactionData.teleporterClickDown = userDevice.input.buttonDown.Contains(ButtonID.Teleporter);
            interactionData.teleporterClickUp = userDevice.input.buttonUp.Contains(ButtonID.Teleporter);
        }

        /// <summary>
        /// Exports the interval counters and records, then resets them, leaving the all-time data
        /// untouched. Times are relative: a record at key 12.5 with timeOffset 10 is written with
        /// time 2.5.
        /// </summary>
        public JSONNode ConsumeDataAsJSONNode(float timeOffset = 0f)
        {
            JSONNode node = new JSONClass();
            node["enterCount"].AsInt = _enterCount;
            node["exitCount"].AsInt = _exitCount;
            node["clickCount"].AsInt = _clickCount;
            node["missClickCount"].AsInt = _missClickCount;

            JSONNode entries = node["grabrelease"].AsArray;
            foreach (var kvp in _deviceSwitches)
            {
                for (int i = 0; i < kvp.Value.Count; i++)
                {
                    kvp.Value[i].GetDataNode(entries, kvp.Key - timeOffset);
                }
            }

            entries = node["interactions"].AsArray;
            foreach (var kvp in _targetInteractions)
            {
                for (int i = 0; i < kvp.Value.Count; i++)
                {
                    kvp.Value[i].GetDataNode(entries, kvp.Key - timeOffset);
                }
            }

            // Resetting here makes each call cover only what happened since the previous call.
            _enterCount = 0;
            _exitCount = 0;
            _clickCount = 0;
            _missClickCount = 0;
            _targetInteractions = new Dictionary<float, List<TargetInteractionData>>();
            _deviceSwitches = new Dictionary<float, List<DeviceSwitchData>>();
            return node;
        }

        /// <summary>
        /// Writes the running totals into rootNode["devices"] with the version and resets nothing,
        /// so repeated calls export the same history again. Each of the six button totals counts
        /// the records whose flag is set; for example, two interactions with actionClickDown true
        /// give actionClickDown 2.
        /// </summary>
        public JSONNode GetAllDataAsJSONNode(JSONNode rootNode, float timeOffset = 0f)
        {
            JSONNode node = rootNode["devices"].AsObject;
            node["version"].AsInt = VERSION;

            JSONNode switchNode = node["grabrelease"].AsArray;
            foreach (var kvp in _allDeviceSwitches)
            {
                for (int i = 0; i < kvp.Value.Count; i++)
                {
                    kvp.Value[i].GetDataNode(switchNode, kvp.Key - timeOffset);
                }
            }

            node["enterCount"].AsInt = _allEnterCount;
            node["exitCount"].AsInt = _allExitCount;
            node["clickCount"].AsInt = _allClickCount;
            node["missClickCount"].AsInt = _allMissClickCount;

            int actionDown = 0;
            int actionUp = 0;
            int releaseDown = 0;
            int releaseUp = 0;
            int tpDown = 0;
            int tpUp = 0;
            foreach (var kvp in _allTargetInteractions)
            {
                for (int i = 0; i < kvp.Value.Count; i++)
                {
                    if (kvp.Value[i].actionClickDown)
                        actionDown++;
                    if (kvp.Value[i].actionClickUp)
                        actionUp++;
                    if (kvp.Value[i].releaseClickDown)
                        releaseDown++;
                    if (kvp.Value[i].releaseClickUp)
                        releaseUp++;
                    if (kvp.Value[i].teleporterClickDown)
                        tpDown++;
                    if (kvp.Value[i].teleporterClickUp)
                        tpUp++;
                }
            }

            node["actionClickDown"].AsInt = actionDown;
            node["actionClickUp"].AsInt = actionUp;
            node["releaseClickDown"].AsInt = releaseDown;
            node["releaseClickUp"].AsInt = releaseUp;
            node["teleporterClickDown"].AsInt = tpDown;
            node["teleporterClickUp"].AsInt = tpUp;

            JSONNode entries = node["interactions"].AsArray;
            foreach (var kvp in _allTargetInteractions)
            {
                for (int i = 0; i < kvp.Value.Count; i++)
                {
                    kvp.Value[i].GetDataNode(entries, kvp.Key - timeOffset);
                }
            }

            return node;
        }


        /// <summary>
        /// Writes an entry with the offset time, its text form from
        /// ActivityManager.GetTimeFromFloat, and a string value; for example, time 70 with offset
        /// 10 is written as 60.
        /// </summary>
        void CreateJSONNode(JSONNode parentNode, float time, string value, float timeOffset)
        {
            JSONNode node = parentNode["entry"].AsObject;
            node["time"].AsFloat = time - timeOffset;
            node["formattedTime"] = (JSONNode)Activity.ActivityManager.GetTimeFromFloat(time - timeOffset);
            node["value"] = (JSONNode)value;
        }
    }

    /// <summary>
    /// Value record of one target interaction. frame holds the creation frame until
    /// SetTargetDetails overwrites it.
    /// </summary>
    struct TargetInteractionData
    {
        Side _side;
        public string action;
        public string replayId;
        public string deviceName;
        public string targetName;
        public string targetType;
        public bool actionClickDown;
        public bool actionClickUp;
        public bool releaseClickDown;
        public bool releaseClickUp;
        public bool teleporterClickDown;
        public bool teleporterClickUp;
        public int frame;

        public TargetInteractionData(Side side)
        {
            _side = side;
            action = string.Empty;
            replayId = string.Empty;
            deviceName = string.Empty;
            targetName = string.Empty;
            targetType = string.Empty;
            actionClickDown = false;
            actionClickUp = false;
            releaseClickDown = false;
            releaseClickUp = false;
            teleporterClickDown = false;
            teleporterClickUp = false;
            frame = Time.frameCount;
        }

        /// <summary>
        /// Read-only, so a record's hand is fixed by its constructor.
        /// </summary>
        public Side side
        {
            get { return _side; }
        }

        /// <summary>
        /// Writes one entry under parentNode. The caller supplies the time with the offset already
        /// subtracted, and side is written as the enum name.
        /// </summary>
        public void GetDataNode(JSONNode parentNode, float time)
        {
            JSONNode node = parentNode["entry"].AsObject;
            node["time"].AsFloat = time;
            node["frame"].AsInt = frame;
            node["side"] = (JSONNode)side.ToString();
            node["action"] = (JSONNode)action;
            node["replayId"] = (JSONNode)replayId;
            node["deviceName"] = (JSONNode)deviceName;
            node["targetName"] = (JSONNode)targetName;
            node["targetType"] = (JSONNode)targetType;

            node["actionClickDown"].AsBool = actionClickDown;
            node["actionClickUp"].AsBool = actionClickUp;
            node["releaseClickDown"].AsBool = releaseClickDown;
            node["releaseClickUp"].AsBool = releaseClickUp;
            node["teleporterClickDown"].AsBool = teleporterClickDown;
            node["teleporterClickUp"].AsBool = teleporterClickUp;
        }
    }

    /// <summary>
    /// Value record of one grab or release. The frame is stamped at construction, which in
    /// OnMessage is the frame the event is handled.
    /// </summary>
    struct DeviceSwitchData
    {
        Side _side;
        public string deviceName;
        public string replayId;
        public string deviceType;
        public string action;
        public int frame;
        public DeviceSwitchData(Side side)
        {
            _side = side;
            deviceName = string.Empty;
            deviceType = string.Empty;
            action = string.Empty;
            replayId = string.Empty;
            frame = Time.frameCount;
        }

        public Side side
        {
            get { return _side; }
        }

        /// <summary>
        /// Follows the same time convention as TargetInteractionData.GetDataNode, but writes
        /// deviceType in place of the target fields and button flags.
        /// </summary>
        public void GetDataNode(JSONNode parentNode, float time)
        {
            JSONNode node = parentNode["entry"].AsObject;
            node["time"].AsFloat = time;
            node["frame"].AsInt = frame;
            node["side"] = (JSONNode)side.ToString();
            node["action"] = (JSONNode)action;
            node["replayId"] = (JSONNode)replayId;
            node["deviceName"] = (JSONNode)deviceName;
            node["deviceType"] = (JSONNode)deviceType;
        }
    }
}
