/*
 * Data types for a parsed 3DXML model. ThreeDXMLImplementation groups the lists of references,
 * instances, representations, images and materials. Header, InstanceRep and ReferenceRep are plain
 * field holders. MaterialReference is built from an XML element and writes itself through its own
 * writer/reader pair for binary serialization.
 */
using System.Collections.Generic;
using ZALRAZO.CAD.TDXML.Implementation.ModelRep;
using JetBrains.Annotations;
using System;
using System.Xml.Linq;
using ZALRAZO.CAD.Data;
using ZALRAZO.CAD.Serialization;
using ZALRAZO.Unity.SystemProcess;

namespace ZALRAZO.CAD.TDXML.Implementation
{
	[Serializable]
	public sealed class MaterialReference : System.Runtime.Serialization.ISerializable
	{
		public int id;
		public int channel;
		public BLEND_TYPE blendType = BLEND_TYPE.REPLACE;

		public MaterialReference(int id, XElement xelement)
		{
			this.id = id;
			// mappingChannel is required: a missing attribute throws on .Value, and a non-numeric
			// value makes int.Parse throw.
			this.channel = int.Parse(xelement.Attribute(XName.Get("mappingChannel")).Value);

			// blendType is optional; when it is absent, the REPLACE default from the field
			// initializer is kept.
			var blend = xelement.Attribute(XName.Get("blendType"));
			if(blend != null)
			{
				this.blendType = (BLEND_TYPE)Enum.Parse(typeof(BLEND_TYPE), blend.Value);
			}
		}

		/// <summary>
		/// Reads in the same order GetObjectData writes: id, channel, then blend type stored as an
		/// int of its byte value.
		/// </summary>
		MaterialReference(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			var reader = ThreeDXMLReader.GetReader(info);
			id = reader.ReadInt32();
			channel = reader.ReadInt32();
			blendType = (BLEND_TYPE)(byte)reader.ReadInt32();
		}

		/// <summary>
		/// Any change to the field order here must be mirrored in the deserialization constructor.
		/// </summary>
		public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			var writer = ThreeDXMLWriter.GetWriter();
			writer.Write(id);
			writer.Write(channel);
			writer.Write((int)(byte)blendType);
			writer.AddToInfo(info);
		}
	}

	sealed class ThreeDXMLImplementation
	{
		public List<Reference3D> ThreeDReferences;
		public List<Instance3D> ThreeDInstances;
		public List<InstanceRep> InstanceReps;
		public List<ReferenceRep> ReferenceReps;
		public List<CATRepresentationImage> ImageReferences;

		public List<CATMaterialReference> MaterialReferences;
	}

	sealed class Header
	{
		[CanBeNull]
		public string name;
		[CanBeNull]
		public string schema;
		[CanBeNull]
		public string author;
		public DateTime created;
	}

	sealed class InstanceRep
	{
		public int aggregatedBy;
		public int instanceOf;
	}

	public sealed class Reference3D
	{
		public int id;
		[CanBeNull]
		public string name;
		public bool has3DModel = false;

		public Reference3D(int id, [CanBeNull]string name)
		{
			this.id = id;
			this.name = name;
		}

		/// <summary>
		/// Falls back to the type name when name is null or empty.
		/// </summary>
		public override string ToString()
		{
			if(this.name != null && this.name != "")
			{
				return this.name;
			}
			return base.ToString();
		}
	}

	sealed class ReferenceRep
	{
		public int id;
		[CanBeNull]
		public string name;
		[CanBeNull]
		public Shell shell;
	}
}
