/*
 * Unity component with empty Start and Update callbacks, adding no behaviour.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR {

    public class Lever : MonoBehaviour {

        void Start() {

        }

        void Update() {

        }
    }
}
