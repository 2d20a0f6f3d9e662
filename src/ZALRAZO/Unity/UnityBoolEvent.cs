/*
 * A serializable UnityEvent with a bool argument, so it can be wired in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ZALRAZO.Unity
{
    [System.Serializable]
    public class UnityBoolEvent : UnityEvent<bool> { }
}
