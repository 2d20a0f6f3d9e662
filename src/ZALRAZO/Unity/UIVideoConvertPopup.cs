/*
 * Single shared popup that asks whether to convert a video file: the first instance to wake hides
 * itself and becomes the target of the static Show, and later copies destroy themselves. Show
 * stores the file and callback on that instance, so an instance must have woken first.
 */
using ZALRAZO.Unity.UI;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity
{
    public class UIVideoConvertPopup : MonoBehaviour, IGameObject
    {
        static UIVideoConvertPopup _instance = null;
        BoolEvent OnExit;
        string _fileToConvert;
        UIWindow _ui;

        public Slider videoQualitySlider;
        public Slider audioQualitySlider;

        void Awake()
        {
            //keep only 1 instance of the popup otherwhise destroy
            if (_instance == null)
            {
                _instance = this;
                _ui = GetComponent<UIWindow>();
                _ui.Hide(false);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        public static void Show(string fileToConvert, BoolEvent OnExit)
        {
            _instance.OnExit = OnExit;
            _instance._fileToConvert = fileToConvert;
            _instance._ui.Show(true);
        }

        public void OnClickYes()
        {
            // Slider values are truncated to ints, and the callback is handed to the converter
            // rather than called here.
            FFmpegConverter.CreateConverter(_fileToConvert, new FFmpegConverter.Quality((int)videoQualitySlider.value, (int)audioQualitySlider.value), OnExit);
            _ui.Hide(true);
        }

        public void OnClickNo()
        {
            if (OnExit != null)
            {
                OnExit(false);
            }
            _ui.Hide(false);
        }
    }
}
