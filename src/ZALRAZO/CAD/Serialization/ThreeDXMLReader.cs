using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using ZALRAZO.CAD.Data;
using ZALRAZO.Unity.Serialization;

namespace ZALRAZO.CAD.Serialization
{
	/// <summary>
	/// Reads the "X" block of the CAD classes: the layout of SerializationReader, plus the mesh
	/// arrays that ThreeDXMLWriter frames.
	/// </summary>
	public sealed class ThreeDXMLReader : SerializationReader
	{
		public ThreeDXMLReader(Stream s) : base(s)
		{
		}

		public static new ThreeDXMLReader GetReader(SerializationInfo info)
		{
			return new ThreeDXMLReader(new MemoryStream((byte[])info.GetValue("X", typeof(byte[]))));
		}

		public List<int> ReadIntList()
		{
			return ReadInt32List();
		}

		/// <summary>
		/// A count (-1 for null), then each mesh's own "X" block as a byte array.
		/// </summary>
		public MeshData[] ReadMeshDataArray()
		{
			int count = ReadInt32();
			if (count < 0)
			{
				return null;
			}
			var array = new MeshData[count];
			for (int i = 0; i < count; ++i)
			{
				var info = new SerializationInfo(typeof(MeshData), new FormatterConverter());
				info.AddValue("X", ReadByteArray(), typeof(byte[]));
				array[i] = new MeshData(info, new StreamingContext(StreamingContextStates.All));
			}
			return array;
		}
	}
}
