/*
 * Makes an object grabbable: when a validated device presses Primary, it saves its transform into
 * the sibling DeviceSurface, hides that controller, has the user grab it, parents it to the hand
 * at zero offset with its collider off, and shows its UI. Pointer hits count only while the device
 * has top UIs. The device is fetched in Start, so interaction assumes Start has run.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public class Surface : MonoBehaviour, ITargetDefault, ITargetInteractive, IUserTarget, IGameObject, IActivable
    {

        [SerializeField] private bool _active = true;
        private DeviceSurface _device;
            
        private void Start()
        {
            // Searches only this GameObject, so this Transform is the one later saved and
            // reparented.
            _device = GetComponent<DeviceSurface>();
        }

        
        
        #region IActivable
        public bool active
        {
            get => _active;
            set => _active = value;
        }
        #endregion
        
        #region ITargetInteractive
        public bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
        {
            bool cont = false;
            // ValidateInteraction is skipped when uiTopUIs is null, giving false.
            cont |= _device.uiTopUIs!=null && Target.ValidateInteraction(pointer, this, typeof(ITargetDefault), userDevice);
            return cont;
        }

        public virtual void OnInteract(IUserDevice userDevice)
        {
            if (Target.ValidateDevice(this, typeof(ITargetDefault), userDevice))
            {
                if (userDevice.input.buttonDown.Contains(ButtonID.Primary))
                {
                    // Saved before SetParent so the stored pose is the pre-grab one.
                    _device.initialTransform.CopyFrom(transform);
                    userDevice.activeUser.SetControllerVisible(userDevice.side, false);
                    var hand = userDevice.activeUser.GetHand(userDevice.side).transform;
                    userDevice.activeUser.Grab(userDevice.side, _device.gameObject, true, false);
                    _device.SetColliderActive(false);
                    _device.transform.SetParent(hand);
                    _device.transform.localPosition = Vector3.zero;
                    _device.transform.localRotation = Quaternion.identity;
                    _device.ShowUI();
                }
            }
        }
        
        #endregion
        
        #region IGameObject
        Transform IGameObject.transform => transform;
        GameObject IGameObject.gameObject => gameObject;
        bool IGameObject.enabled { get => enabled; set => enabled = value; }
        #endregion
    }
}
