/*
 * Passes power through a device with three line inputs and a neutral. Whenever an assigned input
 * node changes, the matching output copies that input's potential, and powered is recomputed from
 * all assigned inputs. Subscriptions follow OnEnable and OnDisable, so a disabled sensor neither
 * forwards potentials nor changes power. Setting powered fires OnPowerOn or OnPowerOff every time,
 * even when the value stays the same.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ZALRAZO.Unity.XR.ElectricalSystem
{
    public class ElectricalSensor : MonoBehaviour
    {
        [SerializeField]
        private bool _powered = false;
        [Header("Electrical Inputs")]
        public ElectricalNode inputLine1;
        public ElectricalNode inputLine2;
        public ElectricalNode inputLine3;
        public ElectricalNode inputNeutral;
        
        [Header("Electrical Outputs")]
        public ElectricalNode outputLine1;
        public ElectricalNode outputLine2;
        public ElectricalNode outputLine3;
        public ElectricalNode outputNeutral;
        
        [Header("Events")]
        public UnityEvent OnPowerOn;
        public UnityEvent OnPowerOff;

        public bool wired = true;
        
        private void Start()
        {
            // An unwired sensor is forced off once at start, which fires OnPowerOff; OnNodeChanged
            // ignores it afterwards.
            if (!wired)
                powered = false;
        }

        private void OnEnable()
        {
            if (inputLine1) inputLine1.onNodeChanged += OnNodeChanged;
            if (inputLine2) inputLine2.onNodeChanged += OnNodeChanged;
            if (inputLine3) inputLine3.onNodeChanged += OnNodeChanged;
            if (inputNeutral) inputNeutral.onNodeChanged += OnNodeChanged;
        }
        
        private void OnDisable()
        {
            if (inputLine1) inputLine1.onNodeChanged -= OnNodeChanged;
            if (inputLine2) inputLine2.onNodeChanged -= OnNodeChanged;
            if (inputLine3) inputLine3.onNodeChanged -= OnNodeChanged;
            if (inputNeutral) inputNeutral.onNodeChanged -= OnNodeChanged;
        }

        /// <summary>
        /// Only the input that changed is copied to its output, while powered reflects
        /// all assigned inputs.
        /// </summary>
        private void OnNodeChanged(ElectricalNode sender)
        {
            if (wired)
            {
                // An unassigned input counts as satisfied, and each assigned one must carry its
                // own phase. With only inputLine1 and inputNeutral assigned, Line1 plus Neutral
                // gives true, while Line1 plus None gives false.
                bool isPowered = (!inputLine1 || inputLine1.potential == Potential.Line1)
                    && (!inputLine2 || inputLine2.potential == Potential.Line2)
                    && (!inputLine3 || inputLine3.potential == Potential.Line3)
                    && (!inputNeutral || inputNeutral.potential == Potential.Neutral);

                if (ReferenceEquals(sender, inputLine1))
                {
                    isPowered &= (inputLine1.potential == Potential.Line1);

                    // Outputs are set with callbacks on, so anything subscribed to the output node
                    // is notified in turn.
                    if (outputLine1) outputLine1.SetNodePotential(inputLine1);
                }
                else if (ReferenceEquals(sender, inputLine2))
                {
                    isPowered &= (inputLine2.potential == Potential.Line2);
                    if (outputLine2) outputLine2.SetNodePotential(inputLine2);
                }
                else if (ReferenceEquals(sender, inputLine3))
                {
                    isPowered &= (inputLine3.potential == Potential.Line3);
                    if (outputLine3) outputLine3.SetNodePotential(inputLine3); 
                }
                else if (ReferenceEquals(sender, inputNeutral))
                {
                    isPowered &= (inputNeutral.potential == Potential.Neutral);
                    if (outputNeutral) outputNeutral.SetNodePotential(inputNeutral); 
                }

                // Assigned on every change of a watched input, so a power event fires each time
                // even when the state holds.
                powered = isPowered;
            }
        }

        public bool powered {
            get { return _powered; }
            set
            {
                _powered = value;

                if (value)
                {
                    OnPowerOn.Invoke();
                }
                else
                {
                    OnPowerOff.Invoke();
                }
            }
        }
    }
}
