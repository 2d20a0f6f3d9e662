/*
 * Holds one point's electrical potential and notifies subscribers through onNodeChanged when it
 * changes. Nodes register with ElectricalSystemManager in Start and leave its lists in OnDestroy,
 * and the controlNode property keeps control-list membership in step with the flag.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR.ElectricalSystem
{
    [System.Serializable]
    public class ElectricalNode : MonoBehaviour
    {
        [Header("Main settings")]
        public bool useIDAsObjectName;
        [SerializeField]
        private Potential _potential;
        
        [Header("Secondary settings")]
        [SerializeField, Tooltip("Define if the node can be controlled with a mesure tool as the DDT.")]
        private bool _controlNode = false;
        
        public delegate void OnNodeChanged(ElectricalNode sender);
        /// <summary>
        /// Raised only by SetNodePotential, after the value has actually changed and when
        /// withCallback is true.
        /// </summary>
        public OnNodeChanged onNodeChanged;
        
        /// <summary>
        /// Left empty, it is replaced by RegisterNode with a generated default ID.
        /// </summary>
        public string iD = string.Empty;
        [Tooltip("Used to identify and connect node to others with the WiringTool.")]
        public int wiringNumber = -1;
        
        private void OnValidate()
        {
            // Editor-time rename, applied only once an ID has been typed.
            if (iD != string.Empty && useIDAsObjectName)
                gameObject.name = iD;
        }

        private void Start()
        {
            ElectricalSystemManager.RegisterNode(this);

            // The serialized flag decides the initial control-list membership; later changes go
            // through the controlNode setter.
            if (_controlNode)
            {
                ElectricalSystemManager.RegisterControlNode(this);
            }
        }
            
        private void OnDrawGizmos()
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawSphere(transform.position, 0.0075f); 
        }

        private void OnDestroy() {
            // Removes from the manager's lists directly; List.Remove does nothing for a list that
            // doesn't hold this node.
            ElectricalSystemManager.nodes.Remove(this); 
            ElectricalSystemManager.controlNodes.Remove(this);
        }

        public Potential potential { get{return _potential; } }

        /// <summary>
        /// Acts only on a real change: true adds the node unless it is already listed, and false
        /// removes it.
        /// </summary>
        public bool controlNode { get {return _controlNode; } set
            {
                if (value != _controlNode)
                {
                    if (value)
                    {
                        if (!ElectricalSystemManager.controlNodes.Contains(this))
                        {
                            ElectricalSystemManager.RegisterControlNode(this);
                        }
                    }
                    else
                    {
                        ElectricalSystemManager.controlNodes.Remove(this);
                    }

                    _controlNode = value; 
                }
            } }
        

        public void SetNodePotential(Potential newPotential, bool withCallback = true)
        {
            // Setting the same value does nothing, so a change passes along connected nodes only
            // as far as values actually differ.
            if (newPotential != _potential)
            {
                _potential = newPotential;

                if (onNodeChanged != null && withCallback)
                    onNodeChanged(this);
            }
        }

        /// <summary>
        /// Copies another node's current potential through the overload above, with the same change
        /// and callback rules.
        /// </summary>
        public void SetNodePotential(ElectricalNode otherNode, bool withCallback = true)
        {
            Potential nodePotential = otherNode.potential;
            SetNodePotential(nodePotential, withCallback); 
        }
    }
}
