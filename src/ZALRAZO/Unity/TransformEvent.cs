using System;
using UnityEngine;
using UnityEngine.Events;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// Inspector event that passes the transform concerned (for example the deleted element).
    /// </summary>
    [Serializable]
    public class TransformEvent : UnityEvent<Transform>
    {
    }
}
