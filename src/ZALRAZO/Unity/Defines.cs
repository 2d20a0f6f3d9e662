/*
 * Stores serialized settings and a list of define strings; this class has no logic using them.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
    public class Defines : MonoBehaviour
    {
        [SerializeField]
        private bool edit;

        [SerializeField]
        private int buildTargetGroup = 1;

        [SerializeField]
        private float updateDelay = 5f;

        public string[] defines = new string[0];
    }
}
