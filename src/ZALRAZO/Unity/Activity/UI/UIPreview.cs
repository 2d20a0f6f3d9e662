/*
 * Pops a preview image, with an optional caption, at an anchor's position and rotation by tweening
 * its scale with DOTween. Show and Hide each kill the running sequence before starting a new one,
 * so one animation drives the scale at a time. _currentSequence is cleared when a sequence
 * completes.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace ZALRAZO.Unity.Activity.UI
{
    public class UIPreview : MonoBehaviour
    {
        [SerializeField]
        private Image _previewImage;
        [SerializeField]
        private GameObject _descriptionObject;
        [SerializeField]
        private Text _descriptionText;

        private Sequence _currentSequence;

        public void ShowText(string text)
        {
            if (_descriptionObject.activeInHierarchy == false)
            {
                _descriptionObject.SetActive(true);
            }

            _descriptionText.text = text;
        }

        public void HideText()
        {
            if (_descriptionObject.activeInHierarchy == true)
            {
                _descriptionObject.SetActive(false);
            }
        }

        public void Show(Sprite sprite, Transform anchor, string text = "", bool useTimer = true)
        {
            transform.position = anchor.position;
            transform.rotation = anchor.rotation;
            _previewImage.sprite = sprite;

            if (_currentSequence != null)
            {
                _currentSequence.Kill();
            }

            if(text == string.Empty)
            {
                HideText();
            }
            else
            {
                ShowText(text);
            }

            Sequence sequence = DOTween.Sequence();
            sequence.Append(transform.DOScale(Vector3.one, 0.5f));

            // With the timer, the image grows over 0.5 s and the 5 s interval ends at 5.5 s. The
            // shrink inserted at 6 s brings it to zero by 6.5 s. Without the timer, the image
            // stays until Hide.
            if(useTimer)
            {
                sequence.AppendInterval(5f);
                sequence.Insert(6f, transform.DOScale(Vector3.zero, 0.5f));
            }

            sequence.OnComplete(delegate { _currentSequence = null; });

            _currentSequence = sequence;
        }

        public void Hide()
        {
            if (_currentSequence != null)
            {
                _currentSequence.Kill();
            }

            Sequence sequence = DOTween.Sequence();
            sequence.Join(transform.DOScale(Vector3.zero, 0.5f));
            sequence.OnComplete(delegate { _currentSequence = null; });

            _currentSequence = sequence;
        }
    }
}
