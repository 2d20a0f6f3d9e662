/*
 * Replays a recorded movement file by driving the active user's body and head from a list of timed
 * frames. InitReplay must run first: it configures the LineRenderer, moves the player UI into the
 * scene's UIScreen, and hides everything through Exit(true). Each file is then loaded with
 * InitFile, followed by AddHeader, AddData and AddAreaData, which fill the frame list, draw the
 * path and sum the duration. FirstPlay saves an overhead picture of the path and starts playback.
 * Update then interpolates between consecutive frames, while PlayPause, Stop and the time slider
 * (through GoTo) change the position and state.
 */
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.Activity.UI;
using ZALRAZO.Unity.XR.Tablet;
using ZALRAZO.Unity.Serialization;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Unity.XR.Addons;
using System;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Unity.Activity
{
    public class PlayerPathReplay : MonoBehaviour
    {
        /// <summary>
        /// Raised whenever playback moves to a new pair of frames, both from Update and from GoTo.
        /// </summary>
        public EmptyEvent OnFrameChanged;
        public UIFileInfo fileInfo;
        public Button fileInfoButton;
        public GameObject teleportationCirclePrefab;
        public Transform tpCirclesContent;
        SerializationHeader _currentHeader;

        /// <summary>
        /// _totalTime is the sum of every frame's time and _currentTotalTime is the playback
        /// position, both in seconds. _currentTime is the time spent so far in the segment from
        /// _currentIndex to _nextIndex.
        /// </summary>
        float _totalTime;
        float _currentTotalTime;
        float _currentTime;
        float _nextIndexStartTime;

        public float totalTime
        {
            get { return _totalTime; }
            // Setting the total also rewrites the "current/total" text, so InitFile resetting it
            // to zero refreshes the display.
            set
            {
                _totalTime = value;
                timeText.text = string.Format("{0}/{1}", GetTimeFromFloat(_currentTotalTime), GetTimeFromFloat(_totalTime));
            }
        }

        public float currentTotalTime
        {
            get { return _currentTotalTime; }
            // The slider holds the position as a fraction of the total. With a zero total it is
            // parked at 0 instead of dividing by zero.
            set
            {
                _currentTotalTime = value;
                timeText.text = string.Format("{0}/{1}", GetTimeFromFloat(_currentTotalTime), GetTimeFromFloat(_totalTime));
                if (_totalTime != 0f)
                {
                    timeSlider.value = value / _totalTime;
                }
                else
                {
                    timeSlider.value = 0f;
                }
            }
        }

        public UIWindow playerUI;
        public Transform uiMenuEntry;
        public Button uiMenuEntryLoadFile;
        public GameObject uiPlaymodeWarning;
        public Text titleText;
        public Text areaText;
        public Text timeText;
        public UIAdvancedSlider timeSlider;
        public Sprite playSprite;
        public Sprite pauseSprite;
        public Image playPauseImage;
        public bool showEndWarning;
        public GameObject endWarning;
        public GameObject hideObject;
        /// <summary>
        /// Both are found by child index in InitReplay, so they depend on the layout of
        /// endWarning's hierarchy.
        /// </summary>
        Button _rebootButton;
        Text _rebootLabel;

        public Material lineRendererMaterial;

        IUser _activeUser;
        /// <summary>
        /// The frame playback has most recently reached. It indexes the list directly, so it needs
        /// frames to be loaded.
        /// </summary>
        public PlayerPathData currentFrameData => _data[_currentIndex];
        int _currentIndex;
        int _nextIndex;
        LineRenderer _lineRenderer;
        int _totalPositions;


        /// <summary>
        /// _playing turns true on the first start and false again only in Exit. While playing,
        /// _pause tells paused apart from running.
        /// </summary>
        bool _playing;
        bool _pause;

        public string saveFolder
        {
            // Each read combines the user root path with the session name and creates that folder
            // if it is missing.
            get
            {
                string rootPath = Path.Combine(ZALRAZO.Unity.XR.XREnvironment.userRootPath, ZALRAZO.Unity.XR.XREnvironment.sessionName);
                if (!Directory.Exists(rootPath))
                {
                    Directory.CreateDirectory(rootPath);
                }
                return rootPath;
            }
        }

        public int siblingIndex = 5;
        public string warningMessage = "Pour démarrer une activité, vous devez redémarrer l'application";
        public bool showEndReboot = true;
        public float lineRendererWidth = 0.1f;
        public float orthographicSize = 28;

        public AutoScreenshot autoScreenshot;
        public Vector3 screenshotAnchor;
        public Vector3 screenshotRotation;

        /// <summary>
        /// Must run before any member that uses _lineRenderer, endWarning or _activeUser.
        /// </summary>
        public void InitReplay(IUser user)
        {
            _activeUser = user;
            timeSlider.OnValueChanged = OnClickSlider;
            timeSlider.OnPreview = OnPreviewSlider;
            _lineRenderer = GetComponent<LineRenderer>();
            _lineRenderer.startWidth = lineRendererWidth;
            _lineRenderer.endWidth = lineRendererWidth;
            _lineRenderer.numCapVertices = 30;
            _lineRenderer.numCornerVertices = 10;
            _lineRenderer.material = lineRendererMaterial;

            LinkToRVA();

            // The reboot button is the second child of endWarning's second child; its label is
            // endWarning's first child.
            _rebootButton = endWarning.transform.GetChild(1).GetChild(1).GetComponent<Button>();
            _rebootLabel = endWarning.transform.GetChild(0).GetComponent<Text>();

            endWarning.SetActive(false);
            hideObject.SetActive(false);

            // With fromScript true, Exit hides the UI without the end warning and without touching
            // navigation locking.
            Exit(true);
        }

        List<PlayerPathData> _data = new List<PlayerPathData>();
        List<PlayerAreaPathData> _areaData = new List<PlayerAreaPathData>();

        public void AddData(PlayerPathData data)
        {
            // A frame's time is the duration of the segment ending at that frame, so the running
            // total grows by it.
            _data.Add(data);
            // Teleport frames also get a marker circle at the foot position, in tpCirclesContent's
            // local space.
            if (data.isTeleport)
            {
                GameObject circle = Instantiate(teleportationCirclePrefab);
                circle.transform.SetParent(tpCirclesContent);
                circle.transform.localPosition = data.footPosition;
                circle.transform.localRotation = Quaternion.identity;
            }

            // The path line grows by one point per frame, placed at the foot position.
            _lineRenderer.positionCount = _totalPositions + 1;
            _lineRenderer.SetPosition(_totalPositions, data.footPosition);
            _totalPositions++;

            totalTime += data.time;
        }

        public void AddAreaData(int count, int hash)
        {
            // These entries are later matched by hash in ChangeCurrentArea.
            _areaData.Add(new PlayerAreaPathData(count, hash));
        }

        public void AddHeader(SerializationHeader header)
        {
            _currentHeader = header;
        }

        public void InitFile(string fileName)
        {
            // Resets the window for a new file and puts this transform back at the origin with no
            // rotation.
            gameObject.SetActive(true);
            endWarning.SetActive(false);
            hideObject.SetActive(false);
            titleText.text = string.Format("Lecture du fichier de déplacement {0}", fileName);
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;
            // Listeners are removed first so repeated loads do not stack handlers on the button.
            fileInfoButton.onClick.RemoveAllListeners();
            fileInfoButton.onClick.AddListener(() => { OnClickFileInfo(); });
            _data.Clear();
            _areaData.Clear();
            // Assigning through the property also clears the time text.
            totalTime = 0f;
        }

        string GetTimeFromFloat(float time)
        {
            // Seconds are truncated, not rounded. Example: 42.9 gives "00:42", and 125.7 gives 2
            // minutes and 5 seconds, shown as "02:05".
            if (time < 60f)
            {
                return string.Format("00:{0:00}", (int)time);
            }
            else
            {
                int minutes = (int)time / 60;
                int secondes = (int)time - minutes * 60;
                return string.Format("{0:00}:{1:00}", minutes, secondes);
            }
        }

        /// <summary>
        /// Needs at least two frames, since it reads frame 1's time.
        /// </summary>
        public void FirstPlay(string file)
        {
            // In the editor, the loaded path is also drawn in the scene view for 500 seconds.
            if (Application.isEditor)
            {
                for (int i = 0; i < _lineRenderer.positionCount - 1; i++)
                {
                    Debug.DrawLine(_lineRenderer.GetPosition(i), _lineRenderer.GetPosition(i + 1), Color.green, 500f);
                }

            }
            // The overview picture is taken from a fixed anchor and rotation by an orthographic
            // camera sized by orthographicSize. The camera is switched back to perspective
            // afterwards.
            autoScreenshot.transform.eulerAngles = screenshotRotation;
            autoScreenshot.transform.position = screenshotAnchor;

            autoScreenshot.renderCamera.orthographic = true;
            autoScreenshot.renderCamera.orthographicSize = orthographicSize;
            var image = autoScreenshot.CaptureImageWithoutBackground(1920, 1080, false);
            autoScreenshot.renderCamera.orthographic = false;

            FileInfo info = new FileInfo(file);
            // The PNG is written next to the loaded file under a new GUID name, so earlier
            // pictures are not overwritten.
            string imagePath = Path.Combine(info.Directory.FullName, string.Format("Pathimage_{0}.png", Guid.NewGuid().ToString()));
            File.WriteAllBytes(imagePath, image.EncodeToPNG());

            playerUI.Show(false);
            _currentIndex = 0;
            _nextIndex = 1;
            // set datas
            ForceData(_data[0]);
            _currentTime = 0f;
            currentTotalTime = 0f;
            _nextIndexStartTime = _data[1].time;

            // play mode
            _activeUser.activeNavigation.locked = true;
            _playing = true;
            _pause = false;

            playPauseImage.sprite = pauseSprite;
        }

        public void PlayPause()
        {
            // The first call after loading starts playback.
            if (!_playing)
            {
                _playing = true;
                _pause = false;
                playPauseImage.sprite = pauseSprite;
            }
            else
            {
                _pause = !_pause;
                // Resuming after the last frame rewinds through Stop, which pauses. The pause is
                // then cleared, so the replay runs again from the start.
                if (!_pause && _nextIndex >= _data.Count)
                {
                    Stop();
                    _pause = false;
                }

                if (_pause)
                {
                    playPauseImage.sprite = playSprite;
                }
                else
                {
                    playPauseImage.sprite = pauseSprite;

                }
            }
        }

        /// <summary>
        /// Rewinds to the first frame and pauses, leaving _playing as it is, so the next PlayPause
        /// resumes from the start.
        /// </summary>
        public void Stop()
        {
            _currentIndex = 0;
            _nextIndex = 1;
            // set datas
            ForceData(_data[0]);
            _currentTime = 0f;
            currentTotalTime = 0f;
            _nextIndexStartTime = _data[1].time;

            playPauseImage.sprite = playSprite;
            _pause = true;

        }

        /// <summary>
        /// Seeks to a fraction of the total time by adding up frame durations until they reach the
        /// target. Example: durations 0, 2 and 3 (total 5) at 0.6 give a target of 3. The sum first
        /// reaches it at index 2 (sum 5), so the segment is 1 to 2 with 3 - (5 - 3) = 1 second
        /// spent in it, and the user is placed a third of the way along.
        /// </summary>
        public void GoTo(float percentage)
        {
            float timeToReach = totalTime * percentage;
            currentTotalTime = timeToReach;
            float totalTimeSoFar = 0f;

            for (int i = 0; i < _data.Count; i++)
            {
                totalTimeSoFar += _data[i].time;
                if (totalTimeSoFar >= timeToReach)
                {
                    // When the first frame alone already covers the target, playback sits at the
                    // start of segment 0 to 1.
                    if (i > 0)
                    {
                        _currentTime = _data[i].time - (totalTimeSoFar - timeToReach);
                        _nextIndex = i;
                        _currentIndex = i - 1;
                        if (OnFrameChanged != null)
                            OnFrameChanged();
                    }
                    else
                    {
                        _currentTime = 0f;
                        _nextIndex = 1;
                        _currentIndex = 0;
                        if (OnFrameChanged != null)
                            OnFrameChanged();

                    }
                    break;
                }
            }

            // The pose is applied at once, even while paused, so scrubbing shows the new position.
            LerpData(_data[_currentIndex], _data[_nextIndex], _currentTime / _data[_nextIndex].time);
        }

        public void ValidateEndWarning()
        {
            // Closing the warning also hides the cover object and the player UI.
            endWarning.SetActive(false);
            hideObject.SetActive(false);
            playerUI.Hide(true);
        }

        public void OnClickReboot()
        {
            NotifyManager.instance.Restart();
        }

        public void OnClickFileInfo()
        {
            fileInfo.Show(_currentHeader, fileInfoButton.transform);
        }

        private void Update()
        {
            // Only one segment is advanced per call. Time running past the end of a segment is
            // dropped when _currentTime resets to 0.
            if (_playing && !_pause)
            {

                _currentTime += Time.deltaTime;

                currentTotalTime += Time.deltaTime;

                // le pourcentage dans le temps entre l'index n et l'index n+1
                float timeBetweenPourcentage = _currentTime / _data[_nextIndex].time;

                // Segments ending in a teleport are not interpolated; the user jumps instead.
                if (!_data[_nextIndex].isTeleport)
                {
                    LerpData(_data[_currentIndex], _data[_nextIndex], timeBetweenPourcentage);
                }

                // On arrival the pose snaps to the exact frame, and the shown time resyncs to that
                // frame's recorded totalTime.
                if (timeBetweenPourcentage >= 1)
                {
                    ForceData(_data[_nextIndex]);
                    currentTotalTime = _data[_nextIndex].totalTime;
                    _currentIndex++;
                    _nextIndex++;
                    if (OnFrameChanged != null)
                        OnFrameChanged();

                    // At the last frame, PlayPause is called while running, which toggles into
                    // pause rather than stopping.
                    if (_nextIndex >= _data.Count)
                    {
                        PlayPause();
                    }
                    else
                    {
                        _currentTime = 0f;
                        _nextIndexStartTime = _data[_nextIndex].time;

                        // A teleport is applied at the start of its segment, so the user waits at
                        // the destination until that segment's time runs out.
                        if (_data[_nextIndex].isTeleport)
                        {
                            ForceData(_data[_nextIndex]);
                        }
                    }
                }
            }
        }

        void LerpData(PlayerPathData d1, PlayerPathData d2, float time)
        {
            // Body and head each take their own recorded position and rotation. A t of 0 gives d1
            // and 1 gives d2, and Quaternion.Lerp returns a normalized rotation.
            _activeUser.transform.position = Vector3.Lerp(d1.position, d2.position, time);
            _activeUser.transform.rotation = Quaternion.Lerp(d1.rotation, d2.rotation, time);

            _activeUser.head.transform.position = Vector3.Lerp(d1.headPosition, d2.headPosition, time);
            _activeUser.head.transform.rotation = Quaternion.Lerp(d1.headRotation, d2.headRotation, time);

        }

        /// <summary>
        /// Copies a frame's pose exactly, with no interpolation.
        /// </summary>
        void ForceData(PlayerPathData d)
        {
            _activeUser.transform.position = d.position;
            _activeUser.transform.rotation = d.rotation;

            _activeUser.head.transform.position = d.headPosition;
            _activeUser.head.transform.rotation = d.headRotation;
        }


        /// <summary>
        /// Moves the player window under the scene's UIScreen, and the menu entry into its "Header"
        /// child when one exists.
        /// </summary>
        void LinkToRVA()
        {
            UIScreen screen = FindObjectOfType<UIScreen>();
            Transform screenTransform = screen.transform;

            // Search for header
            Transform header = null;
            for (int i = 0; i < screenTransform.childCount; i++)
            {
                Transform child = screenTransform.GetChild(i);
                // There is no break, so with several children named "Header" the last one is used.
                if (child.name == "Header")
                {
                    header = screenTransform.GetChild(i);
                }
            }


            playerUI.transform.SetParent(screenTransform);
            playerUI.transform.localPosition = Vector3.zero;
            (playerUI.transform as RectTransform).anchoredPosition = Vector3.zero;
            playerUI.transform.localScale = Vector3.one;

            // Without a header, the menu entry stays where it was.
            if (header != null)
            {
                uiMenuEntry.SetParent(header);
                uiMenuEntry.localPosition = Vector3.zero;
                uiMenuEntry.localScale = Vector3.one;
                uiMenuEntry.SetSiblingIndex(siblingIndex);

            }
        }


        /// <summary>
        /// Clears the drawn path and stops playback, then closes the UI in one of three ways.
        /// </summary>
        public void Exit(bool fromScript = false)
        {
            _lineRenderer.positionCount = 0;
            _totalPositions = 0;
            _playing = false;
            _pause = false;

            // A user exit with showEndWarning shows the warning, with the reboot button only when
            // showEndReboot is set. Other user exits just hide the UI, and both kinds unlock
            // navigation.
            if (showEndWarning && !fromScript)
            {
                _activeUser.activeNavigation.locked = false;
                endWarning.SetActive(true);

                _rebootButton.gameObject.SetActive(showEndReboot);
                _rebootLabel.text = warningMessage;

                hideObject.SetActive(true);
            }
            else
            {
                if (fromScript)
                {
                    playerUI.Hide(false);
                }
                else
                {
                    _activeUser.activeNavigation.locked = false;
                    playerUI.Hide(true);
                }
            }
        }

        /// <summary>
        /// Disables loading new files and shows the play-mode warning.
        /// </summary>
        public void LockReplayButton()
        {
            uiMenuEntryLoadFile.interactable = false;
            uiPlaymodeWarning.SetActive(true);
        }

        /// <summary>
        /// Builds the area label from the recorded entries whose hash matches one of the given
        /// areas, taking the first matching area for each entry.
        /// </summary>
        public void ChangeCurrentArea(List<CubicArea> areas)
        {
            bool areaFounded = false;
            string result = "Zone actuelle : ";
            if(areas != null)
            {
                for (int i = 0; i < _areaData.Count; i++)
                {
                    for (int j = 0; j < areas.Count; j++)
                    {
                        if (_areaData[i].hash == areas[j].hash)
                        {
                            // Each matched entry appends its area name and its recorded count to
                            // the label.
                            result = string.Format("{0}{1}\r\nNombre d'entrées : {2}/", result, areas[j].name, _areaData[i].inCount);
                            areaFounded = true;
                            break;
                        }
                    }

                }
            }
            // With null areas or no match at all, the label shows the area as unknown.
            if (!areaFounded)
            {
                areaText.text = "Zone actuelle : INCONNUE";
            }
            else
            {
                areaText.text = result;

            }

        }

        public void OnClickSlider()
        {
            // Touching the slider pauses and seeks, and playback does not resume afterwards.
            _pause = true;
            playPauseImage.sprite = playSprite;
            GoTo(timeSlider.value);
        }


        /// <summary>
        /// Hover preview: shows the time the slider would seek to, without moving playback.
        /// </summary>
        void OnPreviewSlider(Text text, float percentage)
        {
            float timeToReach = totalTime * percentage;
            text.text = GetTimeFromFloat(timeToReach);
        }

        // DEBUG
        private void DebugPath()
        {
            for (int i = 1; i < _data.Count; i++)
            {
                Debug.DrawLine(_data[i - 1].position, _data[i].position, Color.blue, 500f);
            }
        }
    }

}
