using System;
using UnityEngine;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// A snapshot of a transform: its parent and its world and local pose. Restore puts the
    /// transform it was copied from back to that snapshot; Clear forgets that transform.
    /// </summary>
    [Serializable]
    public class TransformData
    {
        public Transform transform;
        public Transform parent;

        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        /// <summary>
        /// Same value as localScale.
        /// </summary>
        public Vector3 scale
        {
            get { return localScale; }
            set { localScale = value; }
        }

        public TransformData()
        {
        }

        public TransformData(Transform transform)
        {
            CopyFrom(transform);
        }

        public void CopyFrom(Transform transform)
        {
            this.transform = transform;

            if (transform == null)
                return;

            parent = transform.parent;
            position = transform.position;
            rotation = transform.rotation;
            localPosition = transform.localPosition;
            localRotation = transform.localRotation;
            localScale = transform.localScale;
        }

        /// <summary>
        /// Puts the copied transform back under its parent with its local pose. Does nothing
        /// after Clear or before any copy.
        /// </summary>
        public void Restore()
        {
            if (transform == null)
                return;

            transform.SetParent(parent);
            transform.localPosition = localPosition;
            transform.localRotation = localRotation;
            transform.localScale = localScale;
        }

        public void Clear()
        {
            transform = null;
            parent = null;
        }
    }
}
