/*
 * A mesh point whose equality and hash use only its vertex and normal, while its sort order uses
 * only its index.
 */
using UnityEngine;

namespace ZALRAZO.CAD.Data
{
  using System;

  using Ionic.Zlib;

  internal sealed class TrianglePoint : IComparable<TrianglePoint>
  {
    public int index = 0;
    public Vector3 vertice;
    public Vector3 normal;

    public override int GetHashCode()
    {
      // Hashes vertex and normal but not index, so any two points that are equal under == also get
      // the same hash.
      int hash = 13;
      hash = (hash * 7) + vertice.GetHashCode();
      hash = (hash * 7) + normal.GetHashCode();
      return hash;
    }

    public override bool Equals(object obj)
    {
      return this == obj as TrianglePoint;
    }

    public static bool operator == (TrianglePoint k1, TrianglePoint k2)
    {
      // Checking references first handles both-null and same-instance; casting to object stops the
      // null checks from calling this operator again.
      if (Object.ReferenceEquals(k1, k2)) { return true; }
      else if (((object)k1 == null) || ((object)k2 == null)) { return false; }
      else { return (k1.vertice == k2.vertice && k1.normal == k2.normal); }
    }

    public static bool operator !=(TrianglePoint k1, TrianglePoint k2)
    {
      return !(k1 == k2);
    }

    public int CompareTo(TrianglePoint other)
    {
      if (other == null) { throw new ArgumentNullException("other"); }

      // We are intentionally ignoring the point and normal just 
      // to get the list in the correct order
      return this.index.CompareTo(other.index);   
    }
  }
}
