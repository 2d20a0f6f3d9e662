/*
 * Exposes one public integer counter on a game object, with no logic.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
    [AddComponentMenu("ZALRAZO/Debug/Debug Counter")]
    public class DebugCounter : MonoBehaviour
    {
        public int counter;
    }
}
