/*
 * Wraps one serialized integer category hash so that references compare by value: Equals,
 * GetHashCode and the == and != operators all come down to comparing that integer.
 */
using UnityEngine;

namespace ZALRAZO.Unity.XR.Tablet
{
    [System.Serializable]
    public class DocumentCategoryRef
    {
        /// <summary>
        /// Only Unity serialization writes this in the code here; nothing at runtime assigns it.
        /// </summary>
        [SerializeField] private int _categoryHash;

        public DocumentCategoryRef()
        {
        }

        public int categoryHash => _categoryHash;

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null)) return false;
            if (!(obj is DocumentCategoryRef)) return false;

            DocumentCategoryRef r2 = obj as DocumentCategoryRef;

            if (ReferenceEquals(r2, null)) return false;

            // Same if we hold same references
            if (ReferenceEquals(this, r2)) return true;

            // Same if the category hash is the same
            if (_categoryHash == r2._categoryHash) return true;

            return false;
        }

        /// <summary>
        /// Returning the hash itself keeps hashing consistent with Equals, since equal instances
        /// share the integer.
        /// </summary>
        public override int GetHashCode()
        {
            return _categoryHash;
        }

        public static bool operator ==(DocumentCategoryRef r1, DocumentCategoryRef r2)
        {
            // Two null operands count as equal.
            if (ReferenceEquals(r1, r2)) return true;

            // One of them is null, but other one is not
            if (ReferenceEquals(r1, null) || ReferenceEquals(r2, null)) return false;

            if (r1._categoryHash == r2._categoryHash) return true;


            return false;
        }

        public static bool operator !=(DocumentCategoryRef r1, DocumentCategoryRef r2)
        {
            // Delegating to == keeps both operators' null rules identical.
            return !(r1 == r2);
        }

    }
}
