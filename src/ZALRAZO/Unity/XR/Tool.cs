/*
 * Drives a grabbable XR tool through a small state machine. OnInteract reads the pressed trigger
 * for the current state and calls Grab, Store, Settle, Equip or Takeoff, and each of these sets
 * state. Store and Settle go through the inherited container, whose class GetContainerType picks
 * from type. Settle tweens the tool back to the pose captured by SaveTransform. Grab hooks a
 * one-shot message listener so that the hand's release ends in Release, which stores or settles
 * the tool. Start must run before Takeoff, because it records the original materials that Takeoff
 * puts back after Equip overwrote them.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    using Utils.Log;
    using Utils;

    /// <summary>
    /// Implementation of a XR Task, Single release availability
    /// </summary>
    [AddComponentMenu("ZALRAZO/Target/Tool [ITargetDefault]")]
    public class Tool : ContainerItem, ITargetDefault
    {
        /// <summary>
        /// Tool state
        /// </summary>
        public enum State
        {
            /// <summary>
            /// Dropped follows a release. Settled is reached when the return tween ends or the pose
            /// is restored at once. Stored is set by a successful Store and by Takeoff, Handled by
            /// an accepted grab, and Equipped by Equip.
            /// </summary>
            Dropped, Settled, Stored, Handled, Equipped
        }

        /// <summary>
        /// Tool type
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// Selects both the container class and what trigger 1 does on a stored tool: a Device
            /// is taken out and grabbed, while an Equipement is equipped.
            /// </summary>
            Device, Equipement
        }

        [Tooltip("Tool type")]
        public Type type;

        [Tooltip("Tool state")]
        public State state = State.Settled;

        /// <summary>
        /// Original material arrays, keyed by this transform and by each direct child that had a
        /// MeshRenderer at Start; Takeoff reads them back for the same transforms.
        /// </summary>
        private Dictionary<Transform, Material[]> _materials;

        /// <summary>
        /// Set only by the animated branch of RestoreTransform; Kill and Complete act on it.
        /// </summary>
        private Sequence currentSequence;

        /// <summary>
        /// Pose and parent captured by SaveTransform; RestoreTransform does nothing while it is
        /// null.
        /// </summary>
        TransformData transformData;

        #region Log
        private static ILogger _logger;
        /// <summary>
        /// Fetched lazily from the registered ILogging service. It stays null, and is looked up
        /// again on the next access, while no service is registered.
        /// </summary>
        public static ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    ILogging logManager = Implementator.Get<ILogging>();
                    if (logManager != null)
                        _logger = logManager.Get(category: "TOOL");
                }
                return _logger;
            }
        }
        /// <summary>
        /// Calls to these helpers are removed at compile time unless the DEBUG_TOOL symbol is
        /// defined.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_TOOL")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_TOOL")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_TOOL")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }
        #endregion

        /// <summary>
        /// Device maps to Toolbox and Equipement to SafetyBox; null is returned only for a value
        /// outside both.
        /// </summary>
        public override System.Type GetContainerType()
        {
            System.Type containerType = null;

            switch (type)
            {
                case Type.Device:
                    containerType = typeof(Toolbox);
                    break;
                case Type.Equipement:
                    containerType = typeof(SafetyBox);
                    break;
            }

            return containerType;
        }

        protected override void Start()
        {
            base.Start();

            // Renderer.materials returns a copy of the array, so this keeps the materials as they
            // were before Equip replaces them. Only direct children are scanned; deeper renderers
            // are neither saved nor recoloured.
            _materials = new Dictionary<Transform, Material[]>();

            MeshRenderer meshRenderer = GetComponent<MeshRenderer>();

            if (meshRenderer)
                _materials.Add(transform, meshRenderer.materials);

            for (int i = 0; i < transform.childCount; i++)
            {
                meshRenderer = transform.GetChild(i).GetComponent<MeshRenderer>();

                if (meshRenderer)
                    _materials.Add(transform.GetChild(i), meshRenderer.materials);
            }

            // The first saved pose is the one in the scene, so a tool that was never picked up
            // from elsewhere settles back to its start point.
            SaveTransform();
        }

        /// <summary>
        /// Returns false without a container or when the container refuses the item, and then
        /// leaves state unchanged.
        /// </summary>
        public bool Store()
        {
            bool success = false;

            if (container != null)
            {
                if (container.Add(this))
                {
                    state = State.Stored;
                    // A stored tool must be pointed at to be taken out again.
                    if (gameObject.GetComponent<Collider>() != null)
                        gameObject.GetComponent<Collider>().enabled = true;
                    success = true;
                }
            }

            return success;
        }

        /// <summary>
        /// Without bypassContainer and with a container, success depends on the container giving
        /// the tool up; otherwise it always succeeds. Only on success does the tool tween back to
        /// the saved pose, and state becomes Settled when that tween ends.
        /// </summary>
        public bool Settle()
        {
            bool success = false;

            if (!bypassContainer && container)
            {
                success = container.Remove(this);
            }
            else
            {
                success = true;
            }

            if (success)
            {
                RestoreTransform(true);
            }

            return success;
        }

        /// <summary>
        /// The collider is disabled before the grab and is re-enabled when the grab is refused, the
        /// tool is stored or a settle finishes, so a held or flying tool does not catch pointer hits.
        /// </summary>
        public void Grab(Side side, IUser user)
        {
            // A null user does nothing, so the collider and state stay as they are.
            if (user != null)
            {
                if (gameObject.GetComponent<Collider>() != null)
                    gameObject.GetComponent<Collider>().enabled = false;

                IUserDevice device = user.Grab(side, gameObject);

                if (device != null)
                {
                    //DO NOT REMOVE :: Needed by some applications because of order of operations!!!
                    Message.OnMessageDelegate _onMessage = null;
                    // The handler unsubscribes itself before calling Release, so one grab leads to
                    // at most one Release. It matches only a release whose first parameter is the
                    // device returned by this grab.
                    _onMessage = delegate (MonoBehaviour sender, string message, object[] parameters)
                    {
                        if (message == "release" && parameters.Length > 0 && parameters[0] == device)
                        {
                            NotifyManager.instance.OnMessage -= _onMessage;
                            Release();
                        }
                    };
                    NotifyManager.instance.OnMessage += _onMessage;

                    state = State.Handled;
                }
                else if (gameObject.GetComponent<Collider>() != null)
                    gameObject.GetComponent<Collider>().enabled = true;
            }
        }

        /// <summary>
        /// State becomes Dropped first, and an inactive tool stays Dropped where it is. Otherwise
        /// the tool is stored unless bypassContainer is set, and falls back to Settle when storing
        /// fails.
        /// </summary>
        public void Release()
        {
            state = State.Dropped;

            if (active)
            {
                if (!bypassContainer)
                {
                    if (!Store())
                        Settle();
                }
                else
                {
                    Settle();
                }
            }
        }

        /// <summary>
        /// Adds the tool to the user's inventory and paints every material slot of the tool and its
        /// direct children with the pooled matActive material. A null user only logs a warning and
        /// returns false.
        /// </summary>
        public bool Equip(Side side, IUser user)
        {
            bool success = false;

            if (user != null)
            {
                user.inventory.Add(gameObject);

                NotifyManager.highlight.Off(gameObject);

                IUserAnimation animation = GetComponent<IUserAnimation>();
                if (animation != null)
                    animation.Play(side, user);

                MeshRenderer meshRenderer = GetComponent<MeshRenderer>();

                if (meshRenderer)
                {
                    Material ActiveMaterial = Pool<Material>.Get("matActive");

                    // The array is a copy, so it must be assigned back for the change to show.
                    Material[] materials = meshRenderer.materials;
                    for (int i = 0; i < materials.Length; i++)
                        materials[i] = ActiveMaterial;
                    meshRenderer.materials = materials;
                }

                for (int i = 0; i < transform.childCount; i++)
                {
                    Transform target = transform.GetChild(i);

                    meshRenderer = target.GetComponent<MeshRenderer>();

                    if (meshRenderer)
                    {
                        Material ActiveMaterial = Pool<Material>.Get("matActive");

                        Material[] materials = meshRenderer.materials;

                        for (int j = 0; j < materials.Length; j++)
                            materials[j] = ActiveMaterial;

                        meshRenderer.materials = materials;
                    }
                }

                state = State.Equipped;
                success = true;
            }
            else
            {
                Debug.LogWarningFormat("{0} Equip ignored because user did not accept it", ReplayManager.prefix);
            }

            return success;
        }

        public bool Takeoff(Side side, IUser user)
        {
            bool success = false;

            // Fails and logs when the inventory does not give the object up, so a tool that is not
            // equipped is left as it is.
            if (user != null && user.inventory.Remove(gameObject))
            {
                IUserAnimation animation = GetComponent<IUserAnimation>();
                if (animation != null)
                    animation.Revert(side, user);

                MeshRenderer meshRenderer = GetComponent<MeshRenderer>();

                if (meshRenderer)
                    meshRenderer.materials = _materials[transform];

                for (int i = 0; i < transform.childCount; i++)
                {
                    meshRenderer = transform.GetChild(i).GetComponent<MeshRenderer>();

                    if (meshRenderer)
                        meshRenderer.materials = _materials[transform.GetChild(i)];
                }

                // A taken-off tool goes back to Stored, so trigger 1 then equips it again.
                state = State.Stored;
                success = true;
            }
            else
            {
                Debug.LogWarningFormat("{0} Take off ignored because user did not accept it", ReplayManager.prefix);
            }

            return success;
        }

        private void SaveTransform()
        {
            // Stops a running return tween first, so the pose captured is not a mid-animation one.
            Kill(false);

            transformData = new TransformData();
            transformData.CopyFrom(transform);
        }

        private void RestoreTransform(bool animated = true)
        {
            if (transformData != null)
            {
                // Stops any tweens on the transform, such as a container's drop animation, before
                // reparenting and moving it.
                transform.DOKill(false);

                transform.parent = transformData.parent;

                if (animated)
                {
                    // Duration in seconds equals the distance to cover, clamped to 1..5: 0.3 units
                    // takes 1 s and 7 units takes 5 s.
                    float duration = Vector3.Distance(transform.position, transformData.position);
                    duration = Mathf.Clamp(duration, 1, 5);

                    Sequence sequence = DOTween.Sequence();
                    sequence.Append(transform.DORotate(transformData.rotation.eulerAngles, duration).SetEase(Ease.InBack));
                    sequence.Join(transform.DOMove(transformData.position, duration).SetEase(Ease.InBack));
                    sequence.Join(transform.DOScale(transformData.scale, duration).SetEase(Ease.InBack));
                    // The collider turns back on only here, so the tool cannot be pointed at while
                    // it flies back.
                    sequence.OnComplete(() => {
                        state = State.Settled;
                        if (gameObject.GetComponent<Collider>() != null)
                            gameObject.GetComponent<Collider>().enabled = true;
                    });

                    currentSequence = sequence;
                }
                else
                {
                    transform.position = transformData.position;
                    transform.rotation = transformData.rotation;
                    transform.localScale = transformData.scale;

                    state = State.Settled;

                    if (gameObject.GetComponent<Collider>() != null)
                        gameObject.GetComponent<Collider>().enabled = true;
                }
            }
        }

        public override void OnInteract(IUserDevice userDevice)
        {
            base.OnInteract(userDevice);

            // Each state reacts only to its own buttons; any other press does nothing.
            if (Target.ValidateDevice(this, typeof(ITargetDefault), userDevice))
            {
                switch (state)
                {
                    case State.Settled:
                        if (userDevice.input.buttonDown.Contains(ButtonID.TRIGGER_1))
                        {
                            if (bypassContainer)
                            {
                                // Grab without store.
                                Grab(userDevice.side, userDevice.activeUser);
                            }
                            //NOTE :: Ugly!!! Needed to not apply the feature when not needed !!!
                            else if (container && container.allowFilling)
                            {
                                // Records where the tool was picked up, so a later Settle returns
                                // it there rather than to its start point.
                                SaveTransform();
                                // Store. Dispatch the the container whereever he wants.
                                Store();
                            }
                        }
                        break;
                    case State.Stored:
                        if (userDevice.input.buttonDown.Contains(ButtonID.TRIGGER_1))
                        {
                            switch (type)
                            {
                                case Type.Device:
                                    // A Device is removed from its container before the grab, and
                                    // goes back in if the user does not take it.
                                    if (container && container.Remove(this))
                                    {
                                        Grab(userDevice.side, userDevice.activeUser);

                                        if (state != State.Handled)
                                            Store(); // Restore in container if Grab has not been handled 
                                    }
                                    break;
                                case Type.Equipement:
                                    Equip(userDevice.side, userDevice.activeUser);
                                    break;
                            }
                        }
                        else if (userDevice.input.buttonDown.Contains(ButtonID.TRIGGER_2))
                        {
                            Settle(); // Store -> Settle
                        }
                        break;
                    case State.Dropped:
                        if (userDevice.input.buttonDown.Contains(ButtonID.TRIGGER_1))
                        {
                            if (bypassContainer)
                            {
                                // Grab without store.
                                Grab(userDevice.side, userDevice.activeUser);
                            }
                            else if (!Store())
                            {
                                // Store. Dispatch the the container whereever he wants.
                                Settle();
                            }
                        }
                        else if (userDevice.input.buttonDown.Contains(ButtonID.TRIGGER_2))
                        {
                            Settle(); // Stayed where it has been dropped
                        }
                        break;
                    case State.Handled:
                        if (userDevice.input.buttonDown.Contains(ButtonID.TRIGGER_2))
                        {
                            // The hand lets it go, and its "release" runs Release.
                            userDevice.activeUser.Release(gameObject);
                        }
                        break;
                    case State.Equipped:
                        if (userDevice.input.buttonDown.Contains(ButtonID.TRIGGER_1))
                        {
                            Takeoff(userDevice.side, userDevice.activeUser);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Without completion, the tool stays where the tween left it, and the OnComplete that sets
        /// Settled does not run.
        /// </summary>
        public void Kill(bool complete = false)
        {
            if (currentSequence != null)
                currentSequence.Kill(complete);
        }

        /// <summary>
        /// With callbacks, the tool jumps to the saved pose, and the completion sets Settled and
        /// enables the collider.
        /// </summary>
        public void Complete(bool withCallbacks = true)
        {
            if (currentSequence != null)
                currentSequence.Complete(withCallbacks);
        }
    }
}
