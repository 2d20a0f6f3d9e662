/*
 * Row of step markers built from a prefab. New markers are created only when more steps are
 * needed; otherwise the surplus markers are hidden and kept for reuse. Each new marker's button
 * calls the given IntEvent with its own index. After a build, the layout is rebuilt, the
 * connecting line is sized from the first marker, and the selection overlay moves to that marker.
 * GoToStep moves the overlay to another marker.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity {
	public class UITimeline : MonoBehaviour {
		[SerializeField] private Transform _selectedOverlay;
		[SerializeField] private RectTransform _line;
		[SerializeField] private GameObject _elementPrefab;

		private List<GameObject> _elements;

		/// <summary>
		/// Init must run before BuildTimeLine, because it creates the marker list.
		/// </summary>
		public void Init() {
			_elements = new List<GameObject>();
		}

		public void BuildTimeLine(int steps, IntEvent clickEvent) {
			if (steps > _elements.Count) {
				for (int i = 0; i < _elements.Count; i++) {
					_elements[i].SetActive(true);
				}

				for (int i = _elements.Count; i < steps; i++) {
					GameObject go = Instantiate<GameObject>(_elementPrefab);
					go.transform.SetParent(transform);
					go.transform.localRotation = Quaternion.identity;
					go.transform.localScale = Vector3.one;
					go.transform.localPosition = Vector3.zero;

					// We need to duplicate the reference so that events are correct ...
					Button clickButton = go.GetComponent<Button>();
					clickButton.onClick = new Button.ButtonClickedEvent();
					int j = i;
					// Each marker keeps the clickEvent of the build that created it; a reused
					// marker is not rebound when a later call passes a different event.
					clickButton.onClick.AddListener(() => clickEvent.Invoke(j));

					_elements.Add(go);
				}
			}
			else {
				// With 5 existing markers and steps 3, markers 3 and 4 are hidden and markers 0 to
				// 2 are shown.
				for (int i = steps; i < _elements.Count; i++) {
					_elements[i].SetActive(false);
				}

				for (int i = 0; i < steps; i++) {
					_elements[i].SetActive(true);
				}
			}

			if (_elements.Count > 0) {
				// The layout is rebuilt first, so the first marker's position read below is up to
				// date.
				LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
				float position = (_elements[0].transform as RectTransform).anchoredPosition.x;
				// Line width is minus twice the first marker's x: a marker at x -150 gives a width
				// of 300.
				_line.sizeDelta = new Vector2(-position * 2, _line.sizeDelta.y);

				_selectedOverlay.transform.position = _elements[0].transform.position;
			}
		}

		public void GoToStep(int stepID) {
			// There is no bounds check; stepID must be an index of a built marker.
			_selectedOverlay.transform.position = _elements[stepID].transform.position;
		}
	}
}
