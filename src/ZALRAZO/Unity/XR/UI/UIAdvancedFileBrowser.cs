/*
 * Extends UIBrowser into a file and folder picker with a drive list, mask filtering and an
 * optional save mode. Init runs from Start, or earlier if a caller invokes it. It lists the
 * readable drives, hooks the window's show and hide events, adds a backdrop image and turns save
 * mode off. On show, the starting folder is the one remembered in PlayerPrefs if it still exists,
 * otherwise the user root. On a confirmed hide, the folder of the selection is stored back. Drive,
 * folder and parent navigation set path, and UpdateContent adds the readable subfolders and then
 * the files matching any '|'-separated pattern.
 */
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;
using System;
using DG.Tweening;

namespace ZALRAZO.Unity.XR.UI
{
    /// <summary>
    /// Browser horizontal et vertical
    /// </summary>
    public class UIAdvancedFileBrowser : UIBrowser
    {
        /// <summary>
        /// PlayerPrefs key under which the last confirmed folder is remembered between sessions.
        /// </summary>
        public const string __PREFS_PATH_KEY = "lastBrowserPath";

        /// <summary>
        /// Liste de masque sur les dossiers
        /// </summary>
        public string folderMask = "*.*";


        /// <summary>
        /// Liste de masque sur les fichiers
        /// </summary>
        public string fileMask = "*.*";

        public ScrollRect m_scrollRect;

        public GameObject folderPrefab;

        public GameObject filePrefab;

        /// <summary>
        /// Champs d'entrée pour utilisateur
        /// </summary>
        public InputField inputField;

        /// <summary>
        /// Champs d'entrée pour utilisateur
        /// </summary>
        public InputField saveFileName;

        public GameObject drivePrefab;

        public Transform drivesContent;

        /// <summary>
        /// Drive buttons currently shown; each UpdateDrives call destroys and rebuilds them.
        /// </summary>
        List<GameObject> _drivesInstances;
        /// <summary>
        /// Drive roots from the last UpdateDrives; the button listeners index into this array.
        /// </summary>
        string[] _drives;

        private UIWindow uIWindow;

        /// <summary>
        /// Sprite par defaut pour le blocage d'image
        /// </summary>
        public Sprite defaultSprite;

        public UnityEngine.UI.Button okButton;
        /// <summary>
        /// Savoir si on est en mode save
        /// </summary>
        private bool _isSave;

        /// <summary>
        /// Init done
        /// </summary>
        private bool _init = false;

        /// <summary>
        /// Etat du mode de sauvegarde
        /// </summary>
        public bool isSave
        {
            get
            {
                return _isSave;
            }

            // Entering or leaving save mode shows or hides the save-name row and re-runs the name
            // check with an empty value. In save mode this disables OK until a name is entered.
            set
            {
                _isSave = value;
                saveFileName.transform.parent.gameObject.SetActive(value);
                OnEditSaveInputField(string.Empty);
            }
        }

        /// <summary>
        /// Initialisation
        /// </summary>
        private void Start()
        {
            // Init l'interface
            Init();
        }


        /// <summary>
        /// Guarded by _init so the handlers and the backdrop are added once, even when a caller
        /// invokes this before Start.
        /// </summary>
        public void Init()
        {
            if(!_init)
            {
                UpdateDrives();
               
                GetComponent<UIWindow>().OnShow += OnShowUIWindow;
                GetComponent<UIWindow>().OnHide += OnHideUIWindow;

                SetBlockingImage();
                isSave = false;
                _init = true;
            }
        }

        /// <summary>
        /// Creation d'une image de blocage entrant en interaction avec la UI pour empecher le drag et drop de
        /// la fenetre pendant l'utilisation du browser
        /// </summary>
        private void SetBlockingImage()
        {
            GameObject blockingImage = new GameObject("BlockingImage", new Type[] { typeof(Image) });
            blockingImage.transform.SetParent(transform);

            blockingImage.transform.localRotation = Quaternion.identity;
            blockingImage.transform.localScale = Vector3.one;
            // Index 0 makes it the first child, so it renders behind the browser's other UI
            // elements.
            blockingImage.transform.SetSiblingIndex(0);

            Image sprite = blockingImage.GetComponent<Image>();
            sprite.sprite = defaultSprite;
            sprite.color = new Color32
                (
                (byte)66,
                (byte)65,
                (byte)67,
                (byte)200
                );

            RectTransform recTransform = blockingImage.transform as RectTransform;
            // Spans 1920 by 1080 units around the browser's local origin once localPosition is
            // zeroed.
            recTransform.sizeDelta = new Vector2(1920, 1080);
            blockingImage.transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Met a jour les drives selon les ressources de l'ordinateur
        /// </summary>
        public virtual void UpdateDrives()
        {
            // Directory.GetLogicalDrives returns every drive root; each one is probed below before
            // it gets a button.
            _drives = Directory.GetLogicalDrives();
            if (_drivesInstances == null)
            {
                _drivesInstances = new List<GameObject>();
            }
            else
            {
                // Old buttons are destroyed before rebuilding, so repeated calls such as each
                // movie-button click do not stack duplicates.
                for (int d = 0; d < _drivesInstances.Count; ++d)
                {
                    GameObject.Destroy(_drivesInstances[d]);
                }

                _drivesInstances.Clear();
            }

            for (int d = 0; d < _drives.Length; ++d)
            {
                // Any drive whose root cannot be listed is skipped.
                try
                {
                    DirectoryInfo directory = new DirectoryInfo(_drives[d]);
                    directory.GetFiles();
                }
                catch (Exception) { continue; }

                GameObject drive = GameObject.Instantiate(drivePrefab);
                drive.transform.SetParent(drivesContent);
                drive.transform.localPosition = Vector3.zero;
                drive.transform.localRotation = Quaternion.identity;
                drive.transform.localScale = Vector3.one;
                drive.name = _drives[d];
                drive.GetComponentInStateLessChildren<Text>().text = _drives[d];
                // Copies the loop index so each listener keeps its own drive; the for-loop
                // variable d is a single variable shared by all closures.
                int index = d;
                drive.GetComponentInStateLessChildren<UnityEngine.UI.Button>().onClick.AddListener(() => OnDriveClick(index));
                _drivesInstances.Add(drive);
            }
        }

        /// <summary>
        /// Replaces the base Awake without calling it: it hands the inspector ScrollRect to the
        /// base class and empties the list.
        /// </summary>
        protected override void Awake()
        {
            scrollRect = m_scrollRect;
            ClearContent();
        }

        protected override void UpdateContent()
        {
            base.UpdateContent();

            Debug.LogFormat("Listing {0}", path);

            // Uses folderMask as one pattern, unsplit. Folders whose contents cannot be listed are
            // skipped, using the same probe as for drives.
            string[] folders = Directory.GetDirectories(path, folderMask);
            for (int i = 0; i < folders.Length; ++i)
            {

                string f = folders[i];
                DirectoryInfo directory = new DirectoryInfo(f);
                try
                {
                    directory.GetFiles();
                }
                catch (Exception) { continue; }

                GameObject folder = folderPrefab.InstantiateTo(content, "dir");
                folder.GetComponent<RectTransform>().localScale = Vector3.one;
                // The listener gets the entry object; the click handler reads the name back from
                // the entry's Text.
                folder.GetComponentInStateLessChildren<UnityEngine.UI.Button>().onClick.AddListener(() => OnFolderClick(folder));


                folder.GetComponentInStateLessChildren<Text>().text = Path.GetFileName(f);
            }

            // fileMask may hold several '|'-separated patterns; see GetFiles.
            List<string> files = GetFiles(path, fileMask);
            for (int i = 0; i < files.Count; ++i)
            {
                string f = files[i];

                GameObject file = filePrefab.InstantiateTo(content, "file");
                file.GetComponent<RectTransform>().localScale = Vector3.one;
                file.GetComponentInStateLessChildren<UnityEngine.UI.Button>().onClick.AddListener(() => OnFileClick(file));
                file.GetComponentInStateLessChildren<Text>().text = Path.GetFileName(f);
            }

            // The typed-name field is enabled only while SamePath reports that path and root
            // match.
            if (inputField)
                inputField.enabled = SamePath(root, path);
        }

       
        private List<string> GetFiles(string path, string searchPattern,SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            // Each pattern is searched separately and the results appended; for example
            // "*.mp4|*.ogv" runs two searches, and a file matching both appears twice.
            string[] searchPatterns = searchPattern.Split('|');
            List<string> files = new List<string>();

            for (int c = 0; c < searchPatterns.Length; ++c)
            {
                 files.AddRange(Directory.GetFiles(path, searchPatterns[c], searchOption));
            }

            return files;
        }

        /// <summary>
        /// Evenements lors du clique sur le drive
        /// </summary>
        private void OnDriveClick(int index)
        {
            Debug.Log(_drives[index]);
            // Jumps straight to the drive root; unlike a folder click, it leaves currentFilepath
            // unchanged.
            path = _drives[index];
        }

        /// <summary>
        /// Evenements lors du clique sur le dossier
        /// </summary>
        /// <param name="folder"></param>
        private void OnFolderClick(GameObject folder)
        {
            // Builds the path from the entry's displayed label, so the label must stay the bare
            // folder name.
            string folderName = folder.GetComponentInChildren<Text>().text;
            string finalPath = Path.Combine(path, folderName);

            DirectoryInfo directory = new DirectoryInfo(finalPath);
            // Navigates only if the target folder can be listed; otherwise the click is ignored.
            try
            {
                directory.GetFiles();
                path = finalPath;
                currentFilepath = path;
            }
            catch (Exception) { return; }

        }

        /// <summary>
        /// Evenements lors du clique sur le fichier
        /// </summary>
        /// <param name="file"></param>
        private void OnFileClick(GameObject file)
        {
           string fileName = file.GetComponentInChildren<Text>().text;
            // Stores the absolute path without changing path, so the listing stays on the current
            // folder.
            currentFilepath = Path.GetFullPath(Path.Combine(path, fileName));

            if (inputField)
            {
                inputField.text = Path.GetFileName(currentFilepath);
            }
            if(isSave)
            {
                // In save mode the clicked name is copied into the save field as the name to use.
                saveFileName.text = fileName;
            }
        }

        public override bool CreateNewFolder(string name)
        {
            // After the base class reports success, the typed name field is cleared.
            bool result = base.CreateNewFolder(name);
            if (result && inputField)
            {
                inputField.text = string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Dossier parent
        /// </summary>
        protected override bool InternalPrevious()
        {
            bool goodPath = false;

            // Directory.GetParent returns null for a root, so at a drive root this returns false
            // and path stays the same.
            DirectoryInfo dirInfo = Directory.GetParent(path);
            if (path != null && dirInfo != null && dirInfo.Exists)
            {
                path = dirInfo.FullName;
                goodPath = true;
            }

            return goodPath;
        }


        private void OnShowUIWindow(MonoBehaviour sender)
        {
            // Falls back to the user root when no folder was remembered or the remembered one no
            // longer exists. In every case, root becomes the drive root of the chosen start
            // folder.
            string rootPath = XREnvironment.userRootPath;
            if (PlayerPrefs.HasKey(__PREFS_PATH_KEY))
            {
                rootPath = PlayerPrefs.GetString(__PREFS_PATH_KEY);
                if (Directory.Exists(rootPath))
                {
                    root = new DirectoryInfo(rootPath).Root.FullName;
                }
                else
                {
                    rootPath = XREnvironment.userRootPath;
                    root = new DirectoryInfo(XREnvironment.userRootPath).Root.FullName;
                }
            }
            else
            {
                root = new DirectoryInfo(XREnvironment.userRootPath).Root.FullName;
            }

            inputField.text = string.Empty;
            // currentFilepath starts as the folder itself, so confirming without clicking anything
            // selects that folder.
            path = rootPath;
            currentFilepath = path;
        }

        private void OnHideUIWindow(MonoBehaviour sender, bool result)
        {
            if (result)
            {
                // For a folder selection the folder itself is remembered, and for a file its
                // parent; for example data/clip.ogv stores data.
                FileAttributes attributes = File.GetAttributes(currentFilepath);
                if ((attributes & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    PlayerPrefs.SetString(__PREFS_PATH_KEY, currentFilepath);
                }
                else
                {
                    DirectoryInfo directory = new DirectoryInfo(currentFilepath);
                    PlayerPrefs.SetString(__PREFS_PATH_KEY, directory.Parent.FullName);
                }

                PlayerPrefs.Save();
            }

            // Save mode is reset on every close, confirmed or not.
            isSave = false;
        }

        public void OnEditSaveInputField(string newValue)
        {
            // In save mode OK is enabled only for a non-empty value; outside save mode it is
            // always enabled.
            if (isSave)
            {
                if (newValue == string.Empty)
                {
                    okButton.interactable = false;
                }
                else
                {
                    okButton.interactable = true;
                }
                saveFileName.text = newValue.Trim(Path.GetInvalidFileNameChars());
            }
            else
            {
                okButton.interactable = true;
            }
        }
    }
}
