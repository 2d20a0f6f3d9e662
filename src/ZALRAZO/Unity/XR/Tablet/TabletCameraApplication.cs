using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.Tablet
{
    using ZALRAZO.Unity.Validator;

    /// <summary>
    /// Tablet camera: while shown, the screen previews what the tablet's camera sees; a capture
    /// saves the picture as a PNG file, keeps its path in images (the activity report adds them)
    /// and raises OnCapture.
    /// </summary>
    public class TabletCameraApplication : UIApplication
    {
        /// <summary>
        /// Relative to the application executable path.
        /// </summary>
        public const string BASE_FOLDER = "ZALRAZO/Images/TabletPictures/";

        [Required]
        public Camera captureCamera;
        [Optional]
        public RawImage preview;
        [Optional]
        public AudioClip captureClip;
        public Vector2Int pictureSize = new Vector2Int(1024, 768);

        /// <summary>
        /// Raised after each capture, once the picture is saved.
        /// </summary>
        public EmptyEvent OnCapture;

        private readonly List<string> _images = new List<string>();
        private RenderTexture _previewTexture;

        /// <summary>
        /// Paths of the pictures taken, in order.
        /// </summary>
        public List<string> images { get { return _images; } }

        public static string saveFolder
        {
            get { return Path.Combine(XREnvironment.appExePath, BASE_FOLDER); }
        }

        public override bool Init(UITablet uiTablet)
        {
            if (!_data.initDone)
            {
                captureCamera.enabled = false;
                PostInit(uiTablet);
            }
            return true;
        }

        public override bool ShowApplication()
        {
            bool shown = base.ShowApplication();
            if (shown)
            {
                if (preview != null)
                {
                    if (_previewTexture == null)
                        _previewTexture = new RenderTexture(pictureSize.x, pictureSize.y, 24);
                    captureCamera.targetTexture = _previewTexture;
                    preview.texture = _previewTexture;
                }
                captureCamera.enabled = true;
            }
            return shown;
        }

        public override void HideApplication()
        {
            captureCamera.enabled = false;
            captureCamera.targetTexture = null;
            base.HideApplication();
        }

        /// <summary>
        /// Takes a picture with the camera and saves it as captureN.png in the save folder; returns
        /// the file's path.
        /// </summary>
        public string Capture()
        {
            int width = pictureSize.x;
            int height = pictureSize.y;

            RenderTexture previous = captureCamera.targetTexture;
            var renderTexture = new RenderTexture(width, height, 24);
            captureCamera.targetTexture = renderTexture;
            captureCamera.Render();

            RenderTexture.active = renderTexture;
            var picture = new Texture2D(width, height, TextureFormat.RGB24, false);
            picture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            picture.Apply();

            captureCamera.targetTexture = previous;
            RenderTexture.active = null;
            renderTexture.Release();

            string folder = saveFolder;
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            string path = Path.Combine(folder, string.Format("capture{0}.png", Directory.GetFiles(folder).Length));
            File.WriteAllBytes(path, picture.EncodeToPNG());
            _images.Add(path);

            if (captureClip != null && tablet != null)
                tablet.PlayAudioClip(captureClip);

            if (OnCapture != null)
                OnCapture();

            return path;
        }
    }
}
