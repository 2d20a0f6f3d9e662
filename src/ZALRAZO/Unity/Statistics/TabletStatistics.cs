/*
 * Records which tablet UI elements each hand presses and writes them out as JSON. A
 * TabletBehaviour creates one instance per activity. Its owner calls Process each frame. For each
 * side, Process clears the last-press memory when the GAME button is released, then inspects that
 * hand's WorldEventData. A press on a pressable element is stored as a correct click, and a press
 * on anything else under the tablet raycaster is stored as a miss. Each click goes into two
 * dictionaries keyed by time: an interval set that ConsumeDataAsJSONNode empties, and a
 * whole-activity set that GetAllDataAsJSONNode reports.
 */
using ZALRAZO.Unity;
using ZALRAZO.Unity.EventSystems;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Tablet;
using ZALRAZO.Utils;
using ZALRAZO.Utils.JSON;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.Statistics
{
	/// <summary>
	/// One captured click. The constructor fills every string with empty and frame with -1, so an
	/// entry never filled by GetElementDetails shows frame -1.
	/// </summary>
	internal struct TabletData
	{
		private Side _side;
		public string clickedObjectName;
		public string clickedObjectHash;
		public string selectableType;
		public string uiParentApplicationType;
		public string currentApplication;

		public int frame;


		public TabletData(Side side) : this()
		{
			_side = side;
			clickedObjectName = string.Empty;
			clickedObjectHash = string.Empty;
			selectableType = string.Empty;
			uiParentApplicationType = string.Empty;
			currentApplication = string.Empty;

			frame = -1;
		}

		public Side side
		{
			get
			{
				return _side;
			}
		}

		/// <summary>
		/// Writes one entry. The time comes from the caller, usually the dictionary key minus an
		/// offset, and the side is written as the enum's name.
		/// </summary>
		public void GetDataNode(JSONNode parentNode, float time)
		{
			JSONNode node = parentNode["entry"].AsObject;
			node["time"].AsFloat = time;
			node["frame"].AsInt = frame;

			node["side"] = side.ToString();
			node["objectName"] = clickedObjectName;
			node["objectHash"] = clickedObjectHash;
			node["selectableType"] = selectableType;
			node["uiParentApplicationType"] = uiParentApplicationType;
			node["currentApplication"] = currentApplication;
		}
	}

	public class TabletStatistics
	{
		/// <summary>
		/// Written to the "version" field by GetAllDataAsJSONNode so readers can tell this output
		/// layout apart.
		/// </summary>
		public const int VERSION = 2;


		private UITablet _uiTablet;

		/// <summary>
		/// Last object pressed per hand. A held press is counted once, and another click counts
		/// only when the pressed object changes or this is reset to null.
		/// </summary>
		private GameObject _leftLastPress;
		private GameObject _rightLastPress;
		private GameObject _leftLastRawPress;
		private GameObject _rightLastRawPress;
		private WorldRaycaster _tabletRaycaster;
		

		/// <summary>
		/// The interval dictionaries are replaced on every consume, while the _all dictionaries
		/// keep growing for the life of this instance.
		/// </summary>
		Dictionary<float, TabletData> _correctClicks;
		Dictionary<float, TabletData> _allCorrectClicks;
		Dictionary<float, TabletData> _missClicks;
		Dictionary<float, TabletData> _allMissClicks;
		
		/// <summary>
		/// When true, a correct click sends a pulse to the pressing controller, but only if the
		/// active user is a ViveUser.
		/// </summary>
		public bool hapticFeedback = true;


		public TabletStatistics(UITablet ui)
		{
			this._uiTablet = ui;
			// ProcessEvent compares each event's raycast module against this, so only pointers
			// hitting the tablet are recorded.
			this._tabletRaycaster = ui.GetComponentInParent<WorldRaycaster>();
			
			this._correctClicks = new Dictionary<float, TabletData>();
			this._allCorrectClicks = new Dictionary<float, TabletData>();

			this._missClicks = new Dictionary<float, TabletData>();
			this._allMissClicks = new Dictionary<float, TabletData>();
		}

		public void Process()
		{
			// Resets run before event checks, so a press in the same frame as a GAME release can
			// be counted again on the same object.
			this.CheckCleanCache(Side.Left);
			this.CheckCleanCache(Side.Right);

			this.ProcessEvent (Side.Left, this._uiTablet.worldEventDatas[_uiTablet.leftInputId], ref _leftLastPress, ref _leftLastRawPress);
			this.ProcessEvent (Side.Right, this._uiTablet.worldEventDatas[_uiTablet.rightInputId], ref _rightLastPress, ref _rightLastRawPress);
		}

		private void ProcessEvent(Side side, WorldEventData eventData, ref GameObject lastPressed, ref GameObject lastRawPressed)
		{
			// Events whose current raycast came from any other raycaster are ignored, along with
			// their presses.
			if (eventData.pointerCurrentRaycast.module == this._tabletRaycaster)
			{
				this.CheckEvents(side, eventData.pointerPress, ref lastPressed, eventData.rawPointerPress, ref lastRawPressed);
			}
		}

		private void CheckEvents(Side side, GameObject pressed, ref GameObject lastPressed, GameObject rawPressed, ref GameObject lastRawPressed)
		{
			// Both hands are checked in the same frame: the right hand's key is 10 ms later so two presses in one frame don't share a key.
			float time = side == Side.Right ? Time.time + 0.01f : Time.time;
			// pointerPress is set only when the press found a handler, so it separates correct
			// clicks from misses that only have rawPointerPress. Each call adds at most one entry
			// to one pair of dictionaries.
			if (pressed != null)
			{
				if (pressed != lastPressed)
				{
					lastPressed = pressed;
					if (lastPressed)
					{
						if (this.hapticFeedback && NotifyManager.instance.activeUser is ViveUser)
						{
							var steamVrWrapper = NotifyManager.instance.activeUser.transform.GetComponent<ISteamVR_Wrapper>();
							// The controller index is chosen per side; the haptic call passes 500
							// to the wrapper.
							int index = steamVrWrapper.right;
							if (side == Side.Left)
							{
								index = steamVrWrapper.left;
							}
							steamVrWrapper.HapticFeedback(index, 500);
						}

						TabletData data = this.GetElementDetails(side, lastPressed);

						this._correctClicks.Add(time, data);
						this._allCorrectClicks.Add(time, data);
					}
				}
			}
			else // pointerPress == null
			{
				if (rawPressed != lastRawPressed)
				{
					lastRawPressed = rawPressed;
					if (lastRawPressed)
					{
						TabletData data = this.GetElementDetails(side, lastRawPressed);

						this._missClicks.Add(time, data);
						this._allMissClicks.Add(time, data);
					}
				}
			}
		}

		private void CheckCleanCache(Side side)
		{
            // The caches are cleared only when the user, that side's device and its input all
            // exist and GAME appears in buttonUp this frame.
            if (!NotifyManager.instance.activeUser.IsDestroyed()
                && !NotifyManager.instance.activeUser.GetDevice(side).IsDestroyed()
                && NotifyManager.instance.activeUser.GetDevice(side).input != null 
				&& NotifyManager.instance.activeUser.GetDevice(side).input.buttonUp.Contains(ButtonID.GAME))
			{
				switch(side)
				{
				case Side.Left:
					this._leftLastPress = null;
					this._leftLastRawPress = null;
					break;
				case Side.Right:
					this._rightLastPress = null;
					this._rightLastRawPress = null;
					break;
				}
			}
		}

		private TabletData GetElementDetails(Side side, GameObject click)
		{
			TabletData result = new TabletData(side);
			result.clickedObjectName = click.name;
			// "X8" gives eight uppercase hex digits, so the same object keeps the same hash across
			// clicks within a run.
			result.clickedObjectHash = click.GetHashCode().ToString("X8");
			result.frame = Time.frameCount;

			Selectable s = click.GetComponent<Selectable>();
			// A UIApplication ancestor takes priority; a UIPopup ancestor is checked only when
			// there is none.
			UIApplication a = click.GetComponentInParent<UIApplication>();
			if (!this._uiTablet.currentApplication.IsDestroyed())
			{
				result.currentApplication = this._uiTablet.currentApplication.GetType().Name;
			}
			else
			{
				// Fixed markers ("no_application", "null", "POPUP:" prefix) stand in for missing
				// components so every field is a non-empty string.
				result.currentApplication = "no_application";
			}

			if (s != null)
			{
				result.selectableType = s.GetType().Name;
			}
			else
			{
				result.selectableType = "null";
			}

			if (a != null)
			{
				result.uiParentApplicationType = a.GetType().Name;
			}
			else
			{
				UIPopup uiPopup = click.GetComponentInParent<UIPopup>();
				if(!uiPopup.IsDestroyed())
				{
					result.uiParentApplicationType = string.Format("POPUP:{0}", uiPopup.GetType().Name);
				}
				else
				{
					result.uiParentApplicationType = "null";
				}
			}
			return result;
		}
		
		/// <summary>
		/// Reports only clicks since the previous consume, then starts fresh interval dictionaries
		/// and clears all four last-press fields. The next press counts even on the same object.
		/// The _all dictionaries keep their entries.
		/// </summary>
		public JSONNode ConsumeDataAsJSONNode(float timeOffset = 0)
		{
			var result = new JSONClass();

			result["correctCount"].AsInt = this._correctClicks.Count;
			result["missCount"].AsInt = this._missClicks.Count;

			var correctNodes = result["correct"].AsArray;
			foreach (var data in this._correctClicks)
			{
				data.Value.GetDataNode(correctNodes, data.Key - timeOffset);
			}

			var missNodes = result["miss"].AsArray;
			foreach (var data in this._missClicks)
			{
				data.Value.GetDataNode(missNodes, data.Key - timeOffset);
			}

			this._correctClicks = new Dictionary<float, TabletData>();
			this._missClicks = new Dictionary<float, TabletData>();

			this._leftLastPress = null;
			this._leftLastRawPress = null;
			this._rightLastPress = null;
			this._rightLastRawPress = null;

			return result;
		}

		/// <summary>
		/// Adds a "tablet" object to rootNode with whole-activity counts and percentages; e.g. 3
		/// correct and 1 miss give ratios 75 and 25.
		/// </summary>
		public JSONNode GetAllDataAsJSONNode(JSONNode rootNode, float timeOffset = 0)
		{
			var node = rootNode["tablet"].AsObject;

			node["version"].AsInt = VERSION;

			var allClicks = this._allCorrectClicks.Count + this._allMissClicks.Count;
			node["totalEntries"].AsInt = allClicks;

			node["correctCount"].AsInt = this._allCorrectClicks.Count;
			node["correctRatio"].AsFloat = (this._allCorrectClicks.Count / (float)allClicks) * 100.0f;
			node["missCount"].AsInt = this._allMissClicks.Count;
			node["missRatio"].AsFloat = (this._allMissClicks.Count / (float)allClicks) * 100.0f;

			var correctClicks = node["correct"].AsArray;
			foreach (var click in this._allCorrectClicks)
			{
				click.Value.GetDataNode(correctClicks, click.Key - timeOffset);
			}

			var missClicks = node["miss"].AsArray;
			
			foreach (var click in this._allMissClicks)
			{
				click.Value.GetDataNode(missClicks, click.Key - timeOffset);
			}

			return node;
		}


		private void CreateJSONNode(JSONNode parentNode, float time, string value, float timeOffset)
		{
			JSONNode node = parentNode["entry"].AsObject;
			node["time"].AsFloat = time - timeOffset;
			node["formattedTime"] = GetTimeFromFloat(time - timeOffset);
			node["value"] = value;
		}

		/// <summary>
		/// Truncates to whole seconds; 75.9 gives minutes 1, seconds 15, "1 minutes 15 secondes",
		/// and 59.9 gives "59 secondes".
		/// </summary>
		public static string GetTimeFromFloat(float time)
		{
			if (time < 60)
			{
				return string.Format("{0} secondes", (int)time);
			}
			else
			{
				int minutes = (int)time / 60;
				int seconds = (int)time - (60 * minutes);

				return string.Format("{0} minutes {1} secondes", minutes, seconds);
			}
		}
	}
}
