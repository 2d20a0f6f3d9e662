using System.IO;
using System.Runtime.Serialization;
using ZALRAZO.CAD.Data;
using ZALRAZO.Unity.Serialization;

namespace ZALRAZO.CAD.Serialization
{
	/// <summary>
	/// Writes the "X" block of the CAD classes: the layout of SerializationWriter, plus the mesh
	/// arrays (MeshData is not [Serializable], so each mesh writes its own block).
	/// </summary>
	public sealed class ThreeDXMLWriter : SerializationWriter
	{
		public ThreeDXMLWriter(Stream s) : base(s)
		{
		}

		public static new ThreeDXMLWriter GetWriter()
		{
			return new ThreeDXMLWriter(new MemoryStream(1024));
		}

		public void Write(MeshData[] array)
		{
			if (array == null)
			{
				base.Write(-1);
				return;
			}
			base.Write(array.Length);
			for (int i = 0; i < array.Length; ++i)
			{
				var info = new SerializationInfo(typeof(MeshData), new FormatterConverter());
				array[i].GetObjectData(info, new StreamingContext(StreamingContextStates.All));
				Write((byte[])info.GetValue("X", typeof(byte[])));
			}
		}
	}
}
