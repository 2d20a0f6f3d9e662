/*
 * Base for tablet UI elements that pass EventSystem pointer events down to decorative child
 * entities. Start collects every UISubAdvancedEntityBase under the object, optionally drops those
 * on the object itself, and calls Init on each. Each pointer handler invokes its matching
 * EmptyEvent first and then forwards the event to every collected entity; before Start the array
 * is null and only the events fire. Subclasses override the virtual handlers to change either
 * step. The static logger is resolved once from Implementator and shared by all instances.
 */
using System.Diagnostics;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;
using UnityEngine;
using UnityEngine.EventSystems;
using ILogger = ZALRAZO.Utils.Log.ILogger;

namespace ZALRAZO.Unity.XR.Tablet
{
    // Ths advanced version of button allows to display custom behaviour on sub-child elements
    public abstract class UIAdvancedBehaviour : MonoBehaviour,
        IPointerEnterHandler,
        IPointerExitHandler,
        IPointerDownHandler,
        IPointerUpHandler,
        IMoveHandler,
        IPointerClickHandler
    {
        /// <summary>
        /// Each event is raised before child entities are notified, and a null event is skipped.
        /// </summary>
        public EmptyEvent OnEnter;
        public EmptyEvent OnExit;
        public EmptyEvent OnUp;
        public EmptyEvent OnDown;
        public EmptyEvent OnClick;
        /// <summary>
        /// Named OnMoveEvent because a field cannot share the name OnMove with the handler method.
        /// </summary>
        public EmptyEvent OnMoveEvent;

        /// <summary>
        /// When false, entities on this object itself are excluded so that only true children
        /// react; when true, they are kept.
        /// </summary>
        [SerializeField] private bool _changeSelfRendering = false;
        private UISubAdvancedEntityBase[] _childEntities = null;

        /// <summary>
        /// Filled lazily on first read. It stays null, and the lookup is retried on the next read,
        /// while no ILogging implementation is available.
        /// </summary>
        private static ILogger _logger = null;
        public static ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    ILogging logging = Implementator.Get<ILogging>();
                    if (logging != null)
                        _logger = logging.Get("UnityLogger", "TABLET");
                }
                return _logger;
            }
        }

        [Optional]
        public string highlightText = string.Empty;

        private void Start()
        {
            // GetComponentsInChildren includes components on this object, which is why the filter
            // below is needed; for example, [self, A, B] becomes [A, B].
            _childEntities = GetComponentsInChildren<UISubAdvancedEntityBase>();
            if (!_changeSelfRendering)
            {
                for (int i = 0; i < _childEntities.Length; ++i)
                {
                    if (_childEntities[i].transform == this.transform)
                    {
                        var list = _childEntities;
                        // The array is sized for one entry on this transform and trimmed after
                        // the copy loop below, which skips every such entry; with a list of one,
                        // the new array is empty.
                        _childEntities = new UISubAdvancedEntityBase[list.Length - 1];
                        int k = 0;
                        for (int j = 0; j < list.Length; ++j)
                        {
                            if (list[j].transform != this.transform)
                            {
                                _childEntities[k] = list[j];
                                ++k;
                            }
                        }
                        System.Array.Resize(ref _childEntities, k);
                        // The copy loop has already removed every entry on this transform, so
                        // there is no need to scan further.
                        break;
                    }
                }
            }

            // Init runs only for the entities that were kept, so excluded ones are never
            // initialised from here.
            for (int i = 0; i < _childEntities.Length; ++i)
            {
                _childEntities[i].Init();
            }
        }

        // Drag & Hover
        public virtual void OnPointerEnter(PointerEventData ped)
        {
            if (OnEnter != null)
                OnEnter();

            // Null only before Start has run.
            if (_childEntities != null)
            {
                for (int i = 0; i < _childEntities.Length; ++i)
                {
                    _childEntities[i].OnPointerEnter(ped);
                }
            }
        }

        /// <summary>
        /// Called by the EventSystem for navigation input on the selected object, and chained the
        /// same way as the pointer events.
        /// </summary>
        public virtual void OnMove(AxisEventData aed)
        {
            if (OnMoveEvent != null)
                OnMoveEvent();

            if (_childEntities != null)
            {
                for (int i = 0; i < _childEntities.Length; ++i)
                {
                    _childEntities[i].OnMove(aed);
                }
            }
        }

        public virtual void OnPointerExit(PointerEventData ped)
        {
            if (OnExit != null)
                OnExit();

            if (_childEntities != null)
            {
                for (int i = 0; i < _childEntities.Length; ++i)
                {
                    _childEntities[i].OnPointerExit(ped);
                }
            }
        }

        // Press
        public virtual void OnPointerUp(PointerEventData ped)
        {
            if (OnUp != null)
                OnUp();

            if (_childEntities != null)
            {
                for (int i = 0; i < _childEntities.Length; ++i)
                {
                    _childEntities[i].OnPointerUp(ped);
                }
            }
        }

        public virtual void OnPointerDown(PointerEventData ped)
        {
            if (OnDown != null)
                OnDown();

            if (_childEntities != null)
            {
                for (int i = 0; i < _childEntities.Length; ++i)
                {
                    _childEntities[i].OnPointerDown(ped);
                }
            }
        }

        // Hybride: https://docs.unity3d.com/Packages/com.unity.ugui@1.0/api/IPointerClickHandler.html
        public virtual void OnPointerClick(PointerEventData ped)
        {
            if (OnClick != null)
                OnClick();

            if (_childEntities != null)
            {
                for (int i = 0; i < _childEntities.Length; ++i)
                {
                    _childEntities[i].OnPointerClick(ped);
                }
            }
        }

        #region Trace & Debug
        /// <summary>
        /// Conditional removes every call to these methods unless DEBUG_TABLET is defined where the
        /// call is compiled, and the arguments are not evaluated in that case.
        /// </summary>
        [Conditional("DEBUG_TABLET")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [Conditional("DEBUG_TABLET")]
        protected static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [Conditional("DEBUG_TABLET")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }
        #endregion
    }
}
