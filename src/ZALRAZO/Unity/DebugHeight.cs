/*
 * Logs the object's height whenever it moves by more than EPSILON since the last log, either as
 * world Y or as the Y difference to relativeTo.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
    public class DebugHeight : MonoBehaviour
    {
        public GameObject relativeTo;

        /// <summary>
        /// Holds the last logged value and starts at 0, so the first log comes once the height
        /// differs from 0 by more than 0.01.
        /// </summary>
        private float previousValue = 0;

        private const float EPSILON = 0.01f;

        void Update()
        {
            
                if (relativeTo)
                {
                    float actual = transform.position.y - relativeTo.transform.position.y;
                    // E.g. with 1.00 last logged, 1.005 logs nothing while 1.02 logs. After
                    // switching modes, the comparison is against the value logged in the other
                    // mode.
                    if (Mathf.Abs(actual - previousValue) > EPSILON)
                    {
                        Debug.LogFormat("{0} relative height to {1} is {2}", this.gameObject.name, relativeTo.name, transform.position.y - relativeTo.transform.position.y);
                        previousValue = actual;
                    }
                }
                else
                {
                    float actual = transform.position.y;
                    if (Mathf.Abs(actual - previousValue) > EPSILON)
                    {
                        Debug.LogFormat("{0} height is {1}", this.gameObject.name, transform.position.y);
                        previousValue = actual;
                    }
                }

        }
    }
}
