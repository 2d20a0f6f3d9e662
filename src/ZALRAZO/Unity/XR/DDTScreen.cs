/*
 * Shows the voltage measured between the nodes touched by the ActiveDDT and PassiveDDT as a strip
 * of lit labels, with a looping beep. Each part's snapped-node event updates that part's node
 * slot. When both slots hold a node, the potential string from ElectricalSystemManager is parsed
 * into an integer voltage. Setting the voltage recolors the labels only when the value changes.
 * Separately, Update starts a blinking coroutine while the active part reports an auto test.
 */
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Unity.XR.ElectricalSystem;
using System.Collections;

namespace ZALRAZO.Unity.XR
{
    public class DDTScreen : MonoBehaviour
    {
        public ZALRAZO.Unity.ActiveDDT activeDDT;
        public ZALRAZO.Unity.PassiveDDT passiveDDT;
        public AudioClip dDT_Bip;

        [Header("UI Texts")]
        public Text t1000;
        public Text t690;
        public Text t400;
        public Text t230;
        public Text t127;
        public Text t50;
        public Text t24;
        public Text t12;

        /// <summary>
        /// The last node reported by each part. A slot becomes null when that part unsnaps.
        /// </summary>
        ElectricalNode _activeDDTNode;
        ElectricalNode _passiveDDTNode;

        AudioSource _audioSource;

        /// <summary>
        /// _newVoltage only receives the parse result; _voltage is the value currently shown.
        /// </summary>
        int _voltage;
        int _newVoltage;

        bool _blinking;
        /// <summary>
        /// Half period of the blink. A full on/off cycle takes 0.5 seconds.
        /// </summary>
        float _blinkingTime = .25f;

        void Start()
        {
            activeDDT.OnActiveSnappedNodeChanged += OnSnappedNodeChanged;
            passiveDDT.OnPassiveSnappedNodeChanged += OnSnappedNodeChanged;
        }

        void Update()
        {
            // The flag stops a second coroutine from starting. While autoTesting stays true, a new
            // blink starts right after the previous one ends.
            if (activeDDT.autoTesting && !_blinking)
            {
                StartCoroutine(Blink());
            }
        }

        /// <summary>
        /// The first argument identifies which part moved and the second is its node, possibly
        /// null.
        /// </summary>
        void OnSnappedNodeChanged(params object[] objects)
        {
            if (objects[0] is ActiveDDT)
            {
                _activeDDTNode = objects[1] as ElectricalNode;
            }
            if (objects[0] is PassiveDDT)
            {
                _passiveDDTNode = objects[1] as ElectricalNode;
            }

            if (_activeDDTNode && _passiveDDTNode)
            {
                string potentialMeasured = ElectricalSystemManager.ComputePotentials(_activeDDTNode.potential, _passiveDDTNode.potential);
                // A potential string that does not parse as an integer shows as 0, and no
                // "onMeasureDone" is sent.
                bool success = int.TryParse(potentialMeasured, out _newVoltage);
                if (success)
                {
                    NotifyManager.SendMessage(this, "onMeasureDone", _activeDDTNode, _passiveDDTNode);
                    voltage = _newVoltage;
                }
                else
                {
                    voltage = 0;
                }
            }
            else
            {
                // If either part is unsnapped, the reading returns to 0.
                voltage = 0;
            }
        }

        /// <summary>
        /// Recoloring runs only on a change, so labels greyed by Blink stay grey until the measured
        /// value differs.
        /// </summary>
        int voltage
        {
            get { return _voltage; }
            set
            {
                if (_voltage != value)
                {
                    _voltage = value;
                    AdaptTextsColor();
                }
            }
        }

        ElectricalNode passiveDDTNode
        {
            // Assigns the slot without recomputing the voltage.
            set { _passiveDDTNode = value; }
        }

        void AdaptTextsColor()
        {
            if (_voltage > 6)
            {
                // Starts a new loop only if there is no source or it has stopped, so repeated
                // calls do not stack beeps.
                if (!_audioSource || (_audioSource && !_audioSource.isPlaying))
                {
                    _audioSource = AudioManager.instance.PlayLoop(dDT_Bip, transform.position, AudioManager.AudioGroup.SFX, 1, 1, 1, 20);
                }
            }
            // An exact value of 6 neither starts nor stops the beep. It skips the first two
            // branches and falls into the 24 band, lighting 24 and 12 green.
            if (_voltage < 6)
            {
                if (_audioSource)
                {
                    _audioSource.Stop();
                }
                t1000.color = Color.grey;
                t690.color = Color.grey;
                t400.color = Color.grey;
                t230.color = Color.grey;
                t127.color = Color.grey;
                t50.color = Color.grey;
                t24.color = Color.grey;
                t12.color = Color.grey;
            }
            else if (_voltage > 6 && _voltage <= 12)
            {
                t1000.color = Color.grey;
                t690.color = Color.grey;
                t400.color = Color.grey;
                t230.color = Color.grey;
                t127.color = Color.grey;
                t50.color = Color.grey;
                t24.color = Color.grey;
                t12.color = Color.green;
            }
            else if (_voltage <= 24)
            {
                // Each band lights every label up to its own limit. For example, 230 lights 230,
                // 127 and 50 red, lights 24 and 12 green, and greys out 400, 690 and 1000.
                t1000.color = Color.grey;
                t690.color = Color.grey;
                t400.color = Color.grey;
                t230.color = Color.grey;
                t127.color = Color.grey;
                t50.color = Color.grey;
                t24.color = Color.green;
                t12.color = Color.green;
            }
            else if (_voltage <= 50)
            {
                t1000.color = Color.grey;
                t690.color = Color.grey;
                t400.color = Color.grey;
                t230.color = Color.grey;
                t127.color = Color.grey;
                t50.color = Color.red;
                t24.color = Color.green;
                t12.color = Color.green;
            }
            else if (_voltage <= 127)
            {
                t1000.color = Color.grey;
                t690.color = Color.grey;
                t400.color = Color.grey;
                t230.color = Color.grey;
                t127.color = Color.red;
                t50.color = Color.red;
                t24.color = Color.green;
                t12.color = Color.green;
            }
            else if (_voltage <= 230)
            {
                t1000.color = Color.grey;
                t690.color = Color.grey;
                t400.color = Color.grey;
                t230.color = Color.red;
                t127.color = Color.red;
                t50.color = Color.red;
                t24.color = Color.green;
                t12.color = Color.green;
            }
            else if (_voltage <= 400)
            {
                t1000.color = Color.grey;
                t690.color = Color.grey;
                t400.color = Color.red;
                t230.color = Color.red;
                t127.color = Color.red;
                t50.color = Color.red;
                t24.color = Color.green;
                t12.color = Color.green;
            }
            else if (_voltage <= 690)
            {
                t1000.color = Color.grey;
                t690.color = Color.red;
                t400.color = Color.red;
                t230.color = Color.red;
                t127.color = Color.red;
                t50.color = Color.red;
                t24.color = Color.green;
                t12.color = Color.green;
            }
            else if (_voltage > 690)
            {
                t1000.color = Color.red;
                t690.color = Color.red;
                t400.color = Color.red;
                t230.color = Color.red;
                t127.color = Color.red;
                t50.color = Color.red;
                t24.color = Color.green;
                t12.color = Color.green;
            }
        }

        /// <summary>
        /// One cycle shows the full-scale pattern with a single beep, then all labels grey, then
        /// clears the flag.
        /// </summary>
        IEnumerator Blink()
        {
            _blinking = true;

            t1000.color = Color.red;
            t690.color = Color.red;
            t400.color = Color.red;
            t230.color = Color.red;
            t127.color = Color.red;
            t50.color = Color.red;
            t24.color = Color.green;
            t12.color = Color.green;

            AudioManager.instance.PlayOneShot(dDT_Bip, transform.position, AudioManager.AudioGroup.SFX, 1.0f, 1, 1, 20, false);

            yield return new WaitForSeconds(_blinkingTime);

            t1000.color = Color.grey;
            t690.color = Color.grey;
            t400.color = Color.grey;
            t230.color = Color.grey;
            t127.color = Color.grey;
            t50.color = Color.grey;
            t24.color = Color.grey;
            t12.color = Color.grey;

            yield return new WaitForSeconds(_blinkingTime);

            _blinking = false;
        }
    }
}
