/*
 * Drives fixed potentials onto nodes. Start clears each output to Potential.None, and after the
 * frame ends, outputNodes[i] gets outputPotentials[i], which needs at least as many potentials as
 * nodes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity.XR.ElectricalSystem
{
    public class ElectricalGenerator : MonoBehaviour
    {
        [Reorderable()]
        public List<ElectricalNode> outputNodes = new List<ElectricalNode>(); 
        
        [Reorderable()]
        public List<Potential> outputPotentials = new List<Potential>(); 
        
        private void Start()
        {
            foreach (var node in outputNodes)
                node.SetNodePotential(Potential.None, true); 
                
            StartCoroutine(InitializeElectricalCircuit());
        }

        IEnumerator InitializeElectricalCircuit()
        {
            // Waiting until the end of the frame lets components that subscribe in OnEnable or
            // register in Start do so before the real values arrive.
            yield return new WaitForEndOfFrame(); 

            for (int i = 0; i < outputNodes.Count; i++)
                outputNodes[i].SetNodePotential(outputPotentials[i], true); 
        }
    }
}
