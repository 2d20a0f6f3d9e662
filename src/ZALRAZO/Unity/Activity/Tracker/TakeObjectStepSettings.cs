/*
 * Step settings that pass once the user takes an object, either a specific movingObject or any
 * object spawned by one of the listed distributors. Init can lock those sources; StartStep unlocks
 * them, subscribes to distributor spawns and may start red blinking; Evaluate passes on a spawn or
 * when a snapping device on either hand holds the last selected target. On success it unsubscribes
 * from the distributors and stops blinking.
 */
using UnityEngine;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Snapping;
using ZALRAZO.Utils.JSON;
using Color = ZALRAZO.Unity.XR.Highlight.Color;

namespace ZALRAZO.Unity.Activity.Tracker
{
    public class TakeObjectStepSettings : TrackerStepSettingsBase
    {
        public enum Type
        {
            movingObject,
            distributor
        }

        public Type type;
        public Transform movingObject;
        public SnappingObjectDistributor[] distributors;
        /// <summary>
        /// When true in distributor mode, the distributors do not blink.
        /// </summary>
        public bool isFromTablet;
        public Vector3 uiOffset;
        public bool disableInteractionsatStartOnTarget = true;

        [SerializeField]
        private bool _drawNavigationPath = true;

        private bool _taken;
        /// <summary>
        /// Gates OnDistributorSpawn: spawns count only from StartStep until the evaluation that
        /// passes.
        /// </summary>
        private bool _active;

        private BlinkingElements _blinking;

        /// <summary>
        /// The object the step waits for: movingObject's target in single-object mode, or the
        /// latest object spawned by a distributor while the step is active.
        /// </summary>
        public ITargetMoveObject lastSelectedTarget { get; private set; }

        public override bool containsPath { get { return _drawNavigationPath; } }

        public override void Init()
        {
            base.Init();
            if (disableInteractionsatStartOnTarget)
            {
                if (type == Type.distributor)
                {
                    for (int i = 0; i < distributors.Length; i++)
                    {
                        distributors[i].active = false;
                    }
                }
                else if (movingObject != null)
                {
                    ITargetMoveObject target = movingObject.GetComponent<ITargetMoveObject>();
                    target.active = false;
                }
            }
        }

        public override void StartStep(ITrackerStep callingStep, int stepIndex)
        {
            base.StartStep(callingStep, stepIndex);

            if (type == Type.distributor)
            {
                // Distributor blinking needs a non-tablet source and a level below
                // maxLevelForHighlightBlink; includeChildrens is set before elements are added.
                if (isFromTablet == false && callingStep.currentLevel < maxLevelForHighlightBlink)
                {
                    _blinking = new BlinkingElements(0.5f, -1);
                    _blinking.includeChildrens = true;
                }

                for (int i = 0; i < distributors.Length; i++)
                {
                    // Subscribed on every start and removed only when Evaluate passes.
                    distributors[i].OnSpawnObject += OnDistributorSpawn;
                    if (isFromTablet == false && _blinking != null)
                    {
                        _blinking.AddElement(distributors[i].gameObject, Color.red);
                    }
                }
            }
            else
            {
                lastSelectedTarget = movingObject.GetComponent<ITargetMoveObject>();

                // A blinker is created only when none exists, so an existing one is not overwritten.
                if (_blinking == null)
                {
                    _blinking = new BlinkingElements(0.5f, -1);
                    _blinking.AddElement(movingObject.gameObject, Color.red);
                }
            }

            if (disableInteractionsatStartOnTarget)
            {
                if (type == Type.distributor)
                {
                    for (int i = 0; i < distributors.Length; i++)
                    {
                        distributors[i].active = true;
                    }
                }
                else if (lastSelectedTarget.IsDestroyed() == false)
                {
                    // Reactivates the single target only if it has not been destroyed since Init.
                    lastSelectedTarget.active = true;
                }
            }

            _active = true;
            // Resetting _taken stops a spawn from a previous run from counting.
            _taken = false;
        }

        private void OnDistributorSpawn(ITargetMoveObject target)
        {
            if (_active)
            {
                // A spawn both completes the step and replaces the tracked target with the spawned
                // object.
                lastSelectedTarget = target;
                _taken = true;
            }
        }

        public override void UpdatePosition()
        {
            if (type == Type.distributor)
            {
                callingStep.position = TrackerStep.GetClosestObjectPosition(distributors);
            }
            else
            {
                callingStep.position = TrackerStep.GetNavigationFootOffset(movingObject.position);
            }
        }

        public override bool Evaluate(MonoBehaviour sender, string message, params object[] parameters)
        {
            bool result = _taken;

            // Held devices are checked only when no spawn has passed the step; the right hand is
            // checked even if the left already matched.
            if (result == false && lastSelectedTarget != null)
            {
                if (NotifyManager.instance.activeUser.leftDevice is DeviceSnapping)
                {
                    if ((NotifyManager.instance.activeUser.leftDevice as DeviceSnapping).selectedTarget == lastSelectedTarget)
                    {
                        result = true;
                    }
                }

                if (NotifyManager.instance.activeUser.rightDevice is DeviceSnapping)
                {
                    if ((NotifyManager.instance.activeUser.rightDevice as DeviceSnapping).selectedTarget == lastSelectedTarget)
                    {
                        result = true;
                    }
                }
            }

            if (result)
            {
                _active = false;
                for (int i = 0; i < distributors.Length; i++)
                {
                    distributors[i].OnSpawnObject -= OnDistributorSpawn;
                }
            }

            if (_blinking != null)
            {
                // In single-object mode StartStep always leaves a blinker, so the moving object
                // blinks until it is taken.
                _blinking.Blink();

                if (result)
                {
                    _blinking.StopBlink();
                    _blinking = null;
                }
            }

            return result;
        }

        public override JSONNode PushJsonNode()
        {
            JSONNode jsonNode = base.PushJsonNode();

            // Written under the key "validationType", the key the other settings use for their
            // mode.
            jsonNode["validationType"] = type.ToString();

            return jsonNode;
        }
    }
}
