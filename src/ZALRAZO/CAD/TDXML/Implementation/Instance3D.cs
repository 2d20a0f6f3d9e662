/*
 * Holds one placed 3D instance: its id, name, aggregating parent, the item it instantiates, and a
 * Unity position and rotation. SetPosRot fills the pose from a 12-value matrix. GetObjectData
 * writes id, parent, position and rotation, and the private constructor reads them back in that
 * order; name and instanceOf are not saved.
 */
using System;
using ZALRAZO.CADTDXML;
using UnityEngine;
using ZALRAZO.CAD.Serialization;
using System.Runtime.Serialization;

namespace ZALRAZO.CAD.TDXML.Implementation
{
	[Serializable]
    public sealed class Instance3D : ISerializable
    {
        public int id { get; private set; }

        public int aggregatedBy;

        public int instanceOf;

        public string name { get; private set; }

        public Vector3 position;

        public Quaternion rotation;

        public void SetPosRot(float[] matrix)
        {
            // Elements 9 to 11 are the translation, and its z is negated.
            position = new Vector3 (matrix [9], matrix [10], -matrix [11]);

            // Elements 0 to 8 supply the three columns of the rotation part.
            Matrix3x3 rotMatrix = Matrix3x3.CreateFromColumns (new Vector3 (matrix [0], matrix [1], matrix [2]), 
                new Vector3 (matrix [3], matrix [4], matrix [5]),
                new Vector3 (matrix [6], matrix [7], matrix [8]));

            Matrix3x3 flip = Matrix3x3.flip;
            // Flip is applied on both sides of the rotation matrix.
            rotMatrix = flip * rotMatrix * flip;
            this.rotation = rotMatrix.GetQuaternion ();
        }

        public Instance3D(int id, string name)
        {
            this.id = id;
            this.name = name;
            // -1 means no aggregating instance has been set yet.
            aggregatedBy = -1;
        }

		private Instance3D(SerializationInfo info, StreamingContext context)
		{
			var reader = ThreeDXMLReader.GetReader(info);

			// Fields must be read in the same order GetObjectData writes them.
			this.id = reader.ReadInt32();
			this.aggregatedBy  = reader.ReadInt32();
			this.position = reader.ReadVector3();
			this.rotation = reader.ReadQuaternion();
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			var writer = ThreeDXMLWriter.GetWriter();

			writer.Write(this.id);
			writer.Write(this.aggregatedBy);
			writer.Write(this.position);
			writer.Write(this.rotation);

			writer.AddToInfo(info);
		}

        public override string ToString()
        {
            if (name != null && name != "")
                return string.Format("{0} ({1})", name, id);
            else
                return base.ToString();
        }
    }
}
