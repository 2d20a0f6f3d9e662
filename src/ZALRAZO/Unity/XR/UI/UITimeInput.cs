using ZALRAZO.Unity.Validator;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace ZALRAZO.Unity.XR.UI
{
    public class UITimeInput : MonoBehaviour
    {
        [SerializeField] [Required] private InputField _minutes = null;
        [SerializeField] [Required] private InputField _seconds = null;

        public string formattedValue
        {
            get => $"{minutes}min {seconds}sec";
        }

        public float ticks
        {
            get
            {
                return (seconds) + (minutes) * 60;
            }
            set
            {
                float minutes = (int)value / 60;
                this._minutes.text = minutes.ToString();
                this._seconds.text = (value - minutes * 60).ToString();
            }
        }

        public int seconds
        {
            get
            {
                int value = 0;
                int.TryParse(_seconds.text, out value);
                return value;
            }
            set
            {
                this._seconds.text = value.ToString();
            }
        }

        public int minutes
        {
            get
            {
                int value = 0;
                int.TryParse(_minutes.text, out value);
                return value;
            }
            set
            {
                this._minutes.text = value.ToString();
            }
        }

        public void OnEditMinutes(string newValue)
        {
            int value = 0;
            if(int.TryParse(newValue, out value))
            {
                if(value < 0)
                {
                    _minutes.text = Mathf.Abs(value).ToString();
                }
            }
        }

        public void OnEditSeconds(string newValue)
        {
            int value = 0;
            if (int.TryParse(newValue, out value))
            {
                if (value < 0)
                {
                    _seconds.text = Mathf.Abs(value).ToString();
                }

                if(value >= 60)
                {
                    _seconds.text = "0";
                }
            }
        }
    }
}
