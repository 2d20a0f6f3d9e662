using ZALRAZO.Unity.XR;
using UnityEngine;

namespace ZALRAZO.Unity.Statistics
{
    /// <summary>
    /// Per-hand teleport tracking: the teleport button press, the call, and the position reached
    /// once the fade is over. A release that calls no teleport is kept as a missed teleport.
    /// </summary>
    public partial class NavigationStatistics
    {
        public const string RESULT_CORRECT = "correct";
        public const string RESULT_NONE = "none";
        public const string RESULT_FORBIDDEN = "forbidden";

        /// <summary>
        /// Called each recorded frame for a hand that has a teleporter: the press of the teleport
        /// button starts an attempt; its release without a teleport call ends it as missed.
        /// </summary>
        void Process_Interal(ref TPData tp, IControllerInput input)
        {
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
        /// The teleport has been done (end of the fade): the user's feet are where it led.
        /// </summary>
        void ProcessPostTPEvent(ref TPData tp)
        {
            tp.postTime = Time.time;
            tp.tpPosition = _activeUser.footPosition;
            tp.result = RESULT_CORRECT;

            _correctTP++;
            _allCorrectTP++;
            _TPDistance += tp.tpDistance;
            _allTPDistance += tp.tpDistance;

            AddTeleportation(tp);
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

        void AddTeleportation(TPData tp)
        {
            // Keyed by time: the interval copy is emptied by ConsumeDataAsJSONNode, the session
            // copy is kept.
            _teleportationData[Time.time] = tp;
            _allTeleportationData[Time.time] = tp;
        }
    }
}
