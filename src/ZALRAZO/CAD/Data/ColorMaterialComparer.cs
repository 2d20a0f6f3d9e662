/*
 * Pairs an id with a Unity Color and gives the pair value equality over both fields, plus a hash
 * built from both.
 */
using UnityEngine;

namespace ZALRAZO.CAD.Data
{
    public sealed class ColorMaterialComparer
    {
        public Color color;
        public int id = -1;

        public ColorMaterialComparer(int id, Color color)
        {
            this.id = id;
            this.color = color;
        }

        public static bool operator ==(ColorMaterialComparer v1, ColorMaterialComparer v2)
        {
            if (ReferenceEquals(v1, v2))
            {
                return true;
            }
            // This is reached only when the references differ, so at most one side is null, and a
            // null compared with a non-null yields false.
            if (ReferenceEquals(v1, null))
            {
                return false;
            }
            if (ReferenceEquals(v2, null))
            {
                return false;
            }
            if (v1.id != v2.id)
            {
                return false;
            }
            if (v1.color != v2.color)
            {
                return false;
            }
            return true;
        }

        public static bool operator !=(ColorMaterialComparer v1, ColorMaterialComparer v2)
        {
            return !(v1 == v2);
        }
        
        public override bool Equals(object obj)
        {
            // An argument that is not a ColorMaterialComparer becomes null through as, which the
            // operator treats as unequal because this is not null.
            return this == obj as ColorMaterialComparer;
        }

        public override int GetHashCode()
        {
            var hashCode = 13;
            // For id 2 this step gives 13 * 7 + 2 = 93, and the next line adds the color hash to
            // 93 * 7 = 651.
            hashCode = (hashCode * 7) + id.GetHashCode();
            hashCode = (hashCode * 7) + color.GetHashCode();

            return hashCode;
        }
    }
}
