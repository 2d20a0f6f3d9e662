/*
 * Forms one node of an assembly tree: a name, a base id, child mesh objects, and sub-assemblies
 * keyed by the Instance3D that places them. It serialises through ThreeDXMLWriter and reads back
 * in the same order in its private constructor. That constructor does not restore
 * child3DInstances.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using ZALRAZO.CAD.Data;
using ZALRAZO.CAD.TDXML.Implementation;
using ZALRAZO.CAD.Serialization;

namespace ZALRAZO.CAD.IO
{
	[Serializable]
	public sealed class Assembly : ISerializable
	{
		public bool isRoot = false;
		public int  baseId;

		public string name;

		/// <summary>
		/// Not serialised, so it is null after a reload.
		/// </summary>
		public IList<Instance3D> child3DInstances;
		public Dictionary<Instance3D, Assembly> assemblies;

		public IList<MeshObject> childObjects;

		public Assembly()
		{
			child3DInstances = new List<Instance3D>();
			assemblies = new Dictionary<Instance3D, Assembly>();
			childObjects = new List<MeshObject>();
		}

		private Assembly(SerializationInfo info, StreamingContext context)
		{
			ThreeDXMLReader reader = ThreeDXMLReader.GetReader(info);
			
			isRoot = reader.ReadBoolean();
			baseId = reader.ReadInt32();
			name = reader.ReadString();
			// The as casts give null if the reader returns a different collection type.
			assemblies = reader.ReadDictionary<Instance3D, Assembly>() as Dictionary<Instance3D, Assembly>;
			childObjects = reader.ReadList<MeshObject>() as List<MeshObject>;
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			ThreeDXMLWriter writer = ThreeDXMLWriter.GetWriter();

			writer.Write(isRoot);
			writer.Write(baseId);
			writer.Write(name);
			writer.Write<Instance3D, Assembly>(assemblies);
			writer.WriteGeneric(childObjects);

			writer.AddToInfo(info);
		}

		public override string ToString()
		{
			return string.Format("{0}", name);
		}
	}
}
