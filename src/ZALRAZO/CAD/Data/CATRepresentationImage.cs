/*
 * Holds an image's id, name, format and bytes, and serializes them through ISerializable: a
 * ThreeDXMLWriter puts the values into the SerializationInfo, and a ThreeDXMLReader reads them
 * back in the same order.
 */
using System;
using System.Runtime.Serialization;
using ZALRAZO.CAD.Serialization;
using UnityEngine;

namespace ZALRAZO.CAD.Data
{
    [Serializable]
    public sealed class CATRepresentationImage : ISerializable
    {
        public CATRepresentationImage()
        {
        }

        private CATRepresentationImage(SerializationInfo info, StreamingContext context)
        {
            ThreeDXMLReader reader = ThreeDXMLReader.GetReader(info);
            // Fields are read in the same order GetObjectData writes them (id, name, format,
            // buffer), so changing one sequence without the other breaks the round trip.
            id = reader.ReadInt32();
            name = reader.ReadString();
            format = reader.ReadString();
            buffer = reader.ReadByteArray();
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            ThreeDXMLWriter writer = ThreeDXMLWriter.GetWriter();
            writer.Write(id);
            writer.Write(name);
            writer.Write(format);
            writer.Write(buffer);
            writer.AddToInfo(info);
        }
        public int id;
        public string name = string.Empty;
        public string format;
        public string repFile;
        public byte[] buffer;
    }
}
