/*
 * Scene-wide tablet helper reached through the static instance. It lazily builds one tooltip per
 * hand from the pooled "Tooltip" prefab and shows or hides them on request. It also supplies a
 * lazily fetched "TABLET" logger.
 */
namespace ZALRAZO.Unity.XR.Tablet
{
	using ZALRAZO.Utils;
	using ZALRAZO.Utils.Log;
	using System.Diagnostics;
	using UnityEngine;
	using ILogger = ZALRAZO.Utils.Log.ILogger;

	/// <summary>
	/// Tablet settings.
	/// Creates the left and right tooltips.
	/// At runtime, if this object is the tablet manager, it disables the interactive canvas and box collider of its tablet.
	/// </summary>
	public class TabletSettings : MonoBehaviour
	{
		public static TabletSettings instance = null;

		private ITooltip _tooltipLeft;
		private ITooltip _tooltipRight;
		public DeviceTablet tablet;
		public bool isTabletManager = true;

		private static ILogger _logger;

		void Awake()
		{
			// The first instance to wake wins. Any later one destroys its whole GameObject
			// immediately.
			if (instance == null)
			{
				instance = this;
			}
			else
			{
				DestroyImmediate(this.gameObject);
			}
		}

		void Start()
		{
			if (_tooltipLeft == null || _tooltipRight == null)
			{
				CreateTooltips();
			}
			
			if(isTabletManager && tablet != null)
			{
				// The canvas and its collider are expected on the tablet's second child (index 1).
				var interactiveCanvas = tablet.transform.GetChild(1).GetComponent<InteractiveCanvas>();
				interactiveCanvas.active = false;
				tablet.transform.GetChild(1).GetComponent<BoxCollider>().enabled = false;
			}
		}

		private void CreateTooltips()
		{
			// If the pool has no "Tooltip" prefab, both tooltips stay null and GetTooltip returns
			// null.
			GameObject gTooltipPrefab = Pool<GameObject>.Get("Tooltip");
			if (gTooltipPrefab != null)
			{
				if (_tooltipLeft == null)
				{
					_tooltipLeft = Instantiate(gTooltipPrefab).GetComponent<ITooltip>();
					_tooltipLeft.transform.name = "__DYNAMIC_Tablet_TooltipLEFT";
					_tooltipLeft.transform.SetParent(transform);
					_tooltipLeft.transform.localPosition = Vector3.zero;
					_tooltipLeft.transform.localRotation = Quaternion.identity;
				}

				if (_tooltipRight == null)
				{
					_tooltipRight = Instantiate(gTooltipPrefab).GetComponent<ITooltip>();
					_tooltipRight.transform.name = "__DYNAMIC_Tablet_TooltipRIGHT";
					_tooltipRight.transform.SetParent(transform);
					_tooltipRight.transform.localPosition = Vector3.zero;
					_tooltipRight.transform.localRotation = Quaternion.identity;
				}
			}
		}

		public ITooltip GetTooltip(Side side)
		{
			ITooltip tooltip = null;

			switch (side)
			{
				case Side.Left:
					tooltip = _tooltipLeft;
					break;
				case Side.Right:
					tooltip = _tooltipRight;
					break;
			}

			// A missing tooltip is rebuilt on demand, so tooltips removed after Start are
			// recreated.
			if (tooltip == null)
			{
				CreateTooltips();

				if (side == Side.Left)
				{
					tooltip = _tooltipLeft;
				}
				else if (side == Side.Right)
				{
					tooltip = _tooltipRight;
				}
			}
			
			return tooltip;
		}

		public void SetTooltipText(string text, Side side, bool delayed = true)
		{
			ITooltip tooltip = this.GetTooltip(side);
			tooltip.text = text;
			// Text of zero or one character is stored but does not open the tooltip, and an
			// already enabled tooltip is not shown again.
			if ((tooltip.text.Length > 1) && !tooltip.enabled)
			{
				tooltip.Show(delayed);
			}
		}
		
		public void SetTooltipText(string text, Vector3 position, Side side, bool delayed = true)
		{
			ITooltip tooltip = this.GetTooltip(side);
			// The anchor is moved before the text is set, so a newly shown tooltip appears at the
			// new position.
			tooltip.anchor.position = position;
			this.SetTooltipText(text, side, delayed);
		}

		public void HideTooltip(Side side, bool delayed = true)
		{
			ITooltip tooltip = this.GetTooltip(side);
			if (tooltip != null)
			{
				tooltip.Hide(delayed);
			}
		}

		public void HideTooltips(bool delayed = true)
		{
			ITooltip tooltip;

			tooltip = this.GetTooltip(Side.Left);
			if (tooltip != null)
			{
				tooltip.Hide(delayed);
			}

			tooltip = this.GetTooltip(Side.Right);
			if (tooltip != null)
			{
				tooltip.Hide(delayed);
			}
		}

		#region logging

		public static ILogger logger
		{
			get
			{
				if (_logger == null)
				{
					// When no ILogging implementation is registered this returns null, and the
					// lookup is retried on the next access.
					var log = Implementator.Get<ILogging>();
					if (log != null)
					{
						_logger = log.Get("UnityLogger", "TABLET");
					}
				}
				return _logger;
			}
		}

		[Conditional("DEBUG_TABLET")]
		protected static void Log(string format, params object[] paramList) 
		{
			logger.Info (format, paramList);
		}

		[Conditional("DEBUG_TABLET")]
		public static void LogWarning(string format, params object[] paramList) 
		{
			logger.Warn (format, paramList);
		}

		[Conditional("DEBUG_TABLET")]
		public static void LogError(string format, params object[] paramList) 
		{
			logger.Error (format, paramList);
		}

		#endregion
	}
}
