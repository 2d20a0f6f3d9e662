/*
 * Each frame records whether the named key is held, was released and was pressed this frame; an
 * empty name leaves all three unchanged.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
    public class DebugKey : MonoBehaviour
    {
        public string name;
        public bool valueRead;
        public bool valueUpRead;
        public bool valueDownRead;

        void Update()
        {
            if (name != string.Empty)
            {
                this.valueRead = Input.GetKey(name);
                this.valueUpRead = Input.GetKeyUp(name);
                this.valueDownRead = Input.GetKeyDown(name);
            }
        }
    }
}
