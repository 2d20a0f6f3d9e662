/*
 * Moves the SRDebugger overlay's canvases onto a dedicated orthographic camera that draws only the
 * UI layer, and turns that camera on only while the debug panel or docked console is visible.
 * Start finds the SRDebugger root, builds the camera under it and converts the canvases present at
 * that moment. Update then polls for the panel and pinned containers, which may appear later, and
 * converts their canvases when child counts change. While the camera is on, it copies the
 * collaborative user's main camera viewport. With no SRDebugger object the component disables
 * itself.
 */
using UnityEngine;

using ZALRAZO.Unity;

namespace ZALRAZO.Unity.XR
{
	public class SRDebuggerCamera : MonoBehaviour
	{
		const string PANEL_PARENT_NAME = "Panel";
		const string PINNED_PARENT_NAME = "_S_IPinnedUIService";
		const string CAMERA_NAME = "_S_Camera";
		const string DOCK_CONSOLE_NAME = "SR_DockConsole";

		Transform srDebuggerRoot;
		Camera screenCamera;
		
		Transform panel;
		Canvas panelCanvas;
		CanvasGroup panelCanvasGroup;
		
		Transform pinned;
		Transform console;
		
		/// <summary>
		/// Recorded child counts; a difference from the live count means children changed and
		/// triggers a re-scan.
		/// </summary>
		int rootChildCount = 0;
		int pinnedChildCount = 0;
		
		const int DEFAULT_UI_LAYER = 5;

		/// <summary>
		/// Logs the canvas path with " ▶ " between names, then renders the canvas in screen space
		/// through screenCamera.
		/// </summary>
		void SetCanvasToScreenCamera( Canvas canvas )
		{
			Debug.Log( canvas.gameObject.Path(" ▶ ") );

			canvas.renderMode = RenderMode.ScreenSpaceCamera;
			canvas.worldCamera = screenCamera;
			canvas.pixelPerfect = false;
		}

		void Start()
		{
			// All SR Debugger elements will be put on layer 5, this is the main UI layer
			GameObject srdebuggerGameObject = GameObject.Find("SRDebugger");
			if (srdebuggerGameObject != null)
			{
				srDebuggerRoot = srdebuggerGameObject.transform;
				// Counted before the camera child is added, so the live count is one higher
				// afterwards and the first Update searches for the panel.
				rootChildCount = srDebuggerRoot.transform.childCount;
				
				GameObject cameraGameObject = new GameObject();
				cameraGameObject.name = CAMERA_NAME;
				cameraGameObject.transform.parent = srDebuggerRoot.transform;
				cameraGameObject.transform.position = Vector3.zero;
				cameraGameObject.transform.rotation = Quaternion.identity;
				screenCamera = cameraGameObject.AddComponent<Camera>();
				// The camera starts disabled; UpdateCameraState turns it on when something is
				// visible.
				screenCamera.enabled = false;
				// Clearing nothing draws over what earlier cameras rendered, and depth 200 orders
				// it after cameras with lower depth; the mask 1 << 5 = 32 selects only layer 5.
				screenCamera.clearFlags = CameraClearFlags.Nothing;
				screenCamera.cullingMask = 1 << DEFAULT_UI_LAYER;
				screenCamera.depth = 200f;
				screenCamera.orthographic = true;
				// The 1-unit slice around distance 100 matches the default plane distance of
				// Screen Space Camera canvases.
				screenCamera.nearClipPlane = 99.5f;
				screenCamera.farClipPlane = 100.5f;
				screenCamera.stereoTargetEye = StereoTargetEyeMask.None;
				
				Canvas[] canvases = srDebuggerRoot.GetComponentsInChildren<Canvas>();
				foreach( Canvas canvas in canvases )
				{
					SetCanvasToScreenCamera(canvas);
				}
			}
			else
			{
				// SRDebugger is not running
				this.enabled = false;
			}
		}
		
		void Update()
		{
			if( srDebuggerRoot != null )
			{
				AssignPanelVariables();
				AssignPinnedVariables();
				
				UpdateCameraState();

				if( screenCamera.enabled && CollaborativeUser.instance != null )
				{
					screenCamera.rect = CollaborativeUser.instance.mainCamera.rect;
				}
			}
		}

		private void AssignPanelVariables()
		{
			// The search runs only while the panel is unknown and the root's child count has
			// changed; the count is updated only once the panel is found.
			if( panel == null && srDebuggerRoot.childCount != rootChildCount )
			{
				panel = srDebuggerRoot.Find(PANEL_PARENT_NAME);

				if( panel )
				{
					rootChildCount = srDebuggerRoot.childCount;
					
					Canvas[] canvases = panel.GetComponentsInChildren<Canvas>();
					foreach( Canvas canvas in canvases )
					{
						// The first canvas found becomes panelCanvas, and its CanvasGroup alpha
						// decides whether the panel counts as visible.
						if( panelCanvas == null )
						{
							panelCanvas = canvas;
						}
						
						SetCanvasToScreenCamera(canvas);
					}
					panelCanvasGroup = panelCanvas.GetComponent<CanvasGroup>();
				}

			}
		}
		
		private void AssignPinnedVariables()
		{
			if( pinned == null )
			{
				pinned = srDebuggerRoot.Find(PINNED_PARENT_NAME);
				if( pinned != null )
					pinnedChildCount = pinned.childCount;
			}
			
			// Re-scans whenever the pinned container's child count changes; the console is the
			// first transform named SR_DockConsole, and the search includes the container itself.
			if( pinned && pinned.childCount != pinnedChildCount )
			{
				pinnedChildCount = pinned.childCount;
				Canvas[] consoleCanvases = pinned.GetComponentsInChildren<Canvas>();
				foreach( Canvas canvas in consoleCanvases )
				{
					SetCanvasToScreenCamera(canvas);
				}
				Transform[] consoles = pinned.GetComponentsInChildren<Transform>();
				foreach( Transform console_ in consoles )
				{
					if( console_.name == DOCK_CONSOLE_NAME )
					{
						console = console_;
						break;
					}
				}
			}
		}
		
		private void UpdateCameraState()
		{
			bool doEnable = false;

			// A panel alpha above 0 wins; otherwise the docked console must be active in the
			// hierarchy.
			if( panelCanvasGroup && panelCanvasGroup.alpha > 0.0f )
			{
				doEnable = true;
			}
			else if( console && console.gameObject.activeInHierarchy )
			{
				doEnable = true;
			}
			
			if( screenCamera.enabled != doEnable )
			{
				screenCamera.enabled = doEnable;
			}
		}
	}
}
