/*
 * Holds a SnappingBounds' local points and writes them into a SerializationInfo through a
 * SerializationWriter.
 */
using System;
using ZALRAZO.Unity.Serialization;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Snapping
{
    [System.Serializable]
    public class SerializedSnappingBounds : System.Runtime.Serialization.ISerializable
    {
        public Vector3[] localPoints;

        public SerializedSnappingBounds(SnappingBounds b) {
            localPoints = b.localPoints;
        }

        /// <summary>
        /// Only localPoints is written: it goes into the writer first, and AddToInfo then passes
        /// the writer's contents to info.
        /// </summary>
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            SerializationWriter sr = SerializationWriter.GetWriter();
            sr.Write(localPoints);
            sr.AddToInfo(info);
        }
    }
}
