/*
 * Pop-up card that shows a serialization header's creation and edit authors, their dates and the
 * version next to a given transform, then animates itself with DOTween. Each Show stops any
 * running sequence, moves and rotates the card onto newParent, fills the texts and starts a new
 * sequence. The card scales up to full size, stays for a while and then shrinks to zero. When the
 * sequence ends, the card is parented back to the parent recorded in _td.
 */
using System.Globalization;
using DG.Tweening;
using ZALRAZO.Unity.Serialization;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.Activity.UI {
	public class UIFileInfo : MonoBehaviour, IGameObject {
		[SerializeField] private Text _creationAuthor;
		[SerializeField] private Text _creationDate;
		[SerializeField] private Text _editAuthor;
		[SerializeField] private Text _editDate;
		[SerializeField] private Text _version;

		private Sequence _currentSequence;
		private TransformData _td;

		public void Show(SerializationHeader header, Transform newParent) {
			gameObject.SetActive(true);

			transform.SetAsLastSibling();

			_td = new TransformData(transform);
			if (_currentSequence != null) {
				// Kill without the complete flag does not run OnComplete, so the earlier sequence
				// never restores the parent; the new sequence does that.
				_currentSequence.Kill();
			}

			// The card is placed at newParent's position, then shifted along x by half its own
			// width.
			transform.position = newParent.position;

			(transform as RectTransform).anchoredPosition += new Vector2(
				(transform as RectTransform).sizeDelta.x / 2, 0);

			transform.rotation = newParent.rotation;

			_creationAuthor.text    = header.creationAuthor;
			// Dates use the French culture's full date and time pattern F.
			_creationDate.text      = header.creationTime.ToString("F", new CultureInfo("fr-FR"));
			_editAuthor.text        = header.lastAuthor;
			_editDate.text          = header.lastEditTime.ToString("F", new CultureInfo("fr-FR"));
			_version.text           = string.Format("<i>Version: {0}</i>", header.version);

			Sequence sequence = DOTween.Sequence();
			sequence.Append(transform.DOScale(Vector3.one, 1));
			sequence.AppendInterval(5);
			// Timeline: scale up from 0 to 1 s, hold from 1 to 6 s, and the scale-down inserted at
			// 6 s runs until 8 s.
			sequence.Insert(6, transform.DOScale(Vector3.zero, 2));
			sequence.OnComplete(() => {
				_currentSequence = null;
				transform.SetParent(_td.parent);
			});
			_currentSequence = sequence;
		}

		#region Interface

		Transform IGameObject.transform => transform;
		GameObject IGameObject.gameObject => gameObject;
		bool IGameObject.enabled {
			get { return enabled; }
			set { enabled = value; }
		}

		#endregion
	}
}
