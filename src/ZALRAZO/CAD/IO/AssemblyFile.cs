/*
 * Serves as the top-level saved form of a loaded CAD file. For 3DXML it carries images, colours,
 * material references, all mesh data and the root assembly; for STL it carries only mesh data.
 * Saving writes the type byte and file name first, then the branch for that type, reporting
 * progress through Logging. Loading reads the same byte to pick the matching branch, so both sides
 * must keep the same order for each type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ZALRAZO.CAD.Data;
using ZALRAZO.CAD.Serialization;
using ZALRAZO.Unity.SystemProcess;
using UnityEngine;
namespace ZALRAZO.CAD.IO
{
	[Serializable]
	public sealed class AssemblyFile : ISerializable
	{
		public enum Type : byte
		{
			_3DXML = 0,
			STL = 1
		}

		public Type fileType;

		public string fileName = "NO_NAME";

		public List<CATRepresentationImage> images;

		/// <summary>
		/// Not created by the default constructor; it is filled only on load.
		/// </summary>
		public List<Color> colors;

		public List<CATMaterialReference> materials;

		public MeshData[] meshDatas = null;

		public Assembly mainAssembly;

		public AssemblyFile()
		{
			images = new List<CATRepresentationImage>();
			materials = new List<CATMaterialReference>();
			mainAssembly = new Assembly();
		}

		private AssemblyFile(SerializationInfo info, StreamingContext context)
		{
			ThreeDXMLReader reader = ThreeDXMLReader.GetReader(info);

			#region Loading

			fileType = (Type)reader.ReadByte();
			fileName = reader.ReadString();

			// An unrecognised type byte reads nothing further, leaving images, colors, materials,
			// meshDatas and mainAssembly null.
			switch (fileType)
			{
				case Type._3DXML:
				{
					images = reader.ReadList<CATRepresentationImage>() as List<CATRepresentationImage>;
					colors = reader.ReadColorList();
					materials = reader.ReadList<CATMaterialReference>() as List<CATMaterialReference>;

					meshDatas = reader.ReadMeshDataArray();
					mainAssembly = reader.ReadObject() as Assembly;

					Logging.Text("Main assembly name", (mainAssembly == null) ? "null" : mainAssembly.name);
				}
				break;
				case Type.STL:
				{
					meshDatas = reader.ReadMeshDataArray();
				}
				break;
			}

			#endregion

			reader.Close();
			reader = null;

			GC.Collect();
		}

		public MeshData GetMeshDataFromID(string id)
		{
			string repId = "";
			string[] arrayId = id.Split('_');

			if (arrayId.Length > 1)
			{
				repId = arrayId[1];
			}

            // Scans linearly and returns the first mesh whose repId equals the whole id, or null
            // when none matches; meshDatas must be set.
            for (int i = 0; i < meshDatas.Length; i++)
			{
				if (meshDatas[i].repId == id)
				{
					return meshDatas[i];
				}
			}

			return null;
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			ThreeDXMLWriter writer = ThreeDXMLWriter.GetWriter();

			string operation = "Serializing assembly file";
			Logging.Progress(operation, string.Empty, 0);

			#region Writing

			Logging.Progress(operation, string.Empty, 0.1f);

			// Written as a single byte, so the loader can choose its branch before reading
			// anything else.
			writer.Write((byte)fileType);

			Logging.Progress(operation, string.Empty, 0.2f);

			writer.Write(fileName);

			if (fileType == Type._3DXML)
			{
				Logging.Progress(operation, string.Empty, 0.3f);
				writer.WriteGeneric(images);
				Logging.Progress(operation, string.Empty, 0.4f);
				// The colour list written here is the static ColorMaterial.colors, which loading
				// restores into the instance colors field.
				writer.Write(ColorMaterial.colors);
				Logging.Progress(operation, string.Empty, 0.5f);
				writer.WriteGeneric(materials);
				Logging.Progress(operation, string.Empty, 0.6f);
				writer.Write(meshDatas);
				Logging.Progress(operation, string.Empty, 0.8f);
				writer.WriteObject(mainAssembly);
			}

			if (fileType == Type.STL)
			{
				Logging.Progress(operation, string.Empty, 0.3f);
				writer.Write(meshDatas);
			}

			#endregion

			writer.AddToInfo(info);

			Logging.ProgressDone(operation);
		}
	}
}
