/*
 * Saves PNG captures of a UI region in the editor: each Update in which left Shift and keypad plus
 * are held renders the UI camera and writes a file under the app path, base folder and subfolder.
 * TakeScreenshot points the camera at a temporary render texture sized to the linked
 * RectTransform, renders once, reads the pixels back, then clears the camera target and active
 * texture.
 */
using ZALRAZO.Unity.XR;
using System.IO;
using UnityEngine;

namespace ZALRAZO.Unity.UI
{
    public class UIScreenshot : MonoBehaviour
    {
        public const string BASE_FOLDER = "ZALRAZO/Images/UIScreenshots/";

        public RectTransform linkedTransform;
        public Camera uiCamera;
        public bool useKeyboardShortcut = true;
        public string folderName = "Tablet";

        private void Update()
        {
            if (useKeyboardShortcut && Application.isEditor && Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.KeypadPlus))
            {
                //Get the Screenshot
                Texture2D texture = TakeScreenshot();

                //Take care folder to save
                string folderToSave = Path.Combine(XREnvironment.appExePath, BASE_FOLDER);
                folderToSave = Path.Combine(folderToSave, folderName);

                if (!Directory.Exists(folderToSave))
                    Directory.CreateDirectory(folderToSave);

                // The new index is the count of all files already in the folder, so with three
                // files present the capture is named capture3.png.
                int nbFilesInFolder = Directory.GetFiles(folderToSave).Length;

                string fileNamepath = Path.Combine(folderToSave,
                                        string.Format("capture{0}.png",
                                            nbFilesInFolder));

                File.WriteAllBytes(fileNamepath, texture.EncodeToPNG());
            }
        }

        public Texture2D TakeScreenshot()
        {
            int width = (int)linkedTransform.sizeDelta.x;
            int height = (int)linkedTransform.sizeDelta.y;

            var renderTexture = new RenderTexture(width, height, 32);
            renderTexture.antiAliasing = 8;
            uiCamera.targetTexture = renderTexture;
            var capture = new Texture2D(width, height, TextureFormat.ARGB32, false);

            uiCamera.Render();

            // ReadPixels copies from the active render texture, so it must be set after rendering
            // and before the read.
            RenderTexture.active = renderTexture;
            capture.ReadPixels(new Rect(0, 0, width, height), 0, 0);

            uiCamera.targetTexture = null;
            RenderTexture.active = null;
            renderTexture.Release();
            return capture;
        }
    }
}
