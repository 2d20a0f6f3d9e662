/*
 * Toggles and buttons on a tablet popup drive the scene's DeviceMeasuringTape. Init finds the tape
 * and a VertexVisualizer with FindObjectOfType, so both must exist when it runs, and subscribes
 * one handler per slider. Laser and point-to-point sliders are linked: each handler picks the
 * display type from its own slider and copies that value to the other slider. The delete buttons
 * are enabled only while more than one ruler exists.
 */
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR.Snapping;
using ZALRAZO.Unity.XR.UI;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.Tablet
{
    public class TabletMeasuringTapePopup : UIPopup
    {
        [Required]
        public UISliderButton laserSlider;
        [Required]
        public UISliderButton p2pSlider;
        [Required]
        public UISliderButton showAllAxisSlider;
        [Required, SerializeField]
        private UISliderButton _keepMeasuresSlider;
        [Required, SerializeField]
        private UISliderButton _useSnapSlider;
        [Required]
        public Button deleteLastMeasureButton;
        [Required]
        public Button deleteAllMeasuresButton;

        private DeviceMeasuringTape _measuringTape;
        private VertexVisualizer _vertexVisualizer;

        public override void Init()
        {
            if (!data.initDone)
            {
                _vertexVisualizer = FindObjectOfType<VertexVisualizer>();
                _measuringTape = FindObjectOfType<DeviceMeasuringTape>();
                laserSlider.OnValueChanged += OnLaserSliderValueChanged;
                p2pSlider.OnValueChanged += OnP2PSliderValueChanged;
                showAllAxisSlider.OnValueChanged += OnShowAllAxisSliderValueChanged;
                _keepMeasuresSlider.OnValueChanged += OnKeepMeasuresSliderValueChanged;
                _useSnapSlider.OnValueChanged += OnUseSnapSliderValueChanged;
                PostInit();
            }
        }

        /// <summary>
        /// Reads laserSlider.value instead of the parameter, then copies it to p2pSlider so both
        /// sliders hold the same value.
        /// </summary>
        private void OnLaserSliderValueChanged(bool value)
        {
            if (!laserSlider.value)
            {
                _measuringTape.type = DeviceMeasuringTape.DisplayType.Laser;
            }
            else
            {
                _measuringTape.type = DeviceMeasuringTape.DisplayType.P2P;
            }

            p2pSlider.SetValue(laserSlider.value, true, false);
        }

        /// <summary>
        /// Mirror of the laser handler: the type follows p2pSlider.value, which is then copied to
        /// laserSlider.
        /// </summary>
        private void OnP2PSliderValueChanged(bool value)
        {
            if (!p2pSlider.value)
            {
                _measuringTape.type = DeviceMeasuringTape.DisplayType.P2P;
            }
            else
            {
                _measuringTape.type = DeviceMeasuringTape.DisplayType.Laser;
            }

            laserSlider.SetValue(p2pSlider.value, true, false);
        }

        private void OnShowAllAxisSliderValueChanged(bool value)
        {
            _measuringTape.drawAll = value;
        }

        private void OnKeepMeasuresSliderValueChanged(bool value)
        {
            _measuringTape.keepMeasures = value;
        }

        /// <summary>
        /// Turning snapping off also hides any vertices currently shown near the tape.
        /// </summary>
        private void OnUseSnapSliderValueChanged(bool value)
        {
            _measuringTape.useVertexSnapping = value;
            if (!value)
            {
                _vertexVisualizer.HideVerticesInRange();
            }
        }

        /// <summary>
        /// A count of 1 counts as nothing to delete: with rulersCount 1 both buttons are disabled,
        /// and with 2 they are enabled.
        /// </summary>
        public void UpdateDeleteButtonsState()
        {
            if (_measuringTape.rulersCount <= 1)
            {
                deleteAllMeasuresButton.interactable = false;
                deleteLastMeasureButton.interactable = false;
            }
            else
            {
                deleteAllMeasuresButton.interactable = true;
                deleteLastMeasureButton.interactable = true;
            }
        }

        /// <summary>
        /// Creating a ruler after destroying all of them leaves the tape with one ruler, the state
        /// in which the delete buttons stay disabled.
        /// </summary>
        public void OnClickDeleteAll()
        {
            _measuringTape.DestroyRulers();
            deleteAllMeasuresButton.interactable = false;
            deleteLastMeasureButton.interactable = false;
            _measuringTape.CreateNewRuler(-1);
        }

        /// <summary>
        /// This only disables the buttons once one ruler or fewer remains; it never enables them.
        /// </summary>
        public void OnClickDeleteLast()
        {
            _measuringTape.DestroyLastRuler();

            if (_measuringTape.rulersCount <= 1)
            {
                deleteAllMeasuresButton.interactable = false;
                deleteLastMeasureButton.interactable = false;
            }
        }

    }
}
