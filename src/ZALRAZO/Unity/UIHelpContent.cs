/*
 * Shows a paged help panel in which each step has a title, an italic description, and either an
 * image or a video. Show stores the clicked element, renders step 0 and builds the timeline with a
 * jump callback. The next, previous and timeline handlers update the shared step index, set the
 * arrow buttons, render that step and move the timeline. Init should run first, to set up the
 * timeline and video and start hidden.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity
{
    public class UIHelpContent : MonoBehaviour
    {
        public Text         title;
        public Image        image;
        public VideoComponent video;
        public Text         description;
        public UITimeline   timeline;

        public GameObject   next;
        public GameObject   previous;

        /// <summary>
        /// Set by Show and read by every navigation handler.
        /// </summary>
        private int                  _currentIndex;
        private UIHelpElementInfo    _currentElement;
        
        public void Init()
        {
            timeline.Init();
            video.Init();
            gameObject.SetActive(false);
        }

        public void Show(UIHelpElementInfo clickedElement)
        {
            _currentElement = clickedElement;
            gameObject.SetActive(true);
            SetContentData(clickedElement.GetElementAt(0));
            timeline.BuildTimeLine(clickedElement.stepsCount, OnClickTimelineElement);
            
            previous.SetActive(false);
            // Next appears only when there is a second step to move to, so a single-step element
            // shows no arrows.
            next.SetActive(clickedElement.stepsCount > 1);
            
            _currentIndex = 0;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void SetContentData(UIHelpElementInfo.HelpContentInfo contentInfo)
        {
            title.text = contentInfo.title;
            // Unity rich-text tags make the description italic.
            description.text = $"<i>{contentInfo.description}</i>";

            if (contentInfo.resourceType == UIHelpElementInfo.HelpContentInfo.ResourceType.image)
            {
                image.gameObject.SetActive(true);
                video.gameObject.SetActive(false);
                
                // White leaves the sprite's colours unchanged; when there is no sprite, a dark
                // grey placeholder block shows instead.
                if (contentInfo.image != null)
                    image.color = Color.white;
                else
                    image.color = new Color32(66,65,67,255);
                
                image.sprite = contentInfo.image;
            }
            else
            {
                image.gameObject.SetActive(false);
                video.gameObject.SetActive(true);
                video.Play(contentInfo.videoClip);
            }
        }

        public void OnClickNext()
        {
            _currentIndex++;

            // Clamps at the end: with 3 steps at index 2, the increment is undone and step 2 is
            // shown again.
            if (_currentIndex >= _currentElement.stepsCount)
            {
                _currentIndex--;
                next.SetActive(false);
            }

            // Hides next on reaching the last step, e.g. moving from index 1 to 2 of 3.
            if (_currentIndex == _currentElement.stepsCount - 1)
            {
                next.SetActive(false);
            }
            
            previous.SetActive(true);
            
            SetContentData(_currentElement.GetElementAt(_currentIndex));
            timeline.GoToStep(_currentIndex);
        }

        public void OnClickPrevious()
        {
            _currentIndex--;
            // Mirrors the end clamp, holding the index at 0.
            if (_currentIndex < 0)
            {
                _currentIndex++;
                previous.SetActive(false);
            }

            if (_currentIndex == 0)
            {
                previous.SetActive(false);
            }
            
            next.SetActive(true);
            
            SetContentData(_currentElement.GetElementAt(_currentIndex));
            timeline.GoToStep(_currentIndex);
        }

        private void OnClickTimelineElement(int index)
        {
            // Both buttons are set from the chosen index: for index 0 of 3, previous is hidden and
            // next is shown.
            _currentIndex = index;

            if (_currentIndex == 0)
            {
                previous.SetActive(false);
            }
            else
            {
                previous.SetActive(true);
            }

            if (_currentIndex == _currentElement.stepsCount - 1)
            {
                next.SetActive(false);
            }
            else
            {
                next.SetActive(true);
            }
            
            SetContentData(_currentElement.GetElementAt(_currentIndex));
            timeline.GoToStep(_currentIndex);
        }
    }
}
