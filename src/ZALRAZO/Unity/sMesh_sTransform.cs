/*
 * Two serializable wrappers, each holding one Unity reference, a Mesh or a Transform, which is set
 * through its constructor.
 */
using System;
using UnityEngine;

namespace ZALRAZO.Unity
{
    [Serializable]
    public class sMesh
    {
        public Mesh mesh;

        public sMesh(Mesh m)
        {
            mesh = m;
        }
    }

    [Serializable]
    public class sTransform
    {
        public Transform transform;

        public sTransform(Transform t)
        {
            transform = t;
        }
    }
}
