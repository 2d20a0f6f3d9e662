/*
 * Holds material data loaded from a 3DXML archive. This covers embedded images with their raw
 * bytes and format, material references that point at an image by id and carry an ambient colour,
 * and a process-wide colour list. Images and material references serialise through ThreeDXMLWriter
 * and are read back in matching order by private constructors.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ZALRAZO.CAD.Serialization;
using UnityEngine;

namespace ZALRAZO.CAD.Data
{
	public sealed class ColorMaterial
	{
		/// <summary>
		/// Static, so every loaded file adds to and sees the same list; AssemblyFile writes this
		/// list when saving.
		/// </summary>
		public static List<Color> colors = new List<Color>();

		public ColorMaterial()
		{
		}
	}

	[Serializable]
	public sealed class CATRepresentationImage : ISerializable
	{
		public int id;
		public string name = "";
		public string format;
		/// <summary>
		/// repFile is not written, so a reloaded image has only id, name, format and buffer.
		/// </summary>
		public string repFile;
		public byte[] buffer;

		public CATRepresentationImage()
		{
		}

		private CATRepresentationImage(SerializationInfo info, StreamingContext context)
		{
			ThreeDXMLReader reader = ThreeDXMLReader.GetReader(info);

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
	}

	[Serializable]
	public sealed class CATMaterialReference : ISerializable
	{
        public int rId;
        /// <summary>
        /// -1 marks a material with no image.
        /// </summary>
        public int imageId = -1;
		public string repFile;
		public Color ambientColor;
		public float alpha = 1f;
		public bool isVertex = false;

		public CATMaterialReference()
		{
		}

		/// <summary>
		/// repFile is not serialised, so a reloaded material has no repFile. alpha is taken back
		/// from ambientColor, which carries it in its alpha.
		/// </summary>
		private CATMaterialReference(SerializationInfo info, StreamingContext context)
		{
			ThreeDXMLReader reader = ThreeDXMLReader.GetReader(info);

            rId = reader.ReadInt32();
            imageId = reader.ReadInt32();
			ambientColor = reader.ReadColor();
			alpha = ambientColor.a;
			isVertex = reader.ReadBoolean();
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			ThreeDXMLWriter writer = ThreeDXMLWriter.GetWriter();

			writer.Write(rId);
			writer.Write(imageId);
			writer.Write(ambientColor);
			writer.Write(isVertex);

			writer.AddToInfo(info);
		}
	}
}
