/*
 * Abstract base for the settings windows. Init runs once and wires the attached UIWindow's show
 * and hide events to Show and Hide, which tidy the panel and then call the PostShow and PostHide
 * hooks. The file list, its buttons and the loaded settings are stored on leftPanel and reached
 * through forwarding properties, so subclasses and the panel share one set of lists. Subclasses
 * supply LoadFile, OnClickNew and Save, and call PostSave to update the panel and flash the saved
 * text.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.Serialization;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Ionic.Zip;
using System;

namespace ZALRAZO.Unity.Activity.UI
{
    [RequireComponent(typeof(UIWindow))]
    public abstract class UISettingsBase : UIBase
    {
        internal UISettingsCanvas _settingsCanvas;
        [Required]
        public UISettingsLeftPanel leftPanel;
        internal UIPreview _previewImage;
        internal Canvas _canvas;

        [Optional]
        public UIBasicActivitySettings basicActivitySettings;

        [SerializeField]
        [Required]
        internal GameObject _details;
        public FileType fileType = FileType.Binary;

        [SerializeField]
        [Optional]
        Transform _previewAnchor;

        [SerializeField]
        [Required]
        protected Text _savedText;

        private bool _initDone;

        public abstract string name { get; }
        public abstract bool isActivity { get; }
        public abstract string folder { get; }
        public abstract string defaultFolder { get; }
        /// <summary>
        /// Forwards to leftPanel, so replacing the list here replaces it for the panel too.
        /// </summary>
        protected List<string> _files
        {
            get { return leftPanel._files; }
            set { leftPanel._files = value; }
        }
        protected List<FileButton> _filesInstances
        {
            get { return leftPanel._filesInstances; }
            set { leftPanel._filesInstances = value; }
        }
        protected List<BaseFile> _loadedBaseSettings
        {
            get { return leftPanel._loadedBaseSettings; }
            set { leftPanel._loadedBaseSettings = value; }
        }
        protected Transform _filesContent
        {
            get { return leftPanel._filesContent; }
        }
        protected ActivitySettingsBase _selectedBaseSettings;
        protected UIWindow uiWindow { get; set; }

        /// <summary>
        /// Add a black layer to let the user focus on the settings, instead of the world.
        /// </summary>
        protected void SetBlockingImage()
        {
            // Placed first among the window's children, the image draws behind the rest of the
            // settings UI, at a fixed 1920 by 1080 and grey at alpha 200 of 255.
            var go = new GameObject("BlockingImage", new System.Type[] { typeof(Image) });

            go.transform.SetParent(transform);
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
            go.transform.SetSiblingIndex(0);
            var image = go.GetComponent<Image>();
            image.sprite = _settingsCanvas._defaultSprite;
            image.color = new Color32(66, 65, 67, 200);
            var rt = go.transform as RectTransform;
            Vector2 uiCanvasSize = (_settingsCanvas._uiScreen.parent.transform as RectTransform).sizeDelta;
            rt.sizeDelta = new Vector2(1920, 1080);
            go.transform.localPosition = Vector3.zero;
        }

        internal void Init()
        {
            // The guard makes handlers and the blocking image be added only once, however often
            // Init is called.
            if(!_initDone)
            {
                if (leftPanel != null)
                {
                    leftPanel.Init(this);
                }

                SetBlockingImage();
                if (!basicActivitySettings.IsDestroyed())
                {
                    basicActivitySettings.Init();
                }

                if (_savedText != null)
                {
                    // The saved text starts fully transparent; FadeSaveText brings it in.
                    _savedText.color = _savedText.color.Alpha(0);
                }
                
                if (_details != null)
                {
                    _details.SetActive(false);
                }

                // _canvas and _settingsCanvas must be set before Init, since both are read here
                // without a null check.
                _canvas.planeDistance = 1f;

                uiWindow = GetComponent<UIWindow>();
                uiWindow.OnHide += Hide;
                uiWindow.OnShow += Show;

                if (_previewImage != null)
                {
                    _previewImage.transform.localScale = Vector3.zero;
                }

                if (!basicActivitySettings.IsDestroyed())
                {
                    basicActivitySettings.OnPostHideMovieBrowserEvent += OnPostHideMovieBrowser;
                }

                _initDone = true;
                // PostInit runs last, after leftPanel is initialised and the show and hide
                // handlers are attached.
                PostInit();
            }
        }

        public virtual void PostInit()
        { }

        void Hide(MonoBehaviour mono, bool result)
        {
            if (_details != null)
            {
                _details.SetActive(false);
            }

            PostHide();
        }

        void Show(MonoBehaviour mono)
        {
            if (leftPanel != null)
            {
                leftPanel.Show();
            }

            // A responsive settings block has its layout rebuilt immediately instead of waiting
            // for the next layout pass.
            if (!basicActivitySettings.IsDestroyed() && basicActivitySettings.isResponsive)
            {
                UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(basicActivitySettings.transform as RectTransform);
            }

            PostShow();
        }

        public virtual void PostShow()
        { }

        public virtual void PostHide()
        { }

        protected virtual void RefreshFiles(string extension = ".activity")
        {
			leftPanel.RefreshFiles();
        }

        public void PostUpdateFiles(int fileInstanceID, IBaseFile settings)
        {
			leftPanel.PostUpdateFiles(fileInstanceID, settings);
        }

        /// <summary>
        /// Loads the first listed file whose full path matches and returns its index, or returns -1
        /// without loading anything.
        /// </summary>
        internal int LoadFileFromPath(string fileName)
        {
            int index = -1;
            for (int i = 0; i < leftPanel._files.Count; ++i)
            {
                if (ComparePaths(leftPanel._files[i], fileName))
                {
                    LoadFile(i);
                    index = i;
                    break;
                }
            }

            return index;
        }

        public void ShowPreviewImage(Sprite sprite, string text = "")
        {
            _previewImage.Show(sprite, _previewAnchor, text: text);
        }

        bool ComparePaths(string p1, string p2)
        {
            // Both paths are made absolute and compared ignoring case, so a/../B.activity and
            // b.activity match when resolved from the same current folder.
            return string.Equals(Path.GetFullPath(p1), Path.GetFullPath(p2), System.StringComparison.OrdinalIgnoreCase);
        }

        void OnPostHideMovieBrowser(int result, string directionsText)
        {
            // Writes the directions into the currently selected settings, which must be set when
            // the browser closes.
            _selectedBaseSettings.settingsDirections = directionsText;
            
            // autoDirections stays true only when it already was and the browser returned 0; any
            // other result turns it off.
            basicActivitySettings.autoDirections = result == 0 && basicActivitySettings.autoDirections;
        }

        public abstract void LoadFile(int fileId);

        public abstract void OnClickNew();

        public abstract void Save();

        public virtual void Cancel()
        {
            // Discards edits by reloading the selected file from its index.
            LoadFile(leftPanel.selectedFileId);
        }

        protected void PostSave(BaseFile selectedFile)
        {
			leftPanel.PostSave(selectedFile);
            FadeSaveText();
        }

        public virtual void OnFileSliderValueChanged(int id)
        {
			leftPanel.OnFileSliderValueChanged(id);
        }

        /// <summary>
        /// Fades in over 1 s then out over 2 s, 3 s in all; the sequence is returned so callers can
        /// chain or kill it.
        /// </summary>
        protected Sequence FadeSaveText()
        {
            Sequence sequence = DOTween.Sequence();            
            sequence.Append(_savedText.DOFade(1f, 1f));
            sequence.Append(_savedText.DOFade(0f, 2f));

            return sequence;
        }

        /// <summary>
        /// With the Conditional attribute, calls to Log and LogError, argument evaluation included,
        /// are removed unless DEBUG_ACTIVITY is defined where the call is compiled.
        /// </summary>
        [Conditional("DEBUG_ACTIVITY")]
        protected static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [Conditional("DEBUG_ACTIVITY")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }
    }
}
