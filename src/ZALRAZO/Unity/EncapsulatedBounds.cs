/*
 * A value type pairing a Bounds with a center offset, compared field by field or against a bare
 * Vector3, in which case only the offset counts.
 */
using System;
using UnityEngine;

namespace ZALRAZO.Unity
{
    public struct EncapsulatedBounds : IEquatable<EncapsulatedBounds>, IEquatable<Vector3>
    {
        public Vector3 centerOffset;
        public Bounds bounds;

        public EncapsulatedBounds(Bounds bounds, Vector3 centerOffset)
        {
            this.bounds = bounds;
            this.centerOffset = centerOffset;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is EncapsulatedBounds))
                return false;
            EncapsulatedBounds eb = (EncapsulatedBounds)obj;
            // Uses Unity's Vector3 and Bounds operators, which compare within a small tolerance
            // rather than exactly.
            return bounds == eb.bounds && centerOffset == eb.centerOffset;
        }

        public bool Equals(EncapsulatedBounds eb)
        {
            return bounds == eb.bounds && centerOffset == eb.centerOffset;
        }

        public bool Equals(Vector3 cO)
        {
            return centerOffset == cO;
        }

        public override int GetHashCode()
        {
            // Combines the two field hashes with the usual multiply-add by 23, so the order of the
            // fields matters.
            int h = 17;
            h = h * 23 + centerOffset.GetHashCode();
            h = h * 23 + bounds.GetHashCode();
            return h;
        }
    }
}
