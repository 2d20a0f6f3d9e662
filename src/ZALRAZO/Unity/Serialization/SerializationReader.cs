/*
 * Reads back the binary layout produced by SerializationWriter, with one reader per writer
 * overload that consumes the same fields in the same order. Collections start with an Int32 count
 * where -1 means null. Strings carry a one-byte ObjType tag so that null survives the round trip.
 * ReadObject dispatches on a leading tag byte to the matching typed reader, and for the otherType
 * tag it falls back to LazyBinaryFormatter. GetReader builds a reader over the byte buffer that
 * SerializationWriter.AddToInfo stored under "X", so reads must follow the order of the writes
 * that filled it.
 */
using System;
using System.Runtime.Serialization;
using System.IO;
using System.Collections.Generic;
using ZALRAZO.Utils;
using ZALRAZO.CAD.Serialization;
using UnityEngine;

namespace ZALRAZO.Unity.Serialization
{
	/// <summary>
	/// Inherits BinaryReader's little-endian primitive reads but replaces ReadString with a
	/// tag-checking version, so every ReadString call on this class expects a tag byte before the
	/// string.
	/// </summary>
	public class SerializationReader : BinaryReader
	{
		public SerializationReader(Stream s) : base(s)
		{
		}

		/// <summary>
		/// Wraps the byte array stored under "X" in a new MemoryStream. SerializationInfo.GetValue
		/// throws if that entry is missing, and the cast throws if the entry holds anything other
		/// than byte[].
		/// </summary>
		public static SerializationReader GetReader(SerializationInfo info) {
			return new SerializationReader(new MemoryStream((byte[])info.GetValue("X", typeof(byte[]))));
		}

		/// <summary>
		/// Consumes one tag byte first. With stringType it reads the length-prefixed string; with
		/// any other tag (the writer uses nullType for null) it returns null without reading
		/// further. Example: the bytes stringType, 2, 'a', 'b' yield "ab", while a lone nullType
		/// byte yields null.
		/// </summary>
		public override string ReadString()
		{
			byte test = this.ReadByte();
			if (test == (byte)ObjType.stringType)
			{
				return base.ReadString();
			}
			return null;
		}
		/// <summary>
		/// A count of -1 yields null and 0 yields an empty array. Each element goes through the
		/// tagged ReadString, matching SerializationWriter.Write(string[]).
		/// </summary>
		public string[] ReadStringArray() {
			int count = this.ReadInt32();
			if (count < 0) {
				return null;
			}
			string[] array = new string[count];
			for (int i = 0; i < count; ++i) {
				array[i] = this.ReadString();
			}
			return array;
		}
		public List<string> ReadStringList() {
			int count = this.ReadInt32();
			if (count < 0) {
				return null;
			}
			List<string> list = new List<string>(count);
			for (int i = 0; i < count; ++i) {
				list.Add(this.ReadString());
			}
			return list;
		}
		/// <summary>
		/// Reads the Int32 length, then that many single bytes; -1 gives null and 0 gives a fresh
		/// empty array. Example: 02 00 00 00 0A 0B gives {10, 11}.
		/// </summary>
		public byte[] ReadByteArray() {
			int count = this.ReadInt32();
			if (count > 0) {
				byte[] array = new byte[count];
				for (int i = 0; i < count; ++i) {
					array[i] = this.ReadByte();
				}
				return array;
			} else if (count < 0) {
				return null;
			}
			return new byte[0];
		}
		public List<byte> ReadByteList() {
			int count = this.ReadInt32();
			if (count < 0) {
				return null;
			}
			List<byte> list = new List<byte>(count);
			for (int i = 0; i < count; ++i) {
				list.Add(this.ReadByte());
			}
			return list;
		}
		/// <summary>
		/// The count is in characters, not bytes: ReadChars decodes with the reader's encoding
		/// until count chars are produced, matching the writer's base.Write(char[]).
		/// </summary>
		public char[] ReadCharArray() {
			int count = this.ReadInt32();
			if (count > 0) {
				return this.ReadChars(count);
			} else if (count < 0) {
				return null;
			}
			return new char[0];
		}
		public int[] ReadInt32Array() {
			int count = this.ReadInt32();
			if (count > 0) {
				int[] array = new int[count];
				for (int i = 0; i < count; ++i) {
					array[i] = this.ReadInt32();
				}
				return array;
			} else if (count < 0) {
				return null;
			}
			return new int[0];
		}
		public List<int> ReadInt32List() {
			int count = this.ReadInt32();
			if (count < 0) {
				return null;
			}
			List<int> list = new List<int>(count);
			for (int i = 0; i < count; ++i) {
				list.Add(this.ReadInt32());
			}
			return list;
		}
		/// <summary>
		/// Reads an outer count, then each row as a full ReadInt32Array. Each row therefore carries
		/// its own count and may itself be null or empty.
		/// </summary>
		public int[][] Read2DInt32Array() {
			int count = this.ReadInt32();
			if (count > 0) {
				int[][] ret = new int[count][];
				for (int i = 0; i < count; ++i) {
					ret[i] = this.ReadInt32Array();
				}
				return ret;
			} else if (count < 0) {
				return null;
			}
			return new int[0][];
		}
		/// <summary>
		/// Only the Int64 tick count is stored, so the DateTime(long) constructor returns a value
		/// whose Kind is Unspecified.
		/// </summary>
		public DateTime ReadDateTime() {
			return new DateTime(this.ReadInt64());
		}
		/// <summary>
		/// Reads four floats in r, g, b, a order (16 bytes). C# evaluates constructor arguments
		/// left to right, which keeps the stream order aligned with the parameters.
		/// </summary>
		public Color ReadColor() {
			return new Color(this.ReadSingle(), this.ReadSingle(), this.ReadSingle(), this.ReadSingle());
		}
		public Color[] ReadColorArray() {
			int count = this.ReadInt32();
			if (count < 0) {
				return null;
			}
			Color[] array = new Color[count];
			for (int i = 0; i < count; ++i) {
				array[i] = this.ReadColor();
			}
			return array;
		}
		public List<Color> ReadColorList() {
			int count = this.ReadInt32();
			if (count < 0) {
				return null;
			}
			List<Color> list = new List<Color>(count);
			for (int i = 0; i < count; ++i) {
				list.Add(this.ReadColor());
			}
			return list;
		}
		/// <summary>
		/// Reads x, y, z, w in that order, relying on left-to-right argument evaluation just as
		/// ReadColor does.
		/// </summary>
		public Quaternion ReadQuaternion() {
			return new Quaternion(this.ReadSingle(), this.ReadSingle(), this.ReadSingle(), this.ReadSingle());
		}
		public Quaternion[] ReadQuaternionArray() {
			int count = this.ReadInt32();
			if (count < 0) {
				return null;
			}
			Quaternion[] array = new Quaternion[count];
			for (int i = 0; i < count; ++i) {
				array[i] = this.ReadQuaternion();
			}
			return array;
		}
		public List<Quaternion> ReadQuaternionList() {
			int count = this.ReadInt32();
			if (count < 0) {
				return null;
			}
			List<Quaternion> list = new List<Quaternion>(count);
			for (int i = 0; i < count; ++i) {
				list.Add(this.ReadQuaternion());
			}
			return list;
		}
		/// <summary>
		/// Reads four Vector3 values (48 bytes) in the writer's order: center, max, min, size.
		/// Object initializer assignments run in textual order and each ReadVector3 is evaluated at
		/// its assignment, so reordering these members would feed a different vector to each
		/// property.
		/// </summary>
		public Bounds ReadBounds() {
			return new Bounds {
				center = this.ReadVector3(),
				max = this.ReadVector3(),
				min = this.ReadVector3(),
				size = this.ReadVector3()
			};
		}
		public Bounds[] ReadBoundsArray() {
			int count = this.ReadInt32();
			if (count < 0) {
				return null;
			}
			Bounds[] array = new Bounds[count];
			for (int i = 0; i < count; ++i) {
				array[i] = this.ReadBounds();
			}
			return array;
		}
		public List<Bounds> ReadBoundsList() {
			int count = this.ReadInt32();
			if (count < 0) {
				return null;
			}
			List<Bounds> list = new List<Bounds>(count);
			for (int i = 0; i < count; ++i) {
				list.Add(this.ReadBounds());
			}
			return list;
		}
		/// <summary>
		/// Reads count pairs, each an Int32 key followed by a Bounds. Assigning through the indexer
		/// means a repeated key keeps its last value instead of throwing.
		/// </summary>
		public Dictionary<int, Bounds> ReadBoundsDictionary() {
			int count = this.ReadInt32();
			if (count < 0) {
				return null;
			}
			Dictionary<int, Bounds> dictionary = new Dictionary< int, Bounds>();
			for (int i = 0; i < count; ++i) {
				dictionary[this.ReadInt32()] = this.ReadBounds();
			}
			return dictionary;
		}
		public Vector2 ReadVector2() {
			return new Vector2(this.ReadSingle(), this.ReadSingle());
		}	
		public Vector2[] ReadVector2Array() {
			int count = this.ReadInt32();
			if (count > 0) {
				Vector2[] array = new Vector2[count];
				for (int i = 0; i < count; ++i) {
					array[i] = this.ReadVector2();
				}
				return array;
			} else if (count < 0) {
				return null;
			}
			return new Vector2[0];
		}
		public List<Vector2> ReadVector2List() {
			int count = this.ReadInt32();
			if (count < 0) {
				return null;
			}
			List<Vector2> list = new List<Vector2>(count);
			for (int i = 0; i < count; ++i) {
				list.Add(this.ReadVector2());
			}
			return list;
		}
		/// <summary>
		/// Each inner array is preceded by its own Int32 length, read directly and followed by that
		/// many Vector2 values. An outer count of -1 yields null.
		/// </summary>
		public List<Vector2[]> ReadVector2ListArray() {
			int count = this.ReadInt32();
			if (count < 0) {
				return null;
			}
			List<Vector2[]> list = new List<Vector2[]>(count);
			Vector2[] array = null;
			for (int i = 0; i < count; ++i) {
				array = new Vector2[this.ReadInt32()];
				for (int j = 0; j < array.Length; ++j) {
					array[j] = this.ReadVector2();
				}
				list.Add(array);
			}
			return list;
		}
		public Vector3 ReadVector3() {
			return new Vector3(this.ReadSingle(), this.ReadSingle(), this.ReadSingle());
		}	
		public Vector3[] ReadVector3Array() {
			int count = this.ReadInt32();
			if (count > 0) {
				Vector3[] array = new Vector3[count];
				for (int i = 0; i < count; ++i) {
					array[i] = this.ReadVector3();
				}
				return array;
			} else if (count < 0) {
				return null;
			}
			return new Vector3[0];
		}
		public List<Vector3> ReadVector3List() {
			int count = this.ReadInt32();
			if (count < 0) {
				return null;
			}
			List<Vector3> list = new List<Vector3>(count);
			for (int i = 0; i < count; ++i) {
				list.Add(this.ReadVector3());
			}
			return list;
		}
		public List<Vector3[]> ReadVector3ListArray() {
			int count = this.ReadInt32();
			if (count < 0) {
				return null;
			}
			List<Vector3[]> list = new List<Vector3[]>(count);
			Vector3[] array = null;
			for (int i = 0; i < count; ++i) {
				array = new Vector3[this.ReadInt32()];
				for (int j = 0; j < array.Length; ++j) {
					array[j] = this.ReadVector3();
				}
				list.Add(array);
			}
			return list;
		}
		public Vector4 ReadVector4() {
			return new Vector4(this.ReadSingle(), this.ReadSingle(), this.ReadSingle(), this.ReadSingle());
		}	
		public Vector4[] ReadVector4Array() {
			int count = this.ReadInt32();
			if (count > 0) {
				Vector4[] array = new Vector4[count];
				for (int i = 0; i < count; ++i) {
					array[i] = this.ReadVector4();
				}
				return array;
			} else if (count < 0) {
				return null;
			}
			return new Vector4[0];
		}
		public List<Vector4> ReadVector4List() {
			int count = this.ReadInt32();
			if (count < 0) {
				return null;
			}
			List<Vector4> list = new List<Vector4>(count);
			for (int i = 0; i < count; ++i) {
				list.Add(this.ReadVector4());
			}
			return list;
		}
		public List<Vector4[]> ReadVector4ListArray() {
			int count = this.ReadInt32();
			if (count < 0) {
				return null;
			}
			List<Vector4[]> list = new List<Vector4[]>(count);
			Vector4[] array = null;
			for (int i = 0; i < count; ++i) {
				array = new Vector4[this.ReadInt32()];
				for (int j = 0; j < array.Length; ++j) {
					array[j] = this.ReadVector4();
				}
				list.Add(array);
			}
			return list;
		}
		/// <summary>
		/// Each element is a tagged value read by ReadObject and cast to T, matching WriteGeneric.
		/// The unboxing cast throws InvalidCastException if the tag decodes to another type, for
		/// example an Int32 tag read through ReadList&lt;long&gt;.
		/// </summary>
		public IList<T> ReadList<T>() {
			int count = this.ReadInt32();
			if (count < 0) {
				return null;
			}
			IList<T> list = new List<T>(count);
			for (int i = 0; i < count; ++i) {
				list.Add((T)ReadObject());
			}
			return list;
		}
		public T[] ReadArray<T>() {
			int count = this.ReadInt32();
			if (count < 0) {
				return null;
			}
			T[] array = new T[count];
			for (int i = 0; i < count; ++i) {
				array[i] = (T)ReadObject();
			}
			return array;
		}
		/// <summary>
		/// Keys and values alternate, each as a tagged object. C# evaluates the indexer argument
		/// before the right-hand side, so the key is read before its value, matching the writer's
		/// key-then-value order.
		/// </summary>
		public IDictionary<T, U> ReadDictionary<T, U>() {
			int count = this.ReadInt32();
			if (count < 0) {
				return null;
			}
			IDictionary<T, U> dictionary = new Dictionary<T, U>();
			for (int i = 0; i < count; ++i) {
				dictionary[(T)ReadObject()] = (U)ReadObject();
			}
			return dictionary;
		}
		/// <summary>
		/// Reads the fields in the writer's order: version, creation time, last edit time, then two
		/// tagged strings. firstCreation is set to false so that writing this header back keeps the
		/// stored creation time instead of taking the current time.
		/// </summary>
		public SerializationHeader ReadHeader() {
			SerializationHeader ret = new SerializationHeader();
			ret.version = this.ReadInt32();
			ret.creationTime = this.ReadDateTime();
			ret.lastEditTime = this.ReadDateTime();
			ret.creationAuthor = this.ReadString();
			ret.lastAuthor = this.ReadString();
			ret.firstCreation = false;
			return ret;
		}
		/// <summary>
		/// Reads one ObjType tag byte and returns the boxed value from the matching typed reader.
		/// The string case calls base.ReadString because the tag is already consumed, and the
		/// override would otherwise read a second tag. nullType and any unrecognised tag reach the
		/// default branch and return null after consuming only the tag byte.
		/// </summary>
		public object ReadObject() {
			ObjType curType = (ObjType)this.ReadByte();
			// Little endian = LSB (least significant byte) first.
			switch (curType) {
			case ObjType.charType:
				return this.ReadChar();
			case ObjType.stringType:
				return base.ReadString();
			case ObjType.boolType:
				return this.ReadBoolean();
			case ObjType.byteType:
				return this.ReadByte();
			case ObjType.uint16Type:
				return this.ReadUInt16();
			case ObjType.uint32Type:
				return this.ReadUInt32();
			case ObjType.uint64Type:
				return this.ReadUInt64();
			case ObjType.sbyteType:
				return this.ReadSByte();
			case ObjType.int16Type:
				return this.ReadInt16();
			case ObjType.int32Type:
				return this.ReadInt32();
			case ObjType.int64Type:
				return this.ReadInt64();
			case ObjType.singleType:
				return this.ReadSingle();
			case ObjType.doubleType:
				return this.ReadDouble();
			case ObjType.decimalType:
				return this.ReadDecimal();
			case ObjType.dateTimeType:
				return this.ReadDateTime();
			case ObjType.byteArrayType:
				return this.ReadByteArray();
			case ObjType.charArrayType:
				return this.ReadCharArray();
			case ObjType.colorType:
				return this.ReadColor();
			case ObjType.quaternionType:
				return this.ReadQuaternion();
			case ObjType.vector3Type:
				return this.ReadVector3();
			case ObjType.vector3ArrayType:
				return this.ReadVector3Array();
			case ObjType.vector2Type:
				return this.ReadVector2();
			case ObjType.vector2ArrayType:
				return this.ReadVector2Array();
			case ObjType.otherType:
				// Everything after the otherType tag is handed to LazyBinaryFormatter, which reads
				// straight from BaseStream. Where the stream is left afterwards depends on how
				// much that formatter consumes.
				return LazyBinaryFormatter.Create().Deserialize(this.BaseStream);
			default:
				break;
			}
			return null;
		}
	}
}
