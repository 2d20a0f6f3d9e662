/*
 * Tablet popup that edits a drawn surface. Init finds the scene's VertexVisualizer and
 * DeviceSurface once and hooks the snap slider to useVertexSnapping. The delete buttons are
 * enabled together, based on DeviceSurface.pointersCount. Delete-all and delete-last act on
 * DeviceSurface and disable both buttons once no pointers remain.
 */
using UnityEngine;
using UnityEngine.UI;
using Validator = ZALRAZO.Unity.Validator;

namespace ZALRAZO.Unity.XR.Tablet
{
    public class TabletSurfacePopup : UIPopup
    {
        [Validator.Required]
        public Text surfaceLabel;
        [Validator.Required]
        public XR.UI.UISliderButton useSnapSlider;
        [Validator.Required]
        public Button deleteSurface;
        [Validator.Required]
        public Button deleteLastPoint;
                        
        private DeviceSurface _surfaceDevice;
        private VertexVisualizer _vertexVisualizer;

        public override void Init()
        {
            if (!data.initDone)
            {
                // FindObjectOfType returns the first active instance or null; the handlers below
                // rely on both being found.
                _vertexVisualizer = FindObjectOfType<VertexVisualizer>();
                _surfaceDevice = FindObjectOfType<DeviceSurface>();

                useSnapSlider.OnValueChanged += OnUseSnapSliderValueChanged;

                PostInit();
            }
        }

        void OnUseSnapSliderValueChanged(bool value)
        {
            _surfaceDevice.useVertexSnapping = value;
            // Turning snapping off also hides the vertices the visualizer is showing in range.
            if (!value)
            {
                _vertexVisualizer.HideVerticesInRange();
            }
        }

        /// <summary>
        /// Both buttons share one state: enabled exactly when at least one pointer exists.
        /// </summary>
        public void UpdateDeleteButtonsState()
        {
            if (_surfaceDevice.pointersCount == 0)
            {
                deleteLastPoint.interactable = false;
                deleteSurface.interactable = false;
            }
            else
            {
                deleteLastPoint.interactable = true;
                deleteSurface.interactable = true;
            }
        }

        public void OnClickDeleteAll()
        {
            _surfaceDevice.DestroyAllPointers();
            // Both buttons are disabled without re-reading the count, since every pointer was just
            // destroyed.
            deleteLastPoint.interactable = false;
            deleteSurface.interactable = false;
        }
             
        public void OnClickDeleteLast()
        {
            _surfaceDevice.DestroyLastPointer();
            // Removing the last remaining pointer, e.g. count 1 to 0, disables both buttons;
            // otherwise they stay as they were.
            if (_surfaceDevice.pointersCount == 0)
            {
                deleteLastPoint.interactable = false;
                deleteSurface.interactable = false;
            }
        }
    }
}
