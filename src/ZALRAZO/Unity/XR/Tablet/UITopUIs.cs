/*
 * Manages the popup layer above the tablet. Init gathers the popups, including those moved in from
 * an optional outside holder, and initialises them. It then finds the UITablet on its parent and
 * the BoxCollider on that tablet's parent, and ends with the layer hidden. Showing opens the layer
 * with every popup closed, and ShowPopup then opens one popup by name. When the tablet is not
 * held, showing and hiding also toggle the lock screen and the canvas collider.
 */
using UnityEngine;

using ZALRAZO.Unity.Validator;

namespace ZALRAZO.Unity.XR.Tablet
{
    public class UITopUIs : MonoBehaviour, IInitable
    {
        [SerializeField, Validator.Optional]
        private RectTransform _outsidePrefabParent;

        [SerializeField, Validator.Required]
        private TabletBehaviour _tabletBehaviour;

        private DeviceTablet _tabletDevice;
        private UITablet _uiTablet;
        private UIPopup[] _popups;
        private BoxCollider _canvasCollider;

        public void PlayAudioClip(AudioClip clip) => _uiTablet.PlayAudioClip(clip);

        public void Init()
        {
            // DeviceTablet must sit on the same object as _tabletBehaviour; it reports whether the
            // tablet is in hand.
            _tabletDevice = _tabletBehaviour.GetComponent<DeviceTablet>();
            
            if(_outsidePrefabParent != null)
            {
                UIPopup[] popups = _outsidePrefabParent.GetComponentsInChildren<UIPopup>(true);
                for (int i = 0; i < popups.Length; i++)
                    GhostTabletCanvas.ParentAndResetPosition(popups[i].transform, transform);
            }

            // Collected once, inactive popups included; popups added later are not seen.
            _popups = GetComponentsInChildren<UIPopup>(true);
            for (int i = 0; i < _popups.Length; i++)
            {
                if (!_popups[i].IsDestroyed())
                    _popups[i].Init();
            }

            // Requires this object to be a direct child of the UITablet; PlayAudioClip works only
            // after this assignment.
            _uiTablet = transform.parent.GetComponent<UITablet>();

            _canvasCollider = _uiTablet.transform.parent.GetComponent<BoxCollider>();
            Hide();
        }
        public void ShowBaseAndHidePopups()
        {
            // While the tablet is held, the lock screen and collider are left as they are.
            if (!_tabletDevice.isDeviceInHand())
            {
                _tabletBehaviour.lockScreen.SetActive(false);
                _canvasCollider.enabled = true;
            }

            gameObject.SetActive(true);

            for (int i = 0; i < _popups.Length; i++)
            {
                // Unity c# is pooping on the floor and random stuff came collides randomly
                if (!_popups[i].IsDestroyed())
                    _popups[i].Hide(true);
            }
        }
        /// <summary>
        /// ShowBaseAndHidePopups runs first, so only the first popup whose data.name matches ends
        /// up shown. With no match, the layer stays open with every popup hidden.
        /// </summary>
        public void ShowPopup(string name, EmptyEvent onValidateEvent = null)
        {
            ShowBaseAndHidePopups();
            for (int i = 0; i < _popups.Length; i++)
            {
                // Unity c# is pooping on the floor and random stuff came collides randomly
                if (!_popups[i].IsDestroyed() && _popups[i].data.name == name)
                {
                    _popups[i].Show(onValidateEvent);
                    break;
                }
            }
        }
        public void Hide()
        {
            if (!_tabletDevice.isDeviceInHand())
            {
                _tabletBehaviour.lockScreen.SetActive(true);
                _canvasCollider.enabled = false;

            }
            for (int i = 0; i < _popups.Length; i++)
            {
                // Unity c# is pooping on the floor and random stuff came collides randomly
                if (!_popups[i].IsDestroyed())
                    _popups[i].Hide(false);
            }

            gameObject.SetActive(false);
        }

        /// <summary>
        /// Uses an exact type match, as in UITablet.GetApplication, and skips destroyed entries.
        /// </summary>
        public T GetPopup<T>()
        {
            for (int i = 0; i < _popups.Length; i++)
                // Unity c# is pooping on the floor and random stuff came collides randomly
                if (!_popups[i].IsDestroyed() && _popups[i].GetType() == typeof(T))
                    return (T)System.Convert.ChangeType(_popups[i], typeof(T));

            return default(T);
        }
        public T GetPopup<T>(string name)
        {
            for (int i = 0; i < _popups.Length; i++)
                // Unity c# is pooping on the floor and random stuff came collides randomly
                if (!_popups[i].IsDestroyed() && _popups[i].GetType() == typeof(T) && _popups[i].data.name == name)
                    return (T)System.Convert.ChangeType(_popups[i], typeof(T));

            return default(T);
        }
    }
}
