using System.Collections.Generic;
using ZALRAZO.Unity.XR;
using UnityEngine;

namespace ZALRAZO.Unity.Statistics
{
    /// <summary>
    /// Per-hand teleport tracking: the teleport button press, the call, the end of the fade (the
    /// teleport is counted) and, on the next recorded frame, the point the user landed on (its
    /// distance is added). A release that calls no teleport is kept as a missed teleport.
    /// </summary>
    public partial class NavigationStatistics
    {
        public const string RESULT_CORRECT = "correct";
        public const string RESULT_NONE = "none";
        public const string RESULT_FORBIDDEN = "forbidden";

        /// <summary>
        /// Time key of each hand's teleport whose landing point is still to be read: the user is
        /// moved right after the fade-out step.
        /// </summary>
        Dictionary<Side, float> _landingPending = new Dictionary<Side, float>();

        /// <summary>
        /// Called each recorded frame for a hand that has a teleporter: the press of the teleport
        /// button starts an attempt; its release without a teleport call ends it as missed.
        /// </summary>
        void Process_Interal(ref TPData tp, IControllerInput input)
        {
            ProcessLanding(tp.side);

            if (input.buttonDown.Contains(ButtonID.Teleporter))
            {
                tp.frame = Time.frameCount;
                tp.inputDownTime = Time.time;
                tp.inputDownPosition = _activeUser.footPosition;
            }
            else if (input.buttonUp.Contains(ButtonID.Teleporter) && !tp.willBeNextEvent)
            {
                string result = GetMissedResult(tp.teleporter);
                if (result != null)
                {
                    tp.inputUpTime = Time.time;
                    tp.inputUpPosition = _activeUser.footPosition;
                    tp.tpPosition = tp.inputUpPosition;
                    tp.postTime = Time.time;
                    tp.result = result;
                    AddTeleportation(tp);
                }
            }
        }

        /// <summary>
        /// The fade before the move is over: the teleport is counted; its landing point is read
        /// on the next recorded frame.
        /// </summary>
        void ProcessPostTPEvent(ref TPData tp)
        {
            tp.postTime = Time.time;
            tp.tpPosition = _activeUser.footPosition;
            tp.result = RESULT_CORRECT;

            _correctTP++;
            _allCorrectTP++;

            _landingPending[tp.side] = AddTeleportation(tp);
        }

        /// <summary>
        /// Writes the landing point of the hand's last teleport into its entries and adds the
        /// distance covered.
        /// </summary>
        void ProcessLanding(Side side)
        {
            float key;
            if (!_landingPending.TryGetValue(side, out key))
            {
                return;
            }
            _landingPending.Remove(side);

            TPData tp;
            if (!_allTeleportationData.TryGetValue(key, out tp))
            {
                return;
            }
            tp.tpPosition = _activeUser.footPosition;
            _allTeleportationData[key] = tp;
            if (_teleportationData.ContainsKey(key))
            {
                _teleportationData[key] = tp;
            }

            _TPDistance += tp.tpDistance;
            _allTPDistance += tp.tpDistance;
        }

        /// <summary>
        /// Why a release did not teleport: the arc hit nothing (the "none" target is shown), or it
        /// hit a place where teleporting is not allowed. Null when the release will teleport.
        /// </summary>
        string GetMissedResult(Teleporter teleporter)
        {
            Teleporter.Target targetNone = _targetNoneFieldInfo != null ? _targetNoneFieldInfo.GetValue(teleporter) as Teleporter.Target : null;
            if (!teleporter.hit || (targetNone != null && targetNone.gameObject != null && targetNone.activeInHierarchy))
            {
                return RESULT_NONE;
            }
            if (!teleporter.allowed)
            {
                return RESULT_FORBIDDEN;
            }
            return null;
        }

        /// <summary>
        /// Keyed by time: the interval copy is emptied by ConsumeDataAsJSONNode, the session copy
        /// is kept. Returns the key.
        /// </summary>
        float AddTeleportation(TPData tp)
        {
            float key = Time.time;
            _teleportationData[key] = tp;
            _allTeleportationData[key] = tp;
            return key;
        }
    }
}
