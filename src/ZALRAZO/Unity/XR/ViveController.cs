/*
 * Animates the parts of a controller model (trigger, grip halves, menu button, thumb pip,
 * touchpad, four alternate pad buttons and a scroll wheel) from the input of the parent user on
 * this object's side. Start caches the user, renderers, shaders and each pad button's raised and
 * pressed positions, then registers with ReplayManager, whose ReplayUpdateRecording hook runs
 * AnimateController while active is set. A menu or system press launches a DOTween sequence that
 * flips the pad, and while that sequence is stored in _currentSequence the pad and scroll wheel
 * updates are skipped. A Swapper tracks the thumb axes to switch between the plain pad and the
 * scroll pad object.
 */
using DG.Tweening;
using UnityEngine;
using Color = ZALRAZO.Unity.XR.Highlight.Color;
using ZALRAZO.Unity.XR.Swapping;

namespace ZALRAZO.Unity.XR
{
    public class ViveController : MonoBehaviour, IReplayable, ISequence, IGameObject
    {
        public enum Hand
        {
            Right,
            Left
        }
        //Elements
        public Side side;

        //User
        private IUser _user;

        /// <summary>
        /// Resolved on every access from the user cached in Start, so Start must have run; null for
        /// any side other than Right or Left.
        /// </summary>
        private IControllerInput input
        {
            get
            {
                IControllerInput input = null;
                switch (side)
                {
                    case Side.Right:
                        input = user.input.right;
                        break;
                    case Side.Left:
                        input = user.input.left;
                        break;
                }
                return input;
            }
        }

        private Sequence _currentSequence;

        private Shader _standardShader;
        private Shader _highlightShader;

        public IUser user
        {
            get { return _user; }
        }

        //View
        //Buttons
        public Transform sysBut;

        public Transform pip;
        public Transform pad;
        public Transform scrollPad;
        public Transform scrollWheel;
        public Transform left;
        public Transform right;
        public Transform up;
        public Transform down;
        private bool _scrollPadState = false;


        /// <summary>
        /// With auto-switch off the state is forced to false and the pad objects are left
        /// untouched; otherwise SwitchPadType runs only when the value actually changes.
        /// </summary>
        public bool scrollPadState
        {
            get
            {
                return _scrollPadState;
            }
            set
            {
                if (!scrollPadAutoSwitch)
                {
                    _scrollPadState = false;
                    return;
                }

                if (value != _scrollPadState)
                {
                    SwitchPadType(value);
                    _scrollPadState = value;
                }
            }
        }

        /// <summary>
        /// Renderers of the left, right, up and down pad buttons, swapped between the standard and
        /// highlight shaders in HighlightPadButtons.
        /// </summary>
        private MeshRenderer _lrenderer;
        private MeshRenderer _rrenderer;
        private MeshRenderer _urenderer;
        private MeshRenderer _drenderer;

        //Positions
        //Pad
        private Vector3 _padPosUp = new Vector3(0, 0.0009795019f, -0.0487285f);
        /// <summary>
        /// Pad local position while DPadClick is pressed; _padPosUp above is its rest position.
        /// </summary>
        private Vector3 _padPosDown = new Vector3(0, -0.0007f, -0.0485f);
        //Alt Buttons
        private float _altBtnUp_z = 0.002158492f;
        /// <summary>
        /// Only z varies for the alternate buttons: Start pairs each button's editor x and y with
        /// _altBtnUp_z and this value to get its raised and pressed positions.
        /// </summary>
        private float _altBtnDown_z = 0.00093f;
        private Vector3 _altBtnLeft_Down;
        private Vector3 _altBtnLeft_Up;
        private Vector3 _altBtnRight_Down;
        private Vector3 _altBtnRight_Up;
        private Vector3 _altBtnUp_Down;
        private Vector3 _altBtnUp_Up;
        private Vector3 _altBtnDown_Down;
        private Vector3 _altBtnDown_Up;
        //Menu and Grip
        [Space(20)]

        public Transform menu;

        /// <summary>
        /// Each part below keeps a rest ("Up") and pressed ("Down") local position; the two grip
        /// halves are mirrored in x.
        /// </summary>
        private Vector3 _menuDown = new Vector3(0, 0.005f, -0.0199185f);
        private Vector3 _menuUp = new Vector3(0, 0.0056f, -0.0199185f);
        public Transform lgrip;
        private Vector3 _lgripDown = new Vector3(-0.0164f, -0.014f, -0.0871f);
        private Vector3 _lgripUp = new Vector3(-0.01720699f, -0.014324f, -0.087144f);
        public Transform rgrip;
        private Vector3 _rgripDown = new Vector3(0.0164f, -0.014f, -0.0871f);
        private Vector3 _rgripUp = new Vector3(0.01720699f, -0.014324f, -0.087144f);

        public bool active = true;
        public bool scrollPadAutoSwitch = true;
        private Swapper _axisSwap;

        //Trigger
        public Transform trigger;
        private Renderer _renderer;

        [ContextMenu("Generate a new Replay Id")]
        public void GenerateReplayId()
        {
            _replayId = ReplayManager.GenerateReplayId();
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor, so a new instance
        /// gets its own replay id.
        /// </summary>
        private void Reset()
        {
            GenerateReplayId();
        }

        // Use this for initialization
        private void Start()
        {
            // Everything below assumes the listed transforms are assigned, each pad button and
            // this object carry a MeshRenderer, and a user exists among the parents.
            _user = GetComponentInParent<IUser>();
            _renderer = GetComponent<Renderer>();
            _axisSwap = new Swapper();

            //Highlighting
            _standardShader = GetComponent<MeshRenderer>().material.shader;
            // The shader read just above from this object's material is what unhighlighted pad
            // buttons get back; the highlight shader comes from the pool.
            _highlightShader = Pool<Shader>.Get("Highlight/Diffuse");

            //Register for replay
            ReplayManager.GetOrCreateInstance().Register(this);

            //Pad Buttons Positions
            _lrenderer = left.GetComponent<MeshRenderer>();
            // The editor x and y are kept and only z is replaced, so each button presses straight
            // along its local z wherever it sits on the pad.
            _altBtnLeft_Up = new Vector3(left.localPosition.x, left.localPosition.y, _altBtnUp_z);
            _altBtnLeft_Down = new Vector3(left.localPosition.x, left.localPosition.y, _altBtnDown_z);

            _rrenderer = right.GetComponent<MeshRenderer>();
            _altBtnRight_Up = new Vector3(right.localPosition.x, right.localPosition.y, _altBtnUp_z);
            _altBtnRight_Down = new Vector3(right.localPosition.x, right.localPosition.y, _altBtnDown_z);

            _urenderer = up.GetComponent<MeshRenderer>();
            _altBtnUp_Up = new Vector3(up.localPosition.x, up.localPosition.y, _altBtnUp_z);
            _altBtnUp_Down = new Vector3(up.localPosition.x, up.localPosition.y, _altBtnDown_z);

            _drenderer = down.GetComponent<MeshRenderer>();
            _altBtnDown_Up = new Vector3(down.localPosition.x, down.localPosition.y, _altBtnUp_z);
            _altBtnDown_Down = new Vector3(down.localPosition.x, down.localPosition.y, _altBtnDown_z);
        }

        //Geometry update

        private void AnimateController()
        {
            // MoveApplicationBtn runs before MovePad and MoveScrollWheel, so a pad flip it starts
            // makes both return early in the same update.
            MovePip();
            MoveApplicationBtn();
            MoveGripBtn();
            MoveTrigger();
            MovePad();
            MoveScrollWheel();
        }

        private void MovePip()
        {
            // Full deflection moves the pip 0.019 units, with horizontal mirrored: axes (1, 0)
            // give (-0.019, 0, 0.0028).
            float x = input.axisHorizontal * -0.019f;
            float y = input.axisVertical * 0.019f;

            // A centered stick snaps the pip fully back to the origin, including z.
            if (Mathf.Approximately(x, 0) && Mathf.Approximately(y, 0))
            {
                pip.localPosition = Vector3.zero;
                return;
            }
            pip.localPosition = new Vector3(x, y, 0.0028f);
        }

        private void MoveApplicationBtn()
        {
            // Each update that lists menu or system as down starts the pad flip again for the
            // current padAltEnabled, unless the input locks that switch.
            if (input.buttonDown.Contains(ButtonID.ApplicationMenu) || input.buttonDown.Contains(ButtonID.System))
            {
                menu.localPosition = _menuDown;

                if (input.lockedPadAltSwitch)
                {
                    return;
                }

                PadAltAnimation(input.padAltEnabled);
            }
            else
            {
                menu.localPosition = _menuUp;
            }
        }

        private void MoveGripBtn()
        {
            // Both grip halves move together from a single Grip press.
            if (input.buttonPressed.Contains(ButtonID.Grip))
            {
                lgrip.localPosition = _lgripDown;
                rgrip.localPosition = _rgripDown;
            }
            else
            {
                lgrip.localPosition = _lgripUp;
                rgrip.localPosition = _rgripUp;
            }
        }

        private void MoveTrigger()
        {
            float trigValue = input.axisTrigger;

            // Tilt and offset scale linearly with the trigger: 0.5 gives 8.5 degrees and half of
            // each offset, 1 gives the full 17 degrees.
            trigger.localEulerAngles = new Vector3(17f * trigValue, 0, 0);
            trigger.localPosition = new Vector3(0, -0.01210162f * trigValue, 0.002973836f * trigValue);
        }

        private void MovePad()
        {
            // A running pad flip owns the pad transform, so per-update positioning waits until the
            // sequence clears.
            if (_currentSequence != null)
            {
                return;
            }

            // In alternate mode the highlight follows overlayButton, and a press is shown only
            // when that same button is also pressed.
            if (input.padAltEnabled)
            {
                HighlightPadButtons(input.overlayButton);
                PressPadButtons(input.overlayButton);
            }
            else
            {
                if (input.buttonPressed.Contains(ButtonID.DPadClick))
                {
                    pad.localPosition = _padPosDown;
                }
                else
                {
                    pad.localPosition = _padPosUp;
                }
            }
        }

        private void MoveScrollWheel()
        {
            if (_currentSequence != null)
            {
                return;
            }

            // Swapper receives the thumb axes with touch fixed to false; its inProgress result
            // decides whether the scroll pad replaces the plain pad.
            bool touch = false;
            Info info = _axisSwap.Update(input.axisHorizontal, input.axisVertical, touch);

            if (!info.inProgress)
            {
                scrollPadState = false;
            }
            else
            {
                scrollPadState = true;
                // The scroll pad is turned to match the axis Swapper selected.
                if (info.selectedAxis == Axis.Horizontal)
                {
                    scrollPad.transform.localEulerAngles = new Vector3(276.5323f, 180, 270);
                }
                else
                {

                    scrollPad.transform.localEulerAngles = new Vector3(-83.4668f, 180, 0);
                }

                switch (info.result)
                {
                    case Result.TouchBegin:
                        break;
                    case Result.TouchMove:
                        float angle;
                        if (info.selectedAxis == Axis.Horizontal)
                        {

                            // Each TouchMove update turns the wheel 15 degrees; direction 1 gives
                            // +15 on the horizontal axis but -15 on the vertical, so the two axes
                            // spin it in opposite senses for the same direction value.
                            angle = info.direction == 1 ? 15f : -15f;
                        }
                        else { angle = info.direction == 1 ? -15f : 15f; }
                        scrollWheel.Rotate(angle, 0, 0, Space.Self);
                        break;
                    case Result.InDeadZone:
                        break;
                }
            }
        }

        private void HighlightPadButtons(ButtonID button)
        {
            // Exactly one button gets the highlight shader for a d-pad id and any other id resets
            // all four; renderer.material yields a per-renderer instance, so each swap affects
            // only that button.
            switch (button)
            {
                case ButtonID.DPadLeft:
                    _lrenderer.material.shader = _highlightShader;
                    _rrenderer.material.shader = _standardShader;
                    _urenderer.material.shader = _standardShader;
                    _drenderer.material.shader = _standardShader;
                    break;
                case ButtonID.DPadRight:
                    _lrenderer.material.shader = _standardShader;
                    _rrenderer.material.shader = _highlightShader;
                    _urenderer.material.shader = _standardShader;
                    _drenderer.material.shader = _standardShader;
                    break;
                case ButtonID.DPadUp:
                    _lrenderer.material.shader = _standardShader;
                    _rrenderer.material.shader = _standardShader;
                    _urenderer.material.shader = _highlightShader;
                    _drenderer.material.shader = _standardShader;
                    break;
                case ButtonID.DPadDown:
                    _lrenderer.material.shader = _standardShader;
                    _rrenderer.material.shader = _standardShader;
                    _urenderer.material.shader = _standardShader;
                    _drenderer.material.shader = _highlightShader;
                    break;
                default:
                    _lrenderer.material.shader = _standardShader;
                    _rrenderer.material.shader = _standardShader;
                    _urenderer.material.shader = _standardShader;
                    _drenderer.material.shader = _standardShader;
                    break;
            }
        }

        private void PressPadButtons(ButtonID button)
        {
            // If the overlay button is not currently pressed, all four return to their raised
            // positions; otherwise only that button drops.
            if (!input.buttonPressed.Contains(button))
            {
                left.localPosition = _altBtnLeft_Up;
                right.localPosition = _altBtnRight_Up;
                up.localPosition = _altBtnUp_Up;
                down.localPosition = _altBtnDown_Up;

                return;
            }

            switch (button)
            {
                case ButtonID.DPadLeft:
                    left.localPosition = _altBtnLeft_Down;
                    right.localPosition = _altBtnRight_Up;
                    up.localPosition = _altBtnUp_Up;
                    down.localPosition = _altBtnDown_Up;

                    break;
                case ButtonID.DPadRight:
                    left.localPosition = _altBtnLeft_Up;
                    right.localPosition = _altBtnRight_Down;
                    up.localPosition = _altBtnUp_Up;
                    down.localPosition = _altBtnDown_Up;
                    break;
                case ButtonID.DPadUp:
                    left.localPosition = _altBtnLeft_Up;
                    right.localPosition = _altBtnRight_Up;
                    up.localPosition = _altBtnUp_Down;
                    down.localPosition = _altBtnDown_Up;
                    break;
                case ButtonID.DPadDown:
                    left.localPosition = _altBtnLeft_Up;
                    right.localPosition = _altBtnRight_Up;
                    up.localPosition = _altBtnUp_Up;
                    down.localPosition = _altBtnDown_Down;
                    break;
                default:
                    left.localPosition = _altBtnLeft_Up;
                    right.localPosition = _altBtnRight_Up;
                    up.localPosition = _altBtnUp_Up;
                    down.localPosition = _altBtnDown_Up;
                    break;
            }
        }

        private void SwitchPadType(bool scrollPadState)
        {
            // Keeps exactly one of the two pad objects visible.
            scrollPad.gameObject.SetActive(scrollPadState);
            pad.gameObject.SetActive(!scrollPadState);
        }

        /// <summary>
        /// Hides or shows the whole model, and with active false ReplayUpdateRecording also stops
        /// animating it; showing enables both pad and scroll pad objects, which stay visible
        /// together until SwitchPadType next runs.
        /// </summary>
        public void SetActive(bool value)
        {
            active = value;

            _renderer.enabled = value;

            sysBut.gameObject.SetActive(value);
            trigger.gameObject.SetActive(value);

            lgrip.gameObject.SetActive(value);
            rgrip.gameObject.SetActive(value);
            menu.gameObject.SetActive(value);

            pip.gameObject.SetActive(value);
            pad.gameObject.SetActive(value);
            scrollPad.gameObject.SetActive(value);
            scrollWheel.gameObject.SetActive(value);
            left.gameObject.SetActive(value);
            right.gameObject.SetActive(value);
            up.gameObject.SetActive(value);
            down.gameObject.SetActive(value);
        }

        //DATA
        public string _replayId;

        //ANIMS
        public void ReplayAwake()
        {
        }

        public void ReplayPreUpdate()
        {
        }

        /// <summary>
        /// Animation is driven only from the recording hook; the other replay hooks leave the model
        /// as it is.
        /// </summary>
        public void ReplayUpdateRecording()
        {
            if (active)
            {
                AnimateController();
            }
        }

        public void ReplayUpdateReplaying()
        {
        }

        public void ReplayUpdate()
        {
        }

        public void ReplayPostUpdate()
        {
        }

        /// <summary>
        /// One recorded pose of the controller: position, rotation and scale.
        /// </summary>
        private class FrameData
        {
            public Vector3 position;
            public Quaternion rotation;
            public Vector3 scale;

            public override bool Equals(object obj)
            {
                // Uses Unity's == operators, which for Vector3 and Quaternion compare
                // approximately rather than exactly.
                bool areEquals = obj is FrameData;
                if (areEquals)
                {
                    if (position != (obj as FrameData).position)
                    {
                        areEquals = false;
                    }
                    if (rotation != (obj as FrameData).rotation)
                    {
                        areEquals = false;
                    }
                    if (scale != (obj as FrameData).scale)
                    {
                        areEquals = false;
                    }
                }

                return areEquals;
            }

            public override int GetHashCode()
            {
                // Combines the three component hashes as ((13*7 + position)*7 + rotation)*7 +
                // scale.
                int hash = 13;
                hash = (hash * 7) + position.GetHashCode();
                hash = (hash * 7) + rotation.GetHashCode();
                hash = (hash * 7) + scale.GetHashCode();
                return hash;
            }

            public override string ToString()
            {
                return string.Format("{0} ViveController: {1} {2} {3}", ReplayManager.prefix, position, rotation, scale);
            }
        }

        /// <summary>
        /// Holds recorded frames; LoadData reads from it, while SaveData stores nothing.
        /// </summary>
        private ReplayData<FrameData> data = new ReplayData<FrameData>();

        public void SaveData(long tick, long subtick)
        {
        }

        public void LoadData(long tick, long subtick, float ratio)
        {
            data.LoadFrame(tick, subtick, ratio);
        }

        public IReplayData replayData
        {
            get
            {
                return data;
            }

            set
            {
                // A value of any other IReplayData type becomes null through the as cast.
                data = value as ReplayData<FrameData>;
            }
        }

        public string replayId
        {
            get { return _replayId; }
            set { _replayId = value; }
        }



        //End of DATA

        //Animation

        public void Kill(bool complete = false)
        {
            // Optionally completes the tween, then always drops the reference, so pad and scroll
            // wheel updates resume at once.
            if (_currentSequence != null)
            {
                _currentSequence.Kill(complete);
                _currentSequence = null;
            }
        }

        public void Complete(bool withCallbacks = true)
        {
            if (_currentSequence != null)
            {
                // With callbacks enabled the OnComplete handler below clears _currentSequence;
                // without them the reference stays until Kill.
                _currentSequence.Complete(withCallbacks);
            }
        }

        private void PadAltAnimation(bool state)
        {
            // Finishing any running flip first lets its callback clear the old reference before
            // the new sequence is stored.
            Complete();
            // With DOTween's default autoplay the three steps run back to back: a 0.5 s lift, a 1
            // s rotation and a 0.5 s settle, about 2 seconds in all.
            Sequence sequence = DOTween.Sequence();

            // Both branches lift to the same point and differ only in the final rotation and
            // resting position.
            if (state)
            {
                Vector3 padPos = new Vector3(0, 0.03f, -0.0544f);
                sequence.Append(pad.transform.DOLocalMove(padPos, 0.5f).SetEase(Ease.OutExpo));

                Vector3 padRot = new Vector3(96.5332f, -180, 0);
                sequence.Append(pad.transform.DOLocalRotate(padRot, 1.0f).SetEase(Ease.OutExpo));

                padPos = new Vector3(0, -0.0076f, -0.0477f);
                sequence.Append(pad.transform.DOLocalMove(padPos, 0.5f).SetEase(Ease.OutExpo));
            }
            else
            {
                Vector3 padPos = new Vector3(0, 0.03f, -0.0544f);
                sequence.Append(pad.transform.DOLocalMove(padPos, 0.5f).SetEase(Ease.OutExpo));

                Vector3 padRot = new Vector3(-83.4668f, -180, 0);
                sequence.Append(pad.transform.DOLocalRotate(padRot, 1.0f).SetEase(Ease.OutExpo));

                padPos = new Vector3(0, 0.0009795019f, -0.0485f);
                sequence.Append(pad.transform.DOLocalMove(padPos, 0.5f).SetEase(Ease.OutExpo));
            }

            // Clearing the reference on completion lets MovePad and MoveScrollWheel run again.
            sequence.OnComplete(() =>
            {
                _currentSequence = null;
            });

            _currentSequence = sequence;
        }

        /// <summary>
        /// Explicit IGameObject members forward to the component's own transform, gameObject and
        /// enabled.
        /// </summary>
        Transform IGameObject.transform
        {
            get
            {
                return transform;
            }
        }

        GameObject IGameObject.gameObject
        {
            get
            {
                return gameObject;
            }
        }

        bool IGameObject.enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
            }
        }
    }
}
