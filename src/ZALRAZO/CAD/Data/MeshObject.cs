/*
 * Places a named object in its parent by local position and rotation, and lists the representation
 * ids and material ids it uses. It serialises those five fields through ThreeDXMLWriter and reads
 * them back in the same order in its private constructor.
 */
using System;
using System.Runtime.Serialization;
using ZALRAZO.CAD.Data;
using ZALRAZO.CAD.Serialization;
using UnityEngine;

namespace ZALRAZO.CAD.Data
{
	[Serializable]
	public sealed class MeshObject : ISerializable
	{
		/// <summary>
		/// ToString returns this value, so an unnamed object shows as NO_NAME.
		/// </summary>
		public string name = "NO_NAME";
		public Vector3 localPositon;
		public Quaternion localRotation;
		
		public string[] repIds;
		public int[] materialIDs;

		public MeshObject()
		{
		}

		/// <summary>
		/// Must read in the same order GetObjectData writes.
		/// </summary>
		private MeshObject(SerializationInfo info, StreamingContext context)
		{
			ThreeDXMLReader reader = ThreeDXMLReader.GetReader(info);

			name = reader.ReadString();
			localPositon = reader.ReadVector3();
			localRotation = reader.ReadQuaternion();
			
			repIds = reader.ReadStringArray();
			materialIDs = reader.ReadInt32Array();
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			ThreeDXMLWriter writer = ThreeDXMLWriter.GetWriter();

			writer.Write(name);
			writer.Write(localPositon);
			writer.Write(localRotation);

			writer.Write(repIds);
			writer.Write(materialIDs);

			writer.AddToInfo(info);
		}

		public override string ToString()
		{
			return name;
		}
	}
}
