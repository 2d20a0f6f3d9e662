/*
 * Represents a mesh point by vertex position, normal and index: equality and hashing use only
 * position and normal, while sorting uses only the index.
 */
using System;
using UnityEngine;

namespace ZALRAZO.CAD.Data
{
    internal sealed class TrianglePoint : IComparable<TrianglePoint>
    {
        public override int GetHashCode()
        {
            var hashCode = 13;
            hashCode = (hashCode * 7) + vertice.GetHashCode();
            hashCode = (hashCode * 7) + normal.GetHashCode();

            return hashCode;
        }

        public override bool Equals(object obj)
        {
            return this == obj as TrianglePoint;
        }

        public static bool operator ==(TrianglePoint k1, TrianglePoint k2)
        {
            if (ReferenceEquals(k1, k2))
            {
                return true;
            }
            // Casting to object makes these null checks plain reference comparisons instead of
            // recursive calls into this operator.
            if ((object)k1 == null || (object)k2 == null)
            {
                return false;
            }
            return k1.vertice == k2.vertice && k1.normal == k2.normal;
        }

        public static bool operator !=(TrianglePoint k1, TrianglePoint k2)
        {
            return !(k1 == k2);
        }
        
        public int CompareTo(TrianglePoint other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }
            // Ordering ignores vertice and normal, so two points that are equal can still compare
            // nonzero when their index values differ.
            return index.CompareTo(other.index);
        }

        public Vector3 vertice;
        public Vector3 normal;
        public int index;
    }
}
