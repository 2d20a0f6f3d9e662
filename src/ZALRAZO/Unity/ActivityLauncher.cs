/*
 * Drives the activity launcher screen. On Start it collects the active UIActivity children, clones
 * maxScore score stars into the score container and one firework, and hides the stars. SetScore
 * plays a three-stage DOTween chain (stars grow with fireworks, fly into the activity's star slots
 * while shrinking, then vanish as the slots show their stars) and records the score, and a flag
 * refuses new scores until the chain ends. A separate visibility state machine shows an activity's
 * help text in a dialog and, through Update, closes it shortly after an action button press. The
 * latest sequence started is stored so that Kill and Complete act on it, and button clicks are
 * forwarded through the OnClick event.
 */
using System.Collections.Generic;
using ZALRAZO.Unity.Activity;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Dialog;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;

namespace ZALRAZO.Unity {
    /// <summary>
    /// Can also place itself relative to the player rig named XRPlayer, or move that rig relative
    /// to itself, using the translation offset.
    /// </summary>
    public class ActivityLauncher : MonoBehaviour, ISequence {
        /// <summary>
        /// Score slots container.
        /// </summary>
        public DistributeTransform scoreContainer;

        /// <summary>
        /// Is score prefab.
        /// </summary>
        public GameObject scorePrefab;

        /// <summary>
        /// Firework prefab.
        /// </summary>
        public GameObject fireworkPrefab;

        /// <summary>
        /// Custom information dialog prefab.
        /// </summary>
        [Optional]
        public GameObject dialogPrefab;

        // Launcher positioning
        [Header("Positioning")]
        public Vector3 translation = new Vector3(0.0f, 1.5f, 2.0f);

        /// <summary>
        /// Parent of the help dialog; infoPanel looks for a DialogController beneath it before
        /// creating one from dialogPrefab.
        /// </summary>
        [Tooltip("Panel giving a description of the selected activity.")]
        public Transform informationPanel;

        /// <summary>
        /// Given to the dialog's icon only when infoPanel creates the dialog from dialogPrefab.
        /// </summary>
        [Optional]
        public Sprite informationIcon;

        // (Visible) Activities
        [Tooltip("All the Activity(UIActivity) screens. Reset this script to fill the tab.")]
        private List<UIActivity> activities = new List<UIActivity>();// this list is filled only on start

        // Encapsulate initial transform data of scores.
        private TransformData scoreContainerTransformData;

        // Score settings
        public int maxScore = 5;
        /// <summary>
        /// Scale a star grows to in the Showing stage; minSize is the scale it shrinks to while
        /// flying into its slot.
        /// </summary>
        public float maxSize = 5.0f;
        public float minSize = 1.0f;

        // Score animation timings
        private const float ZERO_TO_MAX_TIME = 0.75f;
        /// <summary>
        /// Pause before the stars start flying into their slots, applied as a delay on the Moving
        /// sequence.
        /// </summary>
        private const float WAIT_TIME = 1f;
        private const float MOVE_TIME = 0.5f;
        private const float MAX_TO_MIN_TIME = 0.5f;

        // Score nodes for animation
        private ScoreAnimation[] scoreAnimations = new ScoreAnimation[] { };

        // Onscreen firework
        private ParticleSystem firework;

        // One score animating
        private bool scoringAnimationDone = true;

        // Sequence to control when score animations
        // are completed and thus score data can be updated.
        private Sequence currentSequence;

        /// <summary>
        /// Stages of the score animation, run in the order Showing, Moving, Hiding; None matches no
        /// case, so nothing is played.
        /// </summary>
        private enum State
        {
            None,
            Showing,
            Moving,
            Hiding
        }

        public delegate void OnClickDelegate(UIActivity activity, UIActivityButton.Type buttonType);

        /// <summary>
        /// Raised by Click; when nothing subscribes, a click is ignored.
        /// </summary>
        public event OnClickDelegate OnClick;

        /// <summary>
        /// Puts the launcher on the player root and moves it by translation along the root's own
        /// axes (by default 1.5 up and 2 ahead). It then turns only around the vertical to face the
        /// root, because the look target is placed at the launcher's own height. When the player or
        /// its Root child is missing, it only logs.
        /// </summary>
        public void ResetToDefaultLocation()
        {
            GameObject player = GameObject.Find("XRPlayer");
            if (player)
            {
                Transform playerTransform = player.transform.Find("Root");
                if (playerTransform)
                {
                    transform.position = playerTransform.position;
                    transform.rotation = playerTransform.rotation;
                    transform.Translate(translation);
                    transform.LookAt(
                        new Vector3(playerTransform.position.x, transform.position.y, playerTransform.position.z)
                    );
                }
                else
                {
                    Debug.Log("XRPlayer root not found");
                }
            }
            else
            {
                Debug.Log("XRPlayer not found");
            }
        }

        /// <summary>
        /// The reverse placement: moves the player root onto the launcher, then by translation with
        /// the height negated along the root's own axes, and turns it to face the launcher at the
        /// root's height. A missing rig is only logged.
        /// </summary>
        public void MoveToDefaultLocation()
        {
            GameObject player = GameObject.Find("XRPlayer");
            if (player)
            {
                Transform playerTransform = player.transform.Find("Root");
                if (playerTransform)
                {
                    playerTransform.position = transform.position;
                    playerTransform.rotation = transform.rotation;
                    playerTransform.Translate(new Vector3(translation.x, -translation.y, translation.z));
                    playerTransform.LookAt(
                        new Vector3(transform.position.x, playerTransform.position.y, transform.position.z)
                    );
                }
                else
                {
                    Debug.Log("XRPlayer root not found");
                }
            }
            else
            {
                Debug.Log("XRPlayer not found");
            }
        }

        //==============================
        // Information panel
        //------------------------------

        private VisibilityState _informationPanelState = VisibilityState.Hidden;
        /// <summary>
        /// Showing and Hiding hold while a dialog tween runs, and they change to Visible or Hidden
        /// only in that tween's completion callback.
        /// </summary>
        public VisibilityState informationPanelState { get => _informationPanelState; private set => _informationPanelState = value; }

        private void Reset()
        {

        }

        /// <summary>
        /// The activities list is filled only here, so UIActivity children added or activated later
        /// never take part in scoring, SwitchOnScreens or lock updates.
        /// </summary>
        private void Start()
        {
            // Find all active in hierarchy activities into this launcher
            foreach (var activity in transform.GetComponentsInChildren<UIActivity>())
            {
                if (activity.gameObject.activeInHierarchy)
                {
                    activities.Add(activity);
                }
            }

            // Clone scores
            scoreContainerTransformData = new TransformData();
            // The container's starting transform is saved so that SetScore recomputes its offset
            // from this base each time instead of adding to a previous shift.
            scoreContainerTransformData.CopyFrom(scoreContainer.transform);
            // One star per possible point, named "1" up to maxScore, then laid out by the
            // container.
            for (int i = 0; i < maxScore; ++i)
            {
                GameObject go = scorePrefab.InstantiateTo(scoreContainer.transform, (i + 1).ToString());
            }
            scoreContainer.Arrange();

            // Clone firework
            firework = fireworkPrefab.InstantiateTo(transform, "Firework")
                .GetComponentInChildren<ParticleSystem>();

            // Retreive all score nodes
            scoreAnimations = scoreContainer.GetComponentsInChildren<ScoreAnimation>();
            // Each star stores its laid-out transform so it can be restored after flying into a
            // slot, and it stays hidden until a score animation shows it.
            foreach (var s in scoreAnimations)
            {
                s.StoreInitialTranform();
                s.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Time since level load of the button press that asked to close the help panel; 0 means no
        /// close is pending.
        /// </summary>
        private float closeInformationPanelTime = 0.0f;
        /// <summary>
        /// Seconds between that press and the actual hide.
        /// </summary>
        private const float DELAY_CLOSE_TIME = 0.2f;
        private DialogController _infoPanel;
        /// <summary>
        /// Created on first use. An existing DialogController under informationPanel is reused;
        /// otherwise dialogPrefab is instantiated and set up as a fixed panel that does not turn
        /// toward the user, with no quote or footer, the information icon and a preferred text
        /// width of 800.
        /// </summary>
        private DialogController infoPanel
        {
            get
            {
                if (_infoPanel == null)
                {
                    _infoPanel = informationPanel.GetComponentInChildren<DialogController>();
                    if (_infoPanel == null)
                    {
                        GameObject infoDialog = dialogPrefab.InstantiateTo(informationPanel.transform, "Dialog");
                        _infoPanel = infoDialog.GetComponent<DialogController>();
                        _infoPanel.activationRange = 0.0f;
                        _infoPanel.lookAtUser = false;
                        _infoPanel.anchor.transform.localPosition = Vector3.zero;
                        _infoPanel.dialogPanel.quote.gameObject.SetActive(false);
                        _infoPanel.dialogPanel.footer.gameObject.SetActive(false);
                        _infoPanel.dialogPanel.icon.sprite = informationIcon;
                        _infoPanel.dialogPanel.text.layoutElement.preferredWidth = 800.0f;
                    }
                }
                return _infoPanel;
            }
        }

        /// <summary>
        /// Activity whose help text is shown or about to be shown; ShowInformationPanel compares
        /// against it to decide whether a switch is needed.
        /// </summary>
        private UIActivity currentActivityHelpInformation;

        public void HideInformationPanel()
        {
            // Only a fully visible panel starts hiding; calls while it is showing, hiding or
            // hidden are ignored.
            if (informationPanelState == VisibilityState.Visible)
            {
                // Clearing the pending close stops Update from calling this method again.
                closeInformationPanelTime = 0.0f;
                informationPanelState = VisibilityState.Hiding;
                currentActivityHelpInformation = null;

                // Close information panel
                Sequence hidingSequence = DOTween.Sequence();
                hidingSequence.Append(infoPanel.HideUIDialog());
                hidingSequence.OnComplete(() =>
                {
                    informationPanelState = VisibilityState.Hidden;
                });
            }
        }

        /// <summary>
        /// From Hidden, it opens the panel for this activity if the help text is not empty, and
        /// otherwise stays Hidden. From Visible with another activity, it hides the dialog and,
        /// once hidden, opens it with the new text, or ends Hidden when that text is empty. The
        /// same activity while visible, or any call during Showing or Hiding, does nothing.
        /// </summary>
        public void ShowInformationPanel(UIActivity activity)
        {
            if (informationPanelState == VisibilityState.Hidden)
            {
                closeInformationPanelTime = 0.0f;
                // Stored even when the help text is empty and the panel stays hidden.
                currentActivityHelpInformation = activity;
                if (activity.description.help.text != string.Empty)
                {
                    informationPanelState = VisibilityState.Showing;
                    // Launcher help panel
                    infoPanel.activeConversation.dialogText = activity.description.help.text;

                    // Open information panel
                    Sequence showingSequence = DOTween.Sequence();
                    showingSequence.Append(infoPanel.ShowUIDialog());
                    showingSequence.OnComplete(() =>
                    {
                        informationPanelState = VisibilityState.Visible;
                    });

                    currentSequence = showingSequence;
                }
            }
            else if (informationPanelState == VisibilityState.Visible &&
                currentActivityHelpInformation != activity)
            {
                // Close previous panel:
                Sequence hidingSequence = DOTween.Sequence();
                hidingSequence.Append(infoPanel.HideUIDialog());
                informationPanelState = VisibilityState.Hiding;

                if (activity.description.help.text != string.Empty)
                {
                    // Open information panel
                    hidingSequence.OnComplete(() =>
                    {
                        // The current activity and the dialog text change only after the hide
                        // completes, so the old text stays visible during the closing animation.
                        currentActivityHelpInformation = activity;
                        infoPanel.activeConversation.dialogText = activity.description.help.text;
                        Sequence showingSequence = DOTween.Sequence();
                        showingSequence.Append(infoPanel.ShowUIDialog());
                        showingSequence.OnComplete(() =>
                        {
                            informationPanelState = VisibilityState.Visible;
                        });

                        // Replaces the hiding sequence stored just below, so Kill and Complete
                        // then act on the new opening tween.
                        currentSequence = showingSequence;
                    });
                }
                else
                {
                    hidingSequence.OnComplete(() =>
                    {
                        informationPanelState = VisibilityState.Hidden;
                    });
                }

                currentSequence = hidingSequence;
            }
        }

        private void Update()
        {
            // While the panel is fully visible, an Action0 press on either hand's controller, read
            // each frame from the active user's input, arms the close timer.
            if (informationPanelState == VisibilityState.Visible)
            {
                var userActions = NotifyManager.instance.activeUser.input;

                if (userActions.right.buttonDown.Contains(ButtonID.Action0) |
                    userActions.left.buttonDown.Contains(ButtonID.Action0))
                {
                    closeInformationPanelTime = Time.timeSinceLevelLoad;
                }
            }

            // Hides once more than DELAY_CLOSE_TIME has passed since the press: a press at 10.0 s
            // hides on the first frame after 10.2 s. HideInformationPanel resets the timer, so
            // this fires once.
            if (closeInformationPanelTime > 0.0f &&
                Time.timeSinceLevelLoad - closeInformationPanelTime > DELAY_CLOSE_TIME)
            {
                HideInformationPanel();
            }
        }

        public void Click(
            UIActivity activity,
            UIActivityButton.Type buttonType)
        {
            if (OnClick != null)
                OnClick(activity, buttonType);
        }

        /// <summary>
        /// Ignored while a previous score animation is running. The score is recorded in
        /// ActivityData even when no launcher screen matches id.
        /// </summary>
        public void SetScore(ID id, int score)
        {
            if (scoringAnimationDone)
            {
                scoringAnimationDone = false;

                // Check against activity list
                UIActivity targetActivity = null;
                // Only the activities collected in Start are searched, and the first one with a
                // matching id is used.
                targetActivity = activities.Find(launcherScreen => launcherScreen.id == id);

                // Only if the score relate to an activity
                Vector3 position = scoreContainerTransformData.localPosition;
                // Shifts the container back by half a slot spacing for each missing point so the
                // shown stars stay centred: with maxScore 5, score 3 and a spacing of 0.2 along x,
                // the container moves 0.2 left of its saved position. ScoreAnimate uses the first
                // score stars and star slots by index, so score is expected to stay within
                // maxScore and the activity's slot count.
                position -= scoreContainer.distanceBetween / 2.0f * (maxScore - score); // assuming a distribution along x
                scoreContainer.transform.localPosition = position; // update container position

                // If no activity matches id, no stars are animated and a new score is accepted
                // at once.
                if (targetActivity != null)
                    ScoreAnimate(targetActivity, score, State.Showing);
                else
                    scoringAnimationDone = true;

                // Record score
                ActivityData.instance.RecordActivity(id, score);
            }
        }

        /// <summary>
        /// Enables every collected activity and sets it active, but powers on only those whose id
        /// is not None. Their power-on tweens are joined, so they all run together, and the
        /// returned sequence is also stored for Kill and Complete.
        /// </summary>
        public Sequence SwitchOnScreens()
        {
            Sequence switchSequence = DOTween.Sequence();
            foreach (var activity in activities)
            {
                activity.enabled = true;
                activity.GetComponent<IActivable>().active = true;

                // Restore parent (could be moved from algorithm).
                activity.RestoreParentTransform();

                // Skip not yet implemented activities (where id == None)
                if (activity.id != ID.None)
                {
                    switchSequence.Join(
                        activity.PowerOn()
                    );
                }
            }

            currentSequence = switchSequence;
            return switchSequence;
        }

        private void ScoreAnimate(UIActivity activity, int score, State state = State.None)
        {
            switch (state)
            {
                case State.Showing:
                    // Stars are handled one after another: for each, the firework jumps to the
                    // star with a zero-duration move, then the star grows to maxSize, and the
                    // firework plays when that growth starts.
                    Sequence callback = DOTween.Sequence();

                    for (int i = 0; i < score; ++i)
                    {
                        scoreAnimations[i].gameObject.SetActive(true); // activate score slot

                        scoreAnimations[i].Scale(0.0f, false, Ease.Linear, 0.25f); // reset scale to 0.0f

                        // Zero point to max point scale
                        var scaleAnimation = scoreAnimations[i].Scale(maxSize, true, Ease.OutBack, ZERO_TO_MAX_TIME);
                        scaleAnimation.OnStart(() => firework.Play(withChildren: true));

                        // Move firework to current score location
                        callback.Append(firework.transform.DOMove(scoreAnimations[i].transform.position, 0.0f));

                        // Then start zero to max scale animation
                        callback.Append(scaleAnimation);
                    }
                    // Each stage starts the next from its completion callback, so the stages never
                    // overlap.
                    callback.OnComplete(() =>
                    {
                        ScoreAnimate(activity, score, State.Moving);
                    });

                    currentSequence = callback;
                    break;

                case State.Moving:
                    callback = DOTween.Sequence();
                    // After WAIT_TIME, star i flies to the activity's slot i while shrinking to
                    // minSize; each star's move and shrink run together, and the stars go one
                    // after another.
                    callback.SetDelay(WAIT_TIME);

                    // Move animation
                    for (int i = 0; i < score; ++i)
                    {
                        callback.Append(scoreAnimations[i].MoveToTarget(activity.starSlots[i].transform, true, MOVE_TIME));
                        callback.Join(scoreAnimations[i].Scale(minSize, true, Ease.InBounce, MAX_TO_MIN_TIME));
                    }
                    callback.OnComplete(() =>
                    {
                        ScoreAnimate(activity, score, State.Hiding);
                    });

                    currentSequence = callback;
                    break;

                case State.Hiding:
                    callback = DOTween.Sequence();

                    // Hide all animations and show the right number of stars
                    for (int i = 0; i < score; ++i)
                    {
                        // Each star shrinks to nothing while slot i shows its own star, again one
                        // pair after another.
                        callback.Append(scoreAnimations[i].Scale(0f, true, Ease.InBack, 0.25f));

                        // Show the right number of stars
                        callback.Join(activity.starSlots[i].Show(0.5f));
                    }
                    // Only at the very end are all score stars hidden and reset, every activity's
                    // lock state refreshed, and new scores accepted again.
                    callback.OnComplete(() =>
                    {
                        // Restore score slots initial states
                        foreach (var s in scoreAnimations)
                        {
                            s.gameObject.SetActive(false);
                            s.RestoreInitialTranform();
                        }

                        // Update lock state
                        foreach (var a in activities)
                        {
                            a.UpdateLockState();
                        }

                        scoringAnimationDone = true;
                    });

                    currentSequence = callback;
                    break;
            }
        }

        /// <summary>
        /// Kill the current animation sequence.
        /// </summary>
        /// <param name="complete"></param>
        public void Kill(bool complete = false)
        {
            // Acts only on the latest stored sequence; with complete true the tween first jumps to
            // its end and is then killed.
            if (currentSequence != null)
                currentSequence.Kill(complete);
        }

        /// <summary>
        /// Completing with callbacks fires the completion callback. For a score stage, that
        /// callback starts the next stage and replaces currentSequence, so one call finishes only
        /// the current stage.
        /// </summary>
        public void Complete(bool withCallbacks = true)
        {
            if (currentSequence != null)
                currentSequence.Complete(withCallbacks);
        }
    }
}
