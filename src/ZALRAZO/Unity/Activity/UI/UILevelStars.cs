/*
 * Star rating control: pressing star n, or setting level to n, sets the level to n and shows check
 * markers on stars 1 to n only. Init must run first, since it builds the marker array from each
 * star's first child.
 */
using ZALRAZO.Unity.XR.Tablet;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.Activity.UI
{
	public class UILevelStars : MonoBehaviour 
	{
		public UIAdvancedButton[] stars;
		GameObject[] _checks;
		bool[] _states;

		int _level;
		public int level
		{
			get { return _level; }
			set 
			{
				// Out-of-range values fall back to level 1, e.g. with 3 stars, setting 0 or 5
				// leaves only the first star checked.
				if (value > 0 && value <= stars.Length)
				{
					OnPointerDown(value - 1);
				}
				else
				{
					OnPointerDown(0);
				}
			}
		}

		public void Init()
		{
			_checks = new GameObject[stars.Length];
			for(int i = 0; i < stars.Length; ++i)
			{
				int j = i;
				stars[i].OnDown += delegate { OnPointerDown(j); };
				_checks[i] = stars[i].transform.GetChild(0).gameObject;
			}
		}

		void OnPointerDown(int index)
		{
			_level = index + 1;

			for(int i = 0; i <= index; ++i)
			{
				_checks[i].SetActive(true);
			}

			for(int i = index + 1; i < stars.Length; ++i)
			{
				_checks[i].SetActive(false);
			}
		}
	}

}
