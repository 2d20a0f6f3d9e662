/*
 * Compares a device's current targets with the previous frame's list and records enter, exit,
 * click and miss-click events, each with a counter for the interval and one for the session. Each
 * event is written into the shared interactionData by SetTargetDetails and then filed by
 * AddInteraction under the current time.
 */
using System.Collections.Generic;
using ZALRAZO.Unity.XR;
using UnityEngine;

namespace ZALRAZO.Unity.Statistics
{
    /// <summary>
    /// Per-hand target tracking: each frame the device's targets are compared with the previous
    /// frame's, and enters, exits, clicks on a target and clicks on nothing are recorded.
    /// </summary>
    public partial class DeviceStatistics
    {
        void ProcessTargets(IUserDevice device, ref List<ITargetInteractive> previousTargets, ref TargetInteractionData interactionData)
        {
            // A null list counts as no targets, so every previous target is then recorded as an
            // exit.
            List<ITargetInteractive> currentTargets = device.activeTargets ?? new List<ITargetInteractive>();

            for (int i = 0; i < currentTargets.Count; i++)
            {
                if (!previousTargets.Contains(currentTargets[i]))
                {
                    SetTargetDetails(ref interactionData, "enter", currentTargets[i], device);
                    AddInteraction(interactionData);
                    _enterCount++;
                    _allEnterCount++;
                }
            }

            for (int i = 0; i < previousTargets.Count; i++)
            {
                if (!currentTargets.Contains(previousTargets[i]))
                {
                    SetTargetDetails(ref interactionData, "exit", previousTargets[i], device);
                    AddInteraction(interactionData);
                    _exitCount++;
                    _allExitCount++;
                }
            }

            if (device.input != null && device.input.buttonDown.Contains(ButtonID.Action))
            {
                // With targets, each hovered target gets its own click entry, but the counters
                // rise only once per press: two targets give two entries and _clickCount + 1.
                if (currentTargets.Count > 0)
                {
                    for (int i = 0; i < currentTargets.Count; i++)
                    {
                        SetTargetDetails(ref interactionData, "click", currentTargets[i], device);
                        AddInteraction(interactionData);
                    }
                    _clickCount++;
                    _allClickCount++;
                }
                else
                {
                    // A press with nothing targeted is logged with a null target.
                    SetTargetDetails(ref interactionData, "missClick", null, device);
                    AddInteraction(interactionData);
                    _missClickCount++;
                    _allMissClickCount++;
                }
            }
        }

        void AddInteraction(TargetInteractionData interactionData)
        {
            // Several events in one frame share the same time key.
            float t = Time.time;
            // Add throws on a key already present, so only the first event of a frame creates the
            // list; later events in that frame are appended to it.
            if (!_targetInteractions.ContainsKey(t))
            {
                _targetInteractions.Add(t, new List<TargetInteractionData>(2));
            }
            if (!_allTargetInteractions.ContainsKey(t))
            {
                _allTargetInteractions.Add(t, new List<TargetInteractionData>(2));
            }
            _targetInteractions[t].Add(interactionData);
            _allTargetInteractions[t].Add(interactionData);
        }
    }
}
