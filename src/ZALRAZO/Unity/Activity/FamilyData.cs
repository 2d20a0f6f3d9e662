/*
 * Holds a family identifier and display name, and serializes them as a version number followed by
 * both strings through the writer and reader helpers. Equality, hashing, ordering and the ==
 * operator all go through the hash property, which is computed from both strings, so two instances
 * match when their computed hashes match.
 */
using ZALRAZO.Unity.Serialization;
using System;
using System.Runtime.Serialization;
using UnityEngine.UI;

namespace ZALRAZO.Unity.Activity
{
    [Serializable]
    public class FamilyData : System.IComparable , ISerializable, IEquatable<FamilyData>
    {
        /// <summary>
        /// Written first in every stream, and the deserializing constructor reads it to tell
        /// whether the legacy length field is present.
        /// </summary>
        private const int __VERSION = 2;

        public delegate void FamilyToggleEvent(int hash , Toggle sender);

        public string familyId;

        public string familyFormattedName;

        public FamilyData() { }

        public FamilyData(string familyId, string familyFormattedName)
        {
            this.familyId = familyId;
            this.familyFormattedName = familyFormattedName;
        }

        public FamilyData(FamilyData fromData)
        {
            this.familyId = fromData.familyId;
            this.familyFormattedName = fromData.familyFormattedName;
        }

        public FamilyData(SerializationInfo info, StreamingContext context)
        {
            var reader = SerializationReader.GetReader(info);

            var version = reader.ReadInt32();

            // Version 1 streams carry an extra int before the strings; it is read and discarded so
            // the following string reads line up.
            if(version == 1)
            {
                var classLength = reader.ReadInt32();
            }

            familyId = reader.ReadString();
            familyFormattedName = reader.ReadString();
        }

        public int hash { get { return CalculateHash(familyId , familyFormattedName); } }

        /// <summary>
        /// Starts at 13 and folds in each string's hash with a multiplier of 7, so string hashes a
        /// and b give (91 + a) * 7 + b, with overflow wrapping under default unchecked arithmetic.
        /// Both arguments must be non-null, since GetHashCode is called on each.
        /// </summary>
        public static int CalculateHash(string familyId, string familyFormattedName)
        {
            int hash = 13;
            hash = (hash * 7) + familyId.GetHashCode();
            hash = (hash * 7) + familyFormattedName.GetHashCode();
            return hash;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            var writer = SerializationWriter.GetWriter();

            writer.Write(__VERSION);

            writer.Write(familyId);
            writer.Write(familyFormattedName);

            writer.AddToInfo(info);
        }

        public override bool Equals(object obj) {

            if(object.ReferenceEquals(obj,null)) { return false; }

            FamilyData familyDataObj = obj as FamilyData;

            if(object.ReferenceEquals(familyDataObj, null)) { return false; }

            if(object.ReferenceEquals(this,familyDataObj)) { return true; }

            if(hash == familyDataObj.hash) { return true; }

            return false;
        }

        public bool Equals(FamilyData fd)
        {
            return hash == fd.hash;
        }

        public override int GetHashCode() {
            return hash;
        }

        public int CompareTo(object obj)
        {
            FamilyData objFD = obj as FamilyData;
            return hash.CompareTo(objFD.hash);
        }

        public static bool operator ==(FamilyData f1, FamilyData f2)
        {
            // The reference check comes first so that two nulls compare equal, while a single null
            // falls through to false.
            if(object.ReferenceEquals(f1,f2)) { return true; }
            
            if((object)f1 != null && (object)f2 != null)
            {
                return f1.hash == f2.hash;
            }

            return false;
        }

        public static bool operator !=(FamilyData f1, FamilyData f2)
        {
            return !(f1 == f2);
        }

    }
}
