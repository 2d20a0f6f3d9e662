/*
 * A serializable UnityEvent with a float argument, so it can be wired in the inspector.
 */
using UnityEngine.Events;

namespace ZALRAZO.Unity
{
    [System.Serializable]
    public class UnityFloatEvent : UnityEvent<float> { }
}
