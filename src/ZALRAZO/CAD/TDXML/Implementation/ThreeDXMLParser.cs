/*
 * Data types filled while parsing a 3DXML file: a header, reference and instance links, named 3D
 * references, placed 3D instances, material references, and a container holding the parsed lists.
 * Instance3D and MaterialReference serialize themselves through ThreeDXMLWriter and read back
 * through ThreeDXMLReader in the same field order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Linq;
using ZALRAZO.CAD.Data;
using ZALRAZO.CAD.Serialization;
using ZALRAZO.CAD.TDXML.Implementation.ModelRep;
using ZALRAZO.Unity.SystemProcess;
using ZALRAZO.Utils.Threading;
using UnityEngine;

namespace ZALRAZO.CAD.TDXML.Implementation
{
    internal sealed class Header
    {
        public String name;
        public String schema;
        public String author;
        public DateTime created;
    }

    /// <summary>
    /// Pairs a representation id and name with the Shell that builds its mesh; Shell copies id and
    /// name into the MeshData.
    /// </summary>
    internal sealed class ReferenceRep
    {
        public int id;
        public String name;
        public Shell shell;
    }

    internal sealed class InstanceRep
    {
        public int aggregatedBy;
        public int instanceOf;
    }

    public sealed class Reference3D
    {
        public int id;
        public String name;
        public Boolean has3DModel;

        public Reference3D(int id, String name)
        {
            this.id = id;
            this.name = name;
        }

        public override String ToString()
        {
            if (name != null && name != String.Empty) return name;
            return base.ToString();
        }
    }

    [Serializable]
    public sealed class Instance3D : ISerializable
    {
        public int id { get; private set; }
        public String name { get; private set; }
        public int aggregatedBy;
        public int instanceOf;

        public Vector3 position;
        public Quaternion rotation;

        /// <summary>
        /// aggregatedBy starts at -1 while instanceOf stays 0 until set by the caller.
        /// </summary>
        public Instance3D(int id, String name)
        {
            this.id = id;
            this.name = name;
            aggregatedBy = -1;
        }

        /// <summary>
        /// Reads in the order GetObjectData writes. Name and instanceOf are not serialized, so
        /// after reading they are null and 0.
        /// </summary>
        private Instance3D(SerializationInfo info, StreamingContext context)
        {
            var reader = ThreeDXMLReader.GetReader(info);
            id = reader.ReadInt32();
            aggregatedBy = reader.ReadInt32();
            position = reader.ReadVector3();
            rotation = reader.ReadQuaternion();
        }

        /// <summary>
        /// Expects at least 12 floats: the first nine are the three columns of the rotation matrix,
        /// and the last three are the translation, whose z is negated.
        /// </summary>
        public void SetPosRot(Single[] matrix)
        {
            position = new Vector3(matrix[9], matrix[10], -matrix[11]);

            var A = Matrix3x3.CreateFromColumns(new Vector3(matrix[0], matrix[1], matrix[2]),
                                                new Vector3(matrix[3], matrix[4], matrix[5]),
                                                new Vector3(matrix[6], matrix[7], matrix[8]));
            var B = Matrix3x3.flip;
            // The rotation is wrapped on both sides by Matrix3x3.flip before being converted to a
            // quaternion.
            A = B * A * B;
            rotation = A.GetQuaternion();
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The write order here must match the deserialization constructor, or fields come back
            // swapped.
            var writer = ThreeDXMLWriter.GetWriter();
            writer.Write(id);
            writer.Write(aggregatedBy);
            writer.Write(position);
            writer.Write(rotation);
            writer.AddToInfo(info);
        }

        public override String ToString()
        {
            if (name != null && name != String.Empty) return String.Format("{0} ({1})", name, id);
            return base.ToString();
        }
    }

    [Serializable]
    public sealed class MaterialReference : ISerializable
    {
        public int id;
        public int channel;
        public BLEND_TYPE blendType;

        public MaterialReference(int id, XElement xelement)
        {
            this.id = id;
            // mappingChannel must be present and numeric. blendType is optional and stays at the
            // enum's default when absent; when present it must name a BLEND_TYPE member exactly.
            channel = Int32.Parse(xelement.Attribute(XName.Get("mappingChannel")).Value);
            XAttribute attribute = xelement.Attribute(XName.Get("blendType"));
            if (attribute != null) blendType = (BLEND_TYPE) Enum.Parse(typeof (BLEND_TYPE), attribute.Value);
        }

        private MaterialReference(SerializationInfo info, StreamingContext context)
        {
            var reader = ThreeDXMLReader.GetReader(info);
            id = reader.ReadInt32();
            channel = reader.ReadInt32();
            blendType = (BLEND_TYPE) reader.ReadInt32();
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Written as id, channel, then blendType as an integer, matching the private
            // constructor's read order.
            var writer = ThreeDXMLWriter.GetWriter();
            writer.Write(id);
            writer.Write(channel);
            writer.Write((Int32) blendType);
            writer.AddToInfo(info);
        }
    }

    internal sealed class ThreeDXMLImplementation
    {
        public List<Reference3D> ThreeDReferences;
        public List<Instance3D> ThreeDInstances;
        public List<InstanceRep> InstanceReps;
        public List<ReferenceRep> ReferenceReps;
        public List<CATRepresentationImage> ImageReferences;
        public List<CATMaterialReference> MaterialReferences;
    }
}
