/*
 * Compares FamilyData values in collections: two nulls are equal, a single null is not, and
 * otherwise equality rests only on the hash field.
 */
using System.Collections.Generic;

using ZALRAZO.Unity.XR;

using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.Activity
{
    public class FamilyDataEqualityComparer : IEqualityComparer<FamilyData>
    {
        public bool Equals(FamilyData f1, FamilyData f2)
        {
            if (f2 == null && f1 == null)
                return true;
            else if (f1 == null | f2 == null)
                return false;
            else if (f1.hash == f2.hash)
                return true;
            return false;
        }

        public int GetHashCode(FamilyData f)
        {
            return f.GetHashCode();
        }
    }
}
