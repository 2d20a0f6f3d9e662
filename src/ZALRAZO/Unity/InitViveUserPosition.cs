/*
 * Aligns viveUser once, on the first frame hmd reports valid, by turning it by the yaw gap between
 * root and head and then moving it by their horizontal offset.
 */
using Valve.VR;
using UnityEngine;

namespace ZALRAZO.Unity
{
    public class InitViveUserPosition : MonoBehaviour
    {
        public Transform root;
        public Transform head;
        public Transform viveUser;
        public SteamVR_TrackedObject hmd;

        bool first = true;
        void Update()
        {
            if (hmd.isValid && first)
            {
                // Cleared before the adjustment, so later frames never shift the rig again.
                first = false;
                //旋转：让hmd与head方向一致
                Vector3 angleDiff = root.rotation.eulerAngles - head.rotation.eulerAngles;
                // Only the yaw difference is kept, so viveUser is never tilted or rolled.
                angleDiff.x = 0;
                angleDiff.z = 0;
                viveUser.localEulerAngles += angleDiff;
                //位移：让hmd与head位置一致
                Vector3 posiDiff = root.transform.position - head.transform.position;
                // Zeroing y leaves height alone, so only the horizontal gap is closed.
                posiDiff.y = 0;
                viveUser.transform.position += posiDiff;
            }
        }
    }
}
