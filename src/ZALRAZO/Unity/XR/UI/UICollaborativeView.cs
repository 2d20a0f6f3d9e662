/*
 * Drives a Unity UI panel that shows per-frame timing statistics, toggles a modal overlay and fits
 * a collaborative camera to the active user. Each Update feeds unscaled frame times into a
 * Statistics object and writes the text for whichever of five display modes is selected. Clicking
 * the Button above the stats text cycles that mode. The overlay is active whenever the forced flag
 * is set or the UIBase modal count is above zero; that count arrives through a static event
 * subscribed in Start and removed in OnDestroy. Public handlers wired from buttons take
 * screenshots, switch the collaborative view and pass quit, restart and folder requests to
 * NotifyManager.
 */
using ZALRAZO.Unity.Framerate;
using ZALRAZO.Utils.IO;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.UI
{
	public class UICollaborativeView : MonoBehaviour
	{
		/// <summary>
		/// Overlay whose active state UpdateModalState recomputes from modalForce and the latest
		/// modal count.
		/// </summary>
		public UnityEngine.GameObject modal;

		public UnityEngine.UI.Text stats;

		public UIPicturingAnimation fxPicture;

		public UIController caveControllers;

		readonly ZALRAZO.Unity.Framerate.Statistics statistics = new ZALRAZO.Unity.Framerate.Statistics();

		/// <summary>
		/// The setter reapplies the overlay state at once, so forcing it on or off doesn't wait for
		/// the next modal count event.
		/// </summary>
		public bool modalForce
		{
			get
			{
				return _modalForce;

			}
			set
			{
				_modalForce = value;
				
				UpdateModalState();
			}
		}

		public ZALRAZO.Unity.UI.UIScreen collaborativeScreen
		{
			get { return _collaborativeScreen; }
		}

		/// <summary>
		/// Last value received from UIBase.OnModalCountChange; it starts at zero, so until the
		/// first event only modalForce decides the overlay.
		/// </summary>
		int _modalCount;

		bool _modalForce;

		CollaborativeUser collaborativeUser;

		ZALRAZO.Unity.UI.UIScreen _collaborativeScreen;

		/// <summary>
		/// Defaults to FPS, the first enum member, so the panel starts by showing the framerate.
		/// </summary>
		UICollaborativeView.StatisticView statisticView;

		private int screenshotCounter;

		private enum StatisticView
		{
			FPS,
			RenderingTime,
			Time,
			All,
			None
		}

		private void Start()
		{
			collaborativeUser = CollaborativeUser.instance;

			_collaborativeScreen = GetComponent<ZALRAZO.Unity.UI.UIScreen>();

			fxPicture.gameObject.SetActive(false);

			// The listener sits on the Button found among the stats Text's parents, so clicking
			// the whole stats widget steps the display mode.
			stats.GetComponentInParent<UnityEngine.UI.Button>().onClick.AddListener(delegate ()
			{
				this.SwitchStatisticView();
			});

			// The event is static, so it must be paired with the removal in OnDestroy or it would
			// keep calling into a destroyed component.
			ZALRAZO.Unity.UI.UIBase.OnModalCountChange += ModalCountChange;
		}

		void OnDestroy()
		{
			ZALRAZO.Unity.UI.UIBase.OnModalCountChange -= ModalCountChange;
		}

		private void ModalCountChange(int modalCount)
		{
			_modalCount = modalCount;

			UpdateModalState();
		}

		private void UpdateModalState()
		{
			// Example: modalForce false with two open modals gives true; the overlay hides only
			// when modalForce is false and the count is 0.
			modal.SetActive(modalForce || _modalCount > 0);
		}

		private void Update()
		{
			// Unscaled times keep the readout independent of Time.timeScale.
			statistics.Update(Time.unscaledTime, Time.unscaledDeltaTime, Time.timeSinceLevelLoad);

			switch (this.statisticView)
			{
				case UICollaborativeView.StatisticView.Time:
					this.stats.text = this.statistics.elapsedTimeAsText;
					this.stats.resizeTextForBestFit = false;
					break;
				case UICollaborativeView.StatisticView.FPS:
					this.stats.text = this.statistics.framerateAsColoredText;
					this.stats.resizeTextForBestFit = false;
					break;
				case UICollaborativeView.StatisticView.RenderingTime:
					this.stats.text = this.statistics.renderingTimeAsText;
					this.stats.resizeTextForBestFit = false;
					break;
				case UICollaborativeView.StatisticView.All:
					// Combines all three texts; {1,7} and {2,8} right-align the second line's
					// fields to widths 7 and 8. Best-fit resizing is turned on because this is the
					// only two-line mode.
					this.stats.text = string.Format("{0}\n{1,7} {2,8}", this.statistics.elapsedTimeAsText, this.statistics.renderingTimeAsText, this.statistics.framerateAsColoredText);
					this.stats.resizeTextForBestFit = true;
					break;
				case UICollaborativeView.StatisticView.None:
					this.stats.text = string.Empty;
					break;
			}

			if (NotifyManager.isActiveUserAssigned)
			{
				// In the editor with a RiftUser, depth 50 makes the collaborative camera render
				// after lower-depth cameras, so it draws on top.
				if (NotifyManager.instance.activeUser is RiftUser && Application.isEditor && collaborativeUser && collaborativeUser.mainCamera.enabled)
				{
					collaborativeUser.mainCamera.depth = 50f;
				}

				if (NotifyManager.instance.activeUser is CaveUser)
				{
					caveControllers.gameObject.SetActive(true);

					CaveUser caveUser = NotifyManager.instance.activeUser as CaveUser;

					if (caveUser.isActiveAndEnabled)
					{
						// Only the screen count and the 1-based screen index are used; the
						// returned flag decides whether the collaborative user object is shown.
						bool showCollaborativeScreen = caveUser.GetCollaborativeScreenSettings(out _, out int screens, out _, out int screen);

						if (collaborativeUser && collaborativeUser.mainCamera.enabled)
						{
							collaborativeUser.gameObject.SetActive(showCollaborativeScreen);

							var rect = collaborativeUser.mainCamera.rect;
							// Splits the viewport into equal horizontal slices: with screens = 4
							// and screen = 2, x = 0.25 and width = 0.25, so the camera draws into
							// the second quarter.
							rect.x = (screen-1) * (1f / screens);
							rect.width = (1f / screens);
							rect.height = 1f;

							collaborativeUser.mainCamera.rect = rect;

							if (Application.isEditor)
							{
								collaborativeUser.mainCamera.depth = 50f;
							}
						}
					}
				}
				else
				{
					caveControllers.gameObject.SetActive(false);
				}
			}
		}

		public void OnScreenshot()
		{
			// The counter is incremented before use, so names run image_0001, image_0002 and so
			// on; D4 pads to four digits, and larger counts just get longer.
			this.screenshotCounter++;
			string text = "image";
			text = string.Format("{0}_{1:D4}", text, screenshotCounter);
			collaborativeUser.Screenshot(NotifyManager.instance.activeUser.GetSessionPath(true), text);
			fxPicture.ScreenshotFX();
		}

		public void OnStartVideoPlaying()
		{
		
		}

		public void OnPauseVideoPlaying()
		{
		
		}

		public void OnStopVideoPlaying()
		{
		
		}

		/// <summary>
		/// These handlers only set CollaborativeUser.view and rely on Start having assigned
		/// collaborativeUser.
		/// </summary>
		public void DisableView()
		{
			this.collaborativeUser.view = CollaborativeUser.View.disabled;
		}

		public void UserViewAsFPS()
		{
			this.collaborativeUser.view = CollaborativeUser.View.userFPS;
		}

		public void UserViewAsTPS()
		{
			this.collaborativeUser.view = CollaborativeUser.View.userTPS;
		}

		public void CollaborativeViewAsFPS()
		{
			this.collaborativeUser.view = CollaborativeUser.View.collaborativeFPS;
		}

		public void CollaborativeViewAsCAO()
		{
			this.collaborativeUser.view = CollaborativeUser.View.collaborativeCAO;
		}

		public void CollaborativeViewAsTOP()
		{
			this.collaborativeUser.view = CollaborativeUser.View.collaborativeTOP;
		}

		/// <summary>
		/// Steps FPS, RenderingTime, Time, All, None, then back to FPS, one step per click.
		/// </summary>
		private void SwitchStatisticView()
		{
			switch (this.statisticView)
			{
				case UICollaborativeView.StatisticView.FPS:
					this.statisticView = UICollaborativeView.StatisticView.RenderingTime;
					break;
				case UICollaborativeView.StatisticView.RenderingTime:
					this.statisticView = UICollaborativeView.StatisticView.Time;
					break;
				case UICollaborativeView.StatisticView.Time:
					this.statisticView = UICollaborativeView.StatisticView.All;
					break;
				case UICollaborativeView.StatisticView.All:
					this.statisticView = UICollaborativeView.StatisticView.None;
					break;
				case UICollaborativeView.StatisticView.None:
					this.statisticView = UICollaborativeView.StatisticView.FPS;
					break;
			}
		}

		public void OpenReplayFolder()
		{
			// Uses the static NotifyManager.sessionPath, whereas OnScreenshot asks the active user
			// for its session path.
			PathEx.Open(NotifyManager.sessionPath);
		}

		public void Quit()
		{
			NotifyManager.instance.Quit();
		}

		public void Restart()
		{
			NotifyManager.instance.Restart();
		}
	}
}
