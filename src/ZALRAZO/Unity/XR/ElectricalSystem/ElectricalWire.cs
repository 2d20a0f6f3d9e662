/*
 * Joins the listed nodes: it registers with the manager at Start, listens to each node's change
 * event while enabled, and hands a changed node to SetNodePotential on every other node. It also
 * draws editor lines from the first node and can center itself among the nodes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity.XR.ElectricalSystem {
    public class ElectricalWire : MonoBehaviour {
      public string iD = string.Empty;

      public Color wireColor = Color.cyan;

      public List<ElectricalNode> connectedNodes = new List<ElectricalNode>();

      private void Start() {
        ElectricalSystemManager.RegisterWire(this);
      }

      private void OnEnable() {
        // Nodes added to the list while enabled stay unsubscribed until the next enable.
        foreach (ElectricalNode key in connectedNodes) {
          key.onNodeChanged += OnNodePotentialChanged;
        }
      }

      private void OnDisable() {
        foreach (ElectricalNode key in connectedNodes) {
          key.onNodeChanged -= OnNodePotentialChanged;
        }
      }

      private void OnDrawGizmos() {
        Gizmos.color = wireColor;
        if(connectedNodes.Count > 1 && connectedNodes[0] != null && connectedNodes[1] != null) {
          foreach(ElectricalNode _node in connectedNodes) {
            if(_node != connectedNodes[0])
              Gizmos.DrawLine(connectedNodes[0].transform.position, _node.transform.position);
          }
        }
      }

      public void PlaceWireBetweenNodes() {
        Vector3 _posSum = Vector3.zero;
        if(connectedNodes.Count > 0) {
          foreach(ElectricalNode _node in connectedNodes) {
            _posSum += _node.transform.position;
          }
          // Two nodes at (0,0,0) and (2,0,4) give (1,0,2); an empty list puts the wire at the
          // origin.
          _posSum /= connectedNodes.Count;
        }
        transform.position = _posSum;
      }

      private void OnNodePotentialChanged(ElectricalNode sender) {
        foreach(ElectricalNode _node in connectedNodes) {
          if(_node != sender) {
            // Detaching first keeps an onNodeChanged raised during SetNodePotential from
            // re-entering this handler.
            _node.onNodeChanged -= OnNodePotentialChanged;
            _node.SetNodePotential(sender, true);
            _node.onNodeChanged += OnNodePotentialChanged;
          }
        }
      }
    }
}
