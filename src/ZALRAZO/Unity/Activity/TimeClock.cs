/*
 * Clock in the scene that, once pointed at and pressed, scales in a confirmation panel whose YES
 * button ends the activity and whose NO button scales it away. OnPointer lets interaction through
 * only while an activity is running. It also requires a current activity when needActivity is set
 * and no scale tween playing. While the panel is shown, only clicks pass. _currentSequence holds
 * the running tween and is cleared when it completes, so pointer input is ignored during each
 * one-second animation.
 */
using ZALRAZO.Unity.XR;
using UnityEngine;
using DG.Tweening;

namespace ZALRAZO.Unity.Activity
{
    public class TimeClock : MonoBehaviour, ITargetDefault
    {
        [SerializeField]
        bool _active = true;
        public bool active
        {
            get { return _active; }
            set { _active = value; }
        }
        
        public bool needActivity = true;
        public Transform validationUI;
        
        Sequence _currentSequence = null;
        bool _uiDisplayed = false;
        /// <summary>
        /// The panel's authored scale, captured in Start before HideUI shrinks it to zero; ShowUI
        /// grows it back to this.
        /// </summary>
        Vector3 _targetScale;
        
        void Start ()
        {
            _targetScale = validationUI.localScale;
            HideUI();
        }
        
        public bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
        {
            bool ret = false;
            if(ActivityManager.instance != null && ActivityManager.instance.activityStarted == true)
            {
                // && binds tighter than ||, so this passes when needActivity is false or when a
                // current activity exists.
                if(needActivity == true && ActivityManager.instance.currentActivity != null || needActivity == false)
                {
                    if(_currentSequence == null)
                    {
                        // While the panel is up, only a click is passed on; other pointer events
                        // are dropped.
                        if(_uiDisplayed == false || pointer == PointerEvent.Click)
                        {
                            ret |= Target.ValidateInteraction(pointer, this, typeof(ITargetDefault), userDevice);
                        }
                    }
                }
            }
            return ret;
        }

        public void OnInteract(IUserDevice userDevice)
        {
            // Requires Button_1 to be in the frame's buttonDown set as well as the device to be
            // accepted.
            if(Target.ValidateDevice(this, typeof(ITargetDefault), userDevice) && userDevice.input.buttonDown.Contains(ButtonID.Button_1))
            {
                SoundEntityManager.PlaySound("bip_afficheur_2", transform.position);
                ShowUI();
            }
        }
        
        public void OnClickYES()
        {
            ActivityManager.instance.EndActivity();
        }
        
        public void OnClickNO()
        {
            HideUI();
        }

        void ShowUI()
        {
            // A running tween is killed before a new one starts, so the two never fight over the
            // panel's scale.
            if(_currentSequence != null)
            {
                _currentSequence.Kill();
            }
            Sequence sequence = DOTween.Sequence();
            sequence.Append(validationUI.DOScale(_targetScale, 1).SetEase(Ease.InOutCubic));
            // The flag changes when the tween starts, not when it finishes.
            _uiDisplayed = true;
            // Clearing the field on completion is what lets OnPointer accept input again.
            sequence.OnComplete(() => { _currentSequence = null; });
            _currentSequence = sequence;
        }
        
        void HideUI()
        {
            if(_currentSequence != null)
            {
                _currentSequence.Kill();
            }
            Sequence sequence = DOTween.Sequence();
            sequence.Append(validationUI.DOScale(Vector3.zero, 1).SetEase(Ease.InOutCubic));
            _uiDisplayed = false;
            sequence.OnComplete(() => { _currentSequence = null; });
            _currentSequence = sequence;
        }
        
        Transform IGameObject.transform { get { return transform; } }
        GameObject IGameObject.gameObject { get { return gameObject; } }
        bool IGameObject.enabled { get { return enabled; } set { enabled = value; } }
    }
}
