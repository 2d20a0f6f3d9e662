/*
 * Each frame reads the named input axis into valueRead for inspection; an empty name skips the
 * read.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
    [AddComponentMenu("ZALRAZO/Debug/Debug Input Axis")]
    public class DebugInputAxis : MonoBehaviour
    {
        public string name;
        public float valueRead;

        void Update()
        {
            if (name != string.Empty)
            {
                valueRead = Input.GetAxis(name);
            }
        }
    }
}
