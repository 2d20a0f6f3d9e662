/*
 * Records the active user's movement into a session log and loads such logs back into a replay
 * view. After StartRecording has written headers to a binary file and a CSV file,
 * ReplayUpdateRecording samples the user only when they move or turn past set thresholds. It
 * buffers up to ten samples and appends each full buffer to both files as a block.
 * AppendAreaManager appends area visit counts after a -1 marker, and LoadFile walks this same
 * layout back into the PlayerPathReplay. Choosing a file saves the user's pose and lock states,
 * and a confirmed close of the replay window restores them.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Unity.Serialization;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.UI;

namespace ZALRAZO.Unity.Activity
{
    [System.Serializable]
    public class PlayerPath : MonoBehaviour, IReplayable, IGameObject
    {
        public const string __SAVE_FOLDER = "ZALRAZO/PlayerPath/";
        /// <summary>
        /// Used for the binary log's name, the file browser mask and the extension check in
        /// OnSelectFile.
        /// </summary>
        public const string __EXTENSION = ".ppd";

        /// <summary>
        /// This threshold and the rotation threshold below are passed to IsChanged, and a sample is
        /// recorded only when it reports a change against them.
        /// </summary>
        private const float __MIN_POS_OFFSET = 0.1f;
        private const float __MIN_ROT_OFFSET = 2f;
        /// <summary>
        /// Buffer capacity: samples reach the disk in blocks of at most this many records.
        /// </summary>
        private const int __MAX_DATA = 10;

        public EmptyEvent OnLoadFile;

        /// <summary>
        /// Allocated in Start, so recording needs Start to have run; slots 0 to _lastIndex-1 hold
        /// pending samples and ClearData nulls all slots after each flush.
        /// </summary>
        private PlayerPathData[] _data;
        /// <summary>
        /// Copied from _lastIndex after each sample, so it counts only buffered samples and drops
        /// back to 0 whenever a full buffer is flushed.
        /// </summary>
        public int totalCount = 0;
        
        /// <summary>
        /// _lastTime is when the previous sample was taken, for the per-sample delta; _startTime is
        /// set at the first sample of a recording, for elapsed time.
        /// </summary>
        private float _lastTime = 0;
        private float _startTime = 0;

        /// <summary>
        /// Null until the first sample of a recording; the null check forces that first sample
        /// regardless of movement and resets the timers.
        /// </summary>
        private PlayerPathData _lastRecordedData = null;
        private bool _canLoadReplayFile = true;
        public bool canLoadReplayFile
        {
            get
            {
                return _canLoadReplayFile;
            }
            set
            {
                // Setting false locks the replay button; setting true does not unlock it here.
                _canLoadReplayFile = value;
                if (!value) {
                    replay.LockReplayButton();
                }
            }
        }

        private int _lastIndex = 0;

        private IUser _activeUser;

        /// <summary>
        /// Both paths are set by StartRecording, and AppendStream and AppendAreaManager open them
        /// in append mode, so those must run after it.
        /// </summary>
        private string _path = null;
        private string _CSVPath = null;

        public PlayerPathReplay replay;

        private bool _isRecording = false;
        public bool isRecording
        {
            get
            {
                return _isRecording;
            }
        }
        /// <summary>
        /// Saved by LoadFile, which pauses recording, and put back by OnHide on a confirmed close.
        /// </summary>
        private bool _recordingStateBeforeReplaying = false;

        public UIAdvancedFileBrowser fileBrowser;

        /// <summary>
        /// Snapshot taken in OnSelectFile before loading, so OnHide can return the user to this
        /// state after the replay.
        /// </summary>
        private Vector3 _positionBeforeReplay;
        private Quaternion _rotationBeforeReplay;
        private bool _inputLockedBeforeReplay;
        private bool _navigationLockedBeforeReplay;
        private bool _userLockedBeforeReplay;
        /// <summary>
        /// Set by the teleport message and cleared by the next sample, so only that one sample is
        /// flagged.
        /// </summary>
        private bool _nextIsTeleport = false;

        /// <summary>
        /// Builds sessionPath/Logs/playerPathData plus the extension, creating the Logs folder when
        /// needed; because the name is fixed, each StartRecording truncates the files of the
        /// previous recording in the same session.
        /// </summary>
        private string GetReplayFilename(string extension)
        {
            string filename = "playerPathData";
            filename = string.Format("{0}{1}", filename, extension);

            string path = Path.Combine(NotifyManager.sessionPath, "Logs");

            //Create directory if not exists.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            //Add filename
            path = Path.Combine(path, filename);

            return path;
        }

        private string GetReplayBinaryFilename()
        {
            return GetReplayFilename(__EXTENSION);
        }

        private string GetReplayCSVFilename()
        {
            return GetReplayFilename(".csv");
        }

        /// <summary>
        /// Needs replay to be assigned, since it calls replay.InitReplay when a user exists and
        /// subscribes to replay.playerUI.
        /// </summary>
        private void Start() 
        {
            if (NotifyManager.instance.activeUser != null) 
            {
                _activeUser = NotifyManager.instance.activeUser;
                replay.InitReplay(_activeUser);
            }
            NotifyManager.instance.OnMessage += OnMessage;

            ReplayManager.instance.Register(this);

            _data = new PlayerPathData[__MAX_DATA];

            replay.playerUI.OnHide += OnHide;
        }

        private void OnMessage(MonoBehaviour sender, string message, params object[] parameters) 
        {
            // A user change from the NotifyManager re-targets recording and re-initialises the
            // replay for the new user.
            if (message == "active_user_change" && sender is NotifyManager) 
            {
                _activeUser = NotifyManager.instance.activeUser;
                if (replay != null && _activeUser != null)
                {
                    replay.InitReplay(_activeUser);
                }
            }
            if (message == "user_teleport_peri")
            {
                _nextIsTeleport = true;
            }
        }

        private void OnDestroy() {
            // Unsubscribes only while playing and while the NotifyManager still exists, so
            // teardown does not reach a destroyed manager.
            if (PlayMode.application.isPlaying && NotifyManager.isInstantiated && NotifyManager.instance) {
                NotifyManager.instance.OnMessage -= OnMessage;
            }
        }

        public void StartRecording()
        {
            // Locks loading of replay files for the rest of this component's life, since nothing
            // shown sets it back to true.
            canLoadReplayFile = false;

            _path = GetReplayBinaryFilename();
            _CSVPath = GetReplayCSVFilename();

            // The binary header comes first; LoadFile reads it back with ReadHeader before walking
            // the sample blocks.
            using (SerializationWriter writer = new SerializationWriter(File.Create(_path)))
            {
                SerializationHeader header = new SerializationHeader();
                header.creationAuthor = RetrieveUserName();
                header.firstCreation = true;
                header.lastAuthor = header.creationAuthor;

                writer.Write(header);
            }

            // The CSV is written as UTF-16 (Encoding.Unicode), beginning with a header line and
            // then the sample column names; AppendStream and AppendAreaManager open it with the
            // same encoding.
            using (StreamWriter file = new StreamWriter(File.Create(_CSVPath), Encoding.Unicode))
            {
                SerializationHeader header = new SerializationHeader();
                header.creationAuthor = RetrieveUserName();
                header.firstCreation = true;
                header.lastAuthor = header.creationAuthor;

                file.WriteLine(header.GetCSVFormat());

                file.WriteLine(PlayerPathData.GetCSVHeader());
            }

            // Set only after both files exist, so ReplayUpdateRecording never appends to a missing
            // file.
            _isRecording = true;
        }

        public void StopRecording()
        {
            _isRecording = false;
            // Flushes the partly filled buffer; if it is empty, a block with a count of 0 is still
            // written, which LoadFile reads as an empty block. Resetting _lastRecordedData makes
            // the next recording restart its timers.
            AppendStream();
            ClearData();
            _lastIndex = 0;
            _lastRecordedData = null;
        }

        private void ClearData() 
        {
            for (int i = 0; i < __MAX_DATA; i++)
            {
                _data[i] = null;
            }
        }

        /// <summary>
        /// Each flush writes a block of record count, record size and then the records; LoadFile
        /// skips ahead by count times size plus 8 bytes to reach the next block header. The same
        /// records go to the CSV, one line each.
        /// </summary>
        private void AppendStream()
        {
            using (SerializationWriter writer = new SerializationWriter(new FileStream(_path, FileMode.Append)))
            {
                writer.Write(_lastIndex);
                writer.Write(PlayerPathData.serializedSize);

                for (int i = 0; i < _lastIndex; i++)
                {
                    _data[i].AppendToWriter(writer);
                }
            }

            using (StreamWriter file = new StreamWriter(new FileStream(_CSVPath, FileMode.Append), Encoding.Unicode))
            {
                for (int i = 0; i < _lastIndex; i++)
                {
                    file.WriteLine(_data[i].AppendToCSV());
                }
            }
        }

        /// <summary>
        /// Does nothing when the two arrays differ in length. Only hashes of areas under mainAreas
        /// marked includeInEvaluation are written. Hashes must be unique across those areas, since
        /// Dictionary.Add throws on a duplicate key.
        /// </summary>
        public void AppendAreaManager(int[] hashes, int[] areaCounts, ActivityManager activityManager) 
        {
            if (hashes.Length == areaCounts.Length) 
            {
                Dictionary<int, CubicArea> dictionary = new Dictionary<int, CubicArea>();
                for (int i = 0; i < activityManager.mainAreas.Length; i++)
                {
                    if (activityManager.mainAreas[i].includeInEvaluation)
                    {
                        for (int j = 0; j < activityManager.mainAreas[i].areas.Length; j++)
                        {
                            dictionary.Add(activityManager.mainAreas[i].areas[j].hash, activityManager.mainAreas[i].areas[j]);
                        }
                    }
                }

                using (SerializationWriter writer = new SerializationWriter(new FileStream(_path, FileMode.Append)))
                {
                    // LoadFile reads these two -1 values as a block's count and size and then
                    // reads everything after them as area pairs, so this must be the last data
                    // appended to the binary file.
                    writer.Write(-1);
                    writer.Write(-1);
                    for (int i = 0; i < areaCounts.Length; i++)
                    {
                        if (dictionary.ContainsKey(hashes[i])) 
                        {
                            // Count before hash, the same order in which LoadFile reads the pair
                            // into AddAreaData.
                            writer.Write(areaCounts[i]);
                            writer.Write(hashes[i]); 
                        }
                    }
                }

                using (StreamWriter file = new StreamWriter(new FileStream(_CSVPath, FileMode.Append), Encoding.Unicode))
                {
                    file.WriteLine("AreaManager data");
                    for (int i = 0; i < areaCounts.Length; i++)
                    {
                        if (dictionary.ContainsKey(hashes[i])) 
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.Append("name: ");
                            sb.Append(dictionary[hashes[i]].name);
                            sb.Append(";inCount: ");
                            sb.Append(areaCounts[i]);
                            sb.Append(";hash: ");
                            sb.Append(hashes[i]);

                            file.WriteLine(sb.ToString());
                        }
                    }
                }
            }
        }

        public void LoadFile(string file)
        {
            // Recording pauses while a file is replayed; OnHide resumes it only on a confirmed
            // close.
            _recordingStateBeforeReplaying = _isRecording;
            _isRecording = false;

            using (SerializationReader reader = new SerializationReader(new FileStream(file, FileMode.Open, FileAccess.Read)))
            {
                replay.InitFile(Path.GetFileName(file));

                int recordedData = 0;
                int dataSize = 0;
                int streamLenght = (int)reader.BaseStream.Length;

                replay.AddHeader(reader.ReadHeader());

                // The offset where the next block header is expected, starting right after the
                // file header.
                long position = reader.BaseStream.Position;

                while (reader.BaseStream.Position < streamLenght)
                {
                    // After the -1 marker, each remaining pair of ints is an area count and hash.
                    if (dataSize == -1) 
                    {
                        replay.AddAreaData(reader.ReadInt32(), reader.ReadInt32());
                    }
                    else 
                    {
                        // When the stream sits exactly at the expected block start, this reads the
                        // header and moves position past the block. Example: the header ends at
                        // offset 100 and the block has 10 records of size 40, so position becomes
                        // 100 + 400 + 8 = 508, where the next header is read.
                        if (reader.BaseStream.Position == position)
                        {
                            recordedData = reader.ReadInt32();
                            dataSize = reader.ReadInt32();
                            position += recordedData * dataSize + 4 + 4;
                        }
                        else 
                        {
                            // Reads the whole block in one iteration, which leaves the stream at
                            // the position computed for the next header.
                            for (int i = 0; i < recordedData; i++) 
                            {
                                replay.AddData(PlayerPathData.GetSerializedData(reader));
                            }
                        }
                    }
                }
            }

            // Starts playback only after the reader has closed the file.
            replay.FirstPlay(file);
        }

        private void OnHide(MonoBehaviour sender, bool result)
        {
            // On confirm, restore the pose and the lock states saved in OnSelectFile. Recording
            // resumes if it was active before LoadFile.
            if (result)
            {
                _activeUser.transform.position = _positionBeforeReplay;
                _activeUser.transform.rotation = _rotationBeforeReplay;
                _activeUser.input.locked = _inputLockedBeforeReplay;
                _activeUser.locked = _userLockedBeforeReplay;
                _activeUser.activeNavigation.locked = _navigationLockedBeforeReplay;

                _isRecording = _recordingStateBeforeReplaying;
            }
        }

        /// <summary>
        /// Returns the name text of the first UIUser the engine reports, inactive objects included,
        /// or an empty string when there is none.
        /// </summary>
        public static string RetrieveUserName()
        {
            string result = string.Empty;
            UIUser[] users = Resources.FindObjectsOfTypeAll<UIUser>();
            if (users.Length > 0) 
            {
                result = users[0].userName.text;
            }

            return result;
        }

        public void OpenBrowser()
        {
            fileBrowser.Init();
            UIWindow wm = fileBrowser.GetComponent<UIWindow>();
            // Subscribes on every open; OnHideBrowser unsubscribes on every close, so handlers do
            // not pile up across openings.
            wm.OnHide += OnHideBrowser;

            UIContextMenu.focusedMenu = null;

            fileBrowser.fileMask = string.Format("*{0}", __EXTENSION);

            fileBrowser.UpdateDrives();
            wm.Show(true);
        }

        private void OnHideBrowser(MonoBehaviour sender, bool result)
        {
            if (result)
            {
                // Only a confirmed close loads the selected path.
                OnSelectFile(fileBrowser.currentFilepath);
            }

            (sender as UIWindow).OnHide -= OnHideBrowser;
        }

        public void OnSelectFile(string path)
        {
            FileInfo fi = new FileInfo(path);
            // Rejects files with another extension and empty files; a valid file needs _activeUser
            // to be set, because its pose is read before loading.
            if (fi != null && fi.Extension == __EXTENSION && fi.Length > 0)
            {
                Debug.LogFormat("Loading file {0}", path);

                _positionBeforeReplay = _activeUser.transform.position;
                _rotationBeforeReplay = _activeUser.transform.rotation;
                _inputLockedBeforeReplay = _activeUser.input.locked;
                _navigationLockedBeforeReplay = _activeUser.activeNavigation.locked;
                _userLockedBeforeReplay = _activeUser.locked;

                LoadFile(path);

                if (OnLoadFile != null)
                {
                    OnLoadFile();
                }
            }
        }

        #region XR.IReplayable Interface

        public XR.IReplayData replayData
        {
            get
            {
                return null;
            }
            set 
            {
            }
        }

        public string replayId 
        {
            get 
            {
                return "@_0000_playerPath";
            }
            set 
            {

            }
        }

        public void ReplayAwake() 
        {
        }

        public void ReplayPreUpdate() 
        {
        }

        public void ReplayUpdateRecording() 
        {
            // Samples only while recording with a user present, and only on the first frame or
            // when IsChanged reports movement past the thresholds.
            if (_activeUser != null && _isRecording && 
                (_lastRecordedData == null || _lastRecordedData.IsChanged(_activeUser, __MIN_POS_OFFSET, __MIN_ROT_OFFSET)) 
               )
            {
                // The first sample starts the clock and drops any pending teleport flag, so it
                // gets a delta of 0 and an elapsed time of 0.
                if (_lastRecordedData == null)
                {
                    _nextIsTeleport = false;
                    _startTime = Time.time;
                }
                // Example: with recording started at 5.0, the previous sample at 5.2 and the
                // current time 5.5, the delta is 0.3 and the elapsed time is 0.5.
                PlayerPathData auxData = new PlayerPathData(_activeUser, _nextIsTeleport, _lastRecordedData == null ? 0 : Time.time - _lastTime, Time.time - _startTime);
                _nextIsTeleport = false;
                _lastTime = Time.time;
                _data[_lastIndex] = auxData;
                _lastIndex++;

                _lastRecordedData = auxData;

                // The tenth sample lands in slot 9 and raises _lastIndex to 10, so 10 % 10 == 0
                // flushes the block and restarts the buffer at slot 0.
                if ((_lastIndex % __MAX_DATA) == 0) 
                {
                    AppendStream();
                    ClearData();
                    _lastIndex = 0;
                }

                totalCount = _lastIndex;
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

        public void SaveData(long tick, long subtick) 
        {
        }

        public void LoadData(long tick, long subtick, float ratio) 
        {
        }

        #endregion

        #region IGameObjectHandler


        /// <summary>
        /// These explicit IGameObject members hand back the component's own transform, gameObject
        /// and enabled flag.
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

        #endregion
    }
}
