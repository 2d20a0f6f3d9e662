/*
 * Base class for items that can be placed in a Container and show a tooltip when pointed at. On
 * Start, if no container is assigned and pickNearestContainer is set, the item takes the nearest
 * enabled Container of the type returned by GetContainerType, then spawns a tooltip from the pool.
 * Pointer events go through Target.ValidateInteraction before the tooltip is shown or hidden.
 * OnInteract only validates the device and leaves the actual work to subclasses.
 */
using System;
using UnityEngine;
using ZALRAZO.Unity;

namespace ZALRAZO.Unity.XR
{
    public abstract class ContainerItem : TargetBase, ITargetDefault, ITargetInteractive, IUserTarget, IGameObject, IActivable
    {
        [Validator.Optional]
        public Container container;

        public string message;
        public ITooltip tooltip;
        public bool bypassContainer;

        #region console

        static Utils.Log.ILogger _logger;
        public static Utils.Log.ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    var logger = Utils.Implementator.Get<Utils.Log.ILogging>();
                    if (logger != null)
                    {
                        _logger = logger.Get("UnityLogger", "CONTAINER_ITEM");
                    }
                }
                return _logger;
            }
        }
        [System.Diagnostics.Conditional("DEBUG_CONTAINER_ITEM")]
        public new static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }
        [System.Diagnostics.Conditional("DEBUG_CONTAINER_ITEM")]
        public new static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }
        [System.Diagnostics.Conditional("DEBUG_CONTAINER_ITEM")]
        public new static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }

        #endregion

        #region IActivable

        [SerializeField]
        private bool _active = true;

        #endregion

        /// <summary>
        /// A one-time modifier: ComputeDurationAndResetSpeed reads it once and sets it back to
        /// Normal.
        /// </summary>
        public AnimationSpeed animationSpeed = AnimationSpeed.Normal;
        public bool pickNearestContainer = true;

        /// <summary>
        /// Subclasses override this to limit the automatic container search in Start to a narrower
        /// Container type.
        /// </summary>
        public virtual Type GetContainerType()
        {
            return typeof(Container);
        }

        /// <summary>
        /// Slower doubles the duration and Faster halves it, so 2 seconds becomes 4 or 1; any other
        /// value yields 0. The speed is then reset to Normal, so a second call with 2 returns 2.
        /// </summary>
        public float ComputeDurationAndResetSpeed(float duration)
        {
            float result = 0f;
            switch (animationSpeed)
            {
                case AnimationSpeed.Slower:
                    result = duration * 2f;
                    break;
                case AnimationSpeed.Normal:
                    result = duration;
                    break;
                case AnimationSpeed.Faster:
                    result = duration / 2f;
                    break;
            }
            animationSpeed = AnimationSpeed.Normal;
            return result;
        }

        protected virtual void Start()
        {
            // Squared distances keep the same order as real distances, so the nearest container
            // wins without a square root. Disabled containers are ignored, and if none is enabled,
            // container stays null.
            if (!container && pickNearestContainer)
            {
                Container[] containers = FindObjectsOfType(GetContainerType()) as Container[];
                if (containers != null)
                {
                    float minDist = float.PositiveInfinity;
                    foreach (var c in containers)
                    {
                        if (c.enabled)
                        {
                            float sqrDist = (c.gameObject.transform.position - transform.position).sqrMagnitude;
                            if (sqrDist < minDist)
                            {
                                container = c;
                                minDist = sqrDist;
                            }
                        }
                    }
                }
            }

            // Tooltip affichant des informations situées sur l'objet.
            if (Resources.pool)
            {
                // Without a "Tooltip" prefab, the tooltip field keeps whatever value it already
                // had.
                var prefab = Pool<GameObject>.Get("Tooltip");
                if (prefab)
                {
                    var go = prefab.InstantiateTo(transform, prefab.name);
                    tooltip = go.GetComponentInChildren<ITooltip>();
                }
            }
            // Runs for any tooltip present, whether just spawned or set earlier.
            if (tooltip != null)
            {
                tooltip.MakeAnchor();
            }
        }

        #region ITargetInteractive implementation

        public virtual bool active 
        {
            get { return _active; }
            set { _active = value; }
        }

        /// <summary>
        /// Hover always validates; any event other than enter, hover or exit returns false.
        /// </summary>
        public virtual bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
        {
            bool validate = false;
            switch (pointer)
            {
                case PointerEvent.OnPointerEnter:
                    validate = OnPointerEnter(userDevice);
                    break;
                case PointerEvent.OnPointerHover:
                    validate = true;
                    break;
                case PointerEvent.OnPointerExit:
                    validate = OnPointerExit(userDevice);
                    break;
            }
            return validate;
        }

        /// <summary>
        /// Requires a device with an active user. The trimmed message must be longer than one
        /// character for the tooltip to show, so an empty or single-character message leaves it
        /// hidden while validation still returns true.
        /// </summary>
        private bool OnPointerEnter(IUserDevice userDevice = null)
        {
            bool validate = false;
            if (userDevice != null && userDevice.activeUser != null)
            {
                validate |= Target.ValidateInteraction(PointerEvent.OnPointerEnter, this, typeof(ITargetDefault), userDevice);
                if (validate && tooltip != null && message != null)
                {
                    tooltip.text = message.Trim();
                    if (tooltip.text.Length > 1)
                    {
                        tooltip.Show(true);
                    }
                }
            }
            return validate;
        }

        /// <summary>
        /// Unlike enter, a null device is not rejected here but passed on to ValidateInteraction.
        /// </summary>
        private bool OnPointerExit(IUserDevice userDevice = null)
        {
            bool validate = false;
            validate |= Target.ValidateInteraction(PointerEvent.OnPointerExit, this, typeof(ITargetDefault), userDevice);
            if (validate && tooltip != null)
            {
                tooltip.Hide(true);
            }
            return validate;
        }

        /// <summary>
        /// Override point: the base implementation only checks the device and does nothing else.
        /// </summary>
        public virtual void OnInteract(IUserDevice userDevice)
        {
            if (Target.ValidateDevice(this, typeof(ITargetDefault), userDevice))
            {
                // do specific operations
            }
        }

        #endregion

        #region IGameObject

        Transform IGameObject.transform { get { return base.transform; } }
        GameObject IGameObject.gameObject { get { return base.gameObject; } }

        bool IGameObject.enabled { get { return base.enabled; } set { base.enabled = value; } }

        #endregion
    }
}
