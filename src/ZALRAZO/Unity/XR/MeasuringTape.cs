/*
 * Lets a hand controller pick up the measuring tape device on the same GameObject. OnPointer
 * accepts a pointer only once the device's top UIs are set and validation passes. OnInteract, on a
 * grip press, saves the transform, hides the controller, grabs the tape and attaches it to the
 * hand, then starts a new ruler, applies the overlay font and shader and shows the UI.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public class MeasuringTape : MonoBehaviour, ITargetDefault
    {
        private DeviceMeasuringTape _device;
        [SerializeField] private bool _active = true;
        public bool active { get => _active; set => _active = value; }

        void Start()
        {
            _device = GetComponent<DeviceMeasuringTape>();
        }

        public bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
        {
            var r = false;
            r |= _device.uiTopUIs != null && Target.ValidateInteraction(pointer, this, typeof(ITargetDefault), userDevice);
            return r;
        }

        public virtual void OnInteract(IUserDevice userDevice)
        {
            if (Target.ValidateDevice(this, typeof(ITargetDefault), userDevice) && userDevice.input.buttonDown.Contains(ButtonID.grip))
            {
                _device.initialTransform.CopyFrom(transform);

                userDevice.activeUser.SetControllerVisible(userDevice.side, false);
                var parent = userDevice.activeUser.GetHand(userDevice.side).transform;

                userDevice.activeUser.Grab(userDevice.side, _device.gameObject, animated: false);
                _device.SetColliderActive(false);

                _device.transform.SetParent(parent);
                _device.transform.localPosition = Vector3.zero;
                _device.transform.localRotation = Quaternion.identity;
                // Scale is also reset to one, so the tape keeps unit size under the hand's
                // transform.
                _device.transform.localScale = Vector3.one;
                _device.CreateNewRuler();
                _device.SetRulersTextOverlay(_device.overlayFont);
                _device.SetPointersOverlayShader();
                _device.ShowUI();
            }
        } 
    }
}
