/*
 * A serializable value type that holds a snapping permission's id, name and description, with its
 * own serialization and equality. GetObjectData writes a version number, then id, name and
 * description, through a writer into the SerializationInfo. The deserializing constructor reads
 * the same sequence back. Equality and hashing look only at id and name.
 */
using System;
using System.Runtime.Serialization;

namespace ZALRAZO.Unity.XR.Snapping
{
    [Serializable, Obsolete("Do not use. It is still used for fallback with old snapping system")]
    public struct SnappingPermissionData : ISerializable, IEquatable<SnappingPermissionData>
    {
        // VERSION ~ 1
        private const int __VERSION = 1;

        public string name;
        public string description;
        public int    id;

        public SnappingPermissionData(string name, int id, string description)
        {
            this.name        = name;
            this.id          = id;
            this.description = description;
        }

        public SnappingPermissionData(SerializationInfo info, StreamingContext context)
        {
            var reader = Serialization.SerializationReader.GetReader(info);

            // The version is read first so the reads that follow line up with the order
            // GetObjectData writes.
            var ver = reader.ReadInt32();

            // This order must match GetObjectData exactly: id, then name, then description.
            id          = reader.ReadInt32();
            name        = reader.ReadString();
            description = reader.ReadString();
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            var writer = Serialization.SerializationWriter.GetWriter();

            writer.Write(__VERSION);

            writer.Write(id);
            writer.Write(name);
            writer.Write(description);

            writer.AddToInfo(info);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null)) return false;
            if (ReferenceEquals(obj, this)) return true;
            if (!(obj is SnappingPermissionData)) return false;
            var p = (SnappingPermissionData) obj;
            // Description is ignored here, so two values that differ only in description are
            // equal.
            return id == p.id && name == p.name;
        }

        public bool Equals(SnappingPermissionData other)
        {
            return id == other.id && name == other.name;
        }

        public override int GetHashCode()
        {
            var hash = id;
            // For id 3 this gives 21 plus the name's hash. A null name adds 0.
            hash = hash * 7 + (name != null ? name.GetHashCode() : 0);
            return hash;
        }

        public override string ToString()
        {
            return $"{id}:{name} ({description})";
        }

        public static bool operator ==(SnappingPermissionData p1, SnappingPermissionData p2)
        {
            return p1.Equals(p2);
        }

        public static bool operator !=(SnappingPermissionData p1, SnappingPermissionData p2)
        {
            // True whenever Equals is false.
            return p1.Equals(p2) != true;
        }
    }
}
