/*
 * Compares ints by value and uses each int as its own hash code.
 */
using System.Collections.Generic;

namespace ZALRAZO.Unity.XR.Snapping
{
    public class IntComparer : IEqualityComparer<int>
    {
        public bool Equals(int x, int y)
        {
            return x == y;
        }
        public int GetHashCode(int obj)
        {
            return obj;
        }
    }
}
