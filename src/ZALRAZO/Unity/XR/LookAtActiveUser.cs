/*
 * Each frame, while NotifyManager has an active user, turns this object toward that user's head,
 * keeping only the yaw and replacing the X and Z rotation with fixed offsets.
 */
using ZALRAZO.Unity;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public class LookAtActiveUser : MonoBehaviour
    {
        public float angleOffsetX = 0f;
        public float angleOffsetZ = 0f;

        void Update()
        {
            if (NotifyManager.instance.activeUser != null)
            {
                this.transform.LookAt(NotifyManager.instance.activeUser.head.transform);
                this.transform.localEulerAngles = new Vector3(angleOffsetX, this.transform.localEulerAngles.y, angleOffsetZ);
            }
        }
    }
}
