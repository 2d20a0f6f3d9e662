/*
 * In the editor only, holding left Shift and pressing keypad minus renders the assigned camera
 * into an offscreen texture and writes it as a numbered PNG. The file goes under the application
 * folder's screenshot path, in the chosen subfolder.
 */
using System.IO;
using ZALRAZO.Unity.XR;
using UnityEngine;

namespace ZALRAZO.Unity.UI
{
	public class KeyboardScreenshot : MonoBehaviour
	{
		public const string BASE_FOLDER = "ZALRAZO/Images/Screenshots/";

		public Camera mainCamera;
		public bool useKeyboardShortcut = true;
		public string folderName = "User";

		void Update()
		{
			if (useKeyboardShortcut)
			{
				if (Application.isEditor)
				{
					if (Input.GetKeyDown(KeyCode.KeypadMinus) && Input.GetKey(KeyCode.LeftShift))
					{
						Texture2D t2d = TakeScreenshot();
						// Encode texture into PNG
						string dest = Path.Combine(XREnvironment.appExePath, BASE_FOLDER);
						dest = Path.Combine(dest, folderName);
						if (!Directory.Exists(dest))
							Directory.CreateDirectory(dest);
						// The file index is the count of files already in the folder, so an empty
						// folder gives capture0.png and one existing file gives capture1.png.
						int count = Directory.GetFiles(dest).Length;
						string path = Path.Combine(dest, "capture" + (count) + ".png");
						File.WriteAllBytes(path, t2d.EncodeToPNG());
					}


				}
			}
		}

		public Texture2D TakeScreenshot()
		{
			// Prepare RenderTexture 'rt'
			int w = mainCamera.pixelWidth;
			int h = mainCamera.pixelHeight;
			RenderTexture rt = new RenderTexture(w, h, 32);
			rt.antiAliasing = 8;
			// The camera draws into rt for this single Render call and is set back to a null
			// target afterwards, so normal screen rendering resumes. ReadPixels copies from
			// whichever RenderTexture is active, which is why rt is made active before the read.
			mainCamera.targetTexture = rt;
			// Prepare Capture Frame
			Texture2D t2d = new Texture2D(w, h, TextureFormat.ARGB32, false);
			// Capture Frame
			mainCamera.Render();
			// Save Readable Texture
			RenderTexture.active = rt;
			t2d.ReadPixels(new Rect(0, 0, w, h), 0, 0);
			// Release RenderTexture from camera
			mainCamera.targetTexture = null;
			RenderTexture.active = null;
			rt.Release();
			return t2d;
		}

	}
}
