/*
 * Writes values to a binary stream in the layout SerializationReader reads back, with one overload
 * per supported type. Collections are prefixed by an Int32 count, with -1 for null, and strings
 * carry an ObjType tag byte. WriteObject tags a boxed value by its runtime type name and sends
 * unlisted types to LazyBinaryFormatter. GetWriter starts a writer over a MemoryStream, and
 * AddToInfo copies everything written so far into a SerializationInfo under "X" for
 * SerializationReader.GetReader.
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
	/// Overrides Write(string), Write(byte[]) and Write(char[]) from BinaryWriter, so calls through
	/// those signatures add tags or length prefixes that plain BinaryWriter output lacks.
	/// </summary>
	public class SerializationWriter : BinaryWriter
	{
		public SerializationWriter(Stream s) : base(s)
		{
		}

		/// <summary>
		/// The 1024 is only the MemoryStream's initial capacity and the stream grows as needed.
		/// AddToInfo depends on this writer being backed by a MemoryStream.
		/// </summary>
		public static SerializationWriter GetWriter() {
			return new SerializationWriter(new MemoryStream(1024));
		}

		/// <summary>
		/// A null string becomes a single nullType byte. Otherwise a stringType byte precedes
		/// base.Write's 7-bit length prefix and the UTF-8 bytes. Example: "ab" takes four bytes:
		/// tag, 2, 'a', 'b'.
		/// </summary>
		public override void Write(string str)
		{
			if (str == null)
			{
				base.Write((byte)ObjType.nullType);
				return;
			}
			base.Write((byte)ObjType.stringType);
			base.Write(str);
		}
		public void Write(string[] array) {
			if (array == null) {
				base.Write(-1);
				return;
			}
			base.Write(array.Length);
			for (int i = 0; i < array.Length; ++i) {
				Write(array[i]);
			}
		}
		public void Write(List<string> list) {
			if (list == null) {
				base.Write(-1);
				return;
			}
			base.Write(list.Count);
			for (int i = 0; i < list.Count; ++i) {
				Write(list[i]);
			}
		}
		/// <summary>
		/// BinaryWriter.Write(byte[]) emits only the raw bytes; this override writes an Int32
		/// length first (-1 for null) so that ReadByteArray can size its result.
		/// </summary>
		public override void Write(byte[] b) {
			if (b == null) {
				base.Write(-1);
				return;
			}
			base.Write(b.Length);
			for (int i = 0 ; i < b.Length; ++i) {
 			   	base.Write(b[i]);
			}
		}
		public void Write(List<byte> list) {
			if (list == null) {
				base.Write(-1);
				return;
			}
			base.Write(list.Count);
			for (int i = 0 ; i < list.Count; ++i) {
 			   	base.Write(list[i]);
			}
		}
		/// <summary>
		/// Writes the character count, not the encoded byte length, then the chars encoded with the
		/// writer's encoding. An empty array writes only the count 0.
		/// </summary>
		public override void Write(char[] c) {
			if (c == null) {
				base.Write(-1);
				return;
			}
			int count = c.Length;
			base.Write(count);
			if (count > 0) {
				base.Write(c);
			}
		}
		/// <summary>
		/// Example: {5, 7} writes 02 00 00 00, 05 00 00 00, 07 00 00 00, which is 12 bytes in all;
		/// null writes only FF FF FF FF.
		/// </summary>
		public void Write(int[] array) {
			if (array == null) {
				base.Write(-1);
				return;
			}
			base.Write(array.Length);
			for (int i = 0; i < array.Length; ++i) {
				base.Write(array[i]);
			}
		}
		public void Write(List<int> list) {
			if (list == null) {
				base.Write(-1);
				return;
			}
			base.Write(list.Count);
			for (int i = 0; i < list.Count; ++i) {
				base.Write(list[i]);
			}
		}
		/// <summary>
		/// Each row goes through Write(int[]), so every row is length-prefixed on its own and may
		/// be null.
		/// </summary>
		public void Write(int[][] array) {
			if (array == null) {
				base.Write(-1);
				return;
			}
			base.Write(array.Length);
			for (int i = 0; i < array.Length; ++i) {
				Write(array[i]);
			}
		}
		/// <summary>
		/// Stores only the Ticks value (8 bytes); DateTime.Kind is not written.
		/// </summary>
		public void Write(DateTime dt) {
			base.Write(dt.Ticks);
		}
		public void Write(Color c) {
			base.Write(c.r);
			base.Write(c.g);
			base.Write(c.b);
			base.Write(c.a);
		}
		public void Write(Color[] array) {
			if (array == null) {
				base.Write(-1);
				return;
			}
			base.Write(array.Length);
			for (int i = 0; i < array.Length; ++i) {
				Write(array[i]);
			}
		}
		public void Write(List<Color> list) {
			if (list == null) {
				base.Write(-1);
				return;
			}
			base.Write(list.Count);
			for (int i = 0; i < list.Count; ++i) {
				Write(list[i]);
			}
		}
		public void Write(Quaternion q) {
			base.Write(q.x);
			base.Write(q.y);
			base.Write(q.z);
			base.Write(q.w);
		}
		public void Write(Quaternion[] array) {
			if (array == null) {
				base.Write(-1);
				return;
			}
			base.Write(array.Length);
			for (int i = 0; i < array.Length; ++i) {
				Write(array[i]);
			}
		}
		public void Write(List<Quaternion> list) {
			if (list == null) {
				base.Write(-1);
				return;
			}
			base.Write(list.Count);
			for (int i = 0; i < list.Count; ++i) {
				Write(list[i]);
			}
		}
		/// <summary>
		/// Writes four Vector3 values (48 bytes) in the order center, max, min, size, and
		/// ReadBounds consumes them in the same order.
		/// </summary>
		public void Write(Bounds b) {
			Write(b.center);
			Write(b.max);
			Write(b.min);
			Write(b.size);
		}
		public void Write(Bounds[] array) {
			if (array == null) {
				base.Write(-1);
				return;
			}
			base.Write(array.Length);
			for (int i = 0; i < array.Length; ++i) {
				Write(array[i]);
			}
		}
		public void Write(List<Bounds> list) {
			if (list == null) {
				base.Write(-1);
				return;
			}
			base.Write(list.Count);
			for (int i = 0; i < list.Count; ++i) {
				Write(list[i]);
			}
		}
		/// <summary>
		/// Each entry is an Int32 key followed by 48 bytes of Bounds. The count written first is
		/// d.Count, which equals the number of pairs that follow.
		/// </summary>
		public void Write(Dictionary<int, Bounds> d) {
			if (d == null) {
				base.Write(-1);
				return;
			}
			base.Write(d.Count);
			foreach (var pair in d) {
				base.Write(pair.Key);
				Write(pair.Value);
			}
		}
		public void Write(Vector2 v) {
			base.Write(v.x);
			base.Write(v.y);
		}
		public void Write(Vector2[] array) {
			if (array == null) {
				base.Write(-1);
				return;
			}
			base.Write(array.Length);
			for (int i = 0; i < array.Length; ++i) {
				Write(array[i]);
			}
		}
		public void Write(List<Vector2> list) {
			if (list == null) {
				base.Write(-1);
				return;
			}
			base.Write(list.Count);
			for (int i = 0; i < list.Count; ++i) {
				Write(list[i]);
			}
		}
		/// <summary>
		/// Each inner array goes through Write(Vector2[]), giving it the Int32 length prefix that
		/// ReadVector2ListArray reads before its elements.
		/// </summary>
		public void Write(List<Vector2[]> list) {
			if (list == null) {
				base.Write(-1);
				return;
			}
			base.Write(list.Count);
			for (int i = 0; i < list.Count; ++i) {
				Write(list[i]);
			}
		}
		public void Write(Vector3 v) {
			base.Write(v.x);
			base.Write(v.y);
			base.Write(v.z);
		}
		public void Write(Vector3[] array) {
			if (array == null) {
				base.Write(-1);
				return;
			}
			base.Write(array.Length);
			for (int i = 0; i < array.Length; ++i) {
				Write(array[i]);
			}
		}
		public void Write(List<Vector3> list) {
			if (list == null) {
				base.Write(-1);
				return;
			}
			base.Write(list.Count);
			for (int i = 0; i < list.Count; ++i) {
				Write(list[i]);
			}
		}
		public void Write(List<Vector3[]> list) {
			if (list == null) {
				base.Write(-1);
				return;
			}
			base.Write(list.Count);
			for (int i = 0; i < list.Count; ++i) {
				Write(list[i]);
			}
		}
		public void Write(Vector4 v) {
			base.Write(v.x);
			base.Write(v.y);
			base.Write(v.z);
			base.Write(v.w);
		}
		public void Write(Vector4[] array) {
			if (array == null) {
				base.Write(-1);
				return;
			}
			base.Write(array.Length);
			for (int i = 0; i < array.Length; ++i) {
				Write(array[i]);
			}
		}
		public void Write(List<Vector4> list) {
			if (list == null) {
				base.Write(-1);
				return;
			}
			base.Write(list.Count);
			for (int i = 0; i < list.Count; ++i) {
				Write(list[i]);
			}
		}
		public void Write(List<Vector4[]> list) {
			if (list == null) {
				base.Write(-1);
				return;
			}
			base.Write(list.Count);
			for (int i = 0; i < list.Count; ++i) {
				Write(list[i]);
			}
		}
		/// <summary>
		/// Each item is written with WriteObject, so every element carries its own ObjType tag and
		/// ReadList&lt;T&gt; or ReadArray&lt;T&gt; can read it back.
		/// </summary>
		public void WriteGeneric<T>(ICollection<T> list) {
			if (list == null) {
				base.Write(-1);
				return;
			}
			base.Write(list.Count);
			foreach (T val in list) {
				WriteObject(val);
			}
		}
		/// <summary>
		/// Keys and values alternate as tagged objects, key first, matching the order in which
		/// ReadDictionary reads them.
		/// </summary>
		public void Write<T, U>(IDictionary<T, U> d) {
			if (d == null) {
				base.Write(-1);
				return;
			}
			base.Write(d.Count);
			foreach (KeyValuePair<T, U> kvp in d) {
				WriteObject(kvp.Key);
				WriteObject(kvp.Value);
			}
		}
		/// <summary>
		/// The creation time is the current local time when firstCreation is set, and the stored
		/// creationTime otherwise. The last edit time written is always DateTime.Now, whatever
		/// lastEditTime holds.
		/// </summary>
		public void Write(SerializationHeader header) {
			base.Write(header.version);
			if (header.firstCreation) {
				Write(DateTime.Now);
			} else {
				Write(header.creationTime);
			}
			Write(DateTime.Now);
			Write(header.creationAuthor);
			Write(header.lastAuthor);
		}

		/// <summary>
		/// Dispatches on the short runtime type name, so only exact name matches reach a typed
		/// case. A subclass or any type not listed is written as otherType followed by
		/// LazyBinaryFormatter output. Typed cases write the tag and then the payload with no
		/// further tag, which is why the String case calls base.Write rather than the tagged
		/// override. A null object becomes a lone nullType byte, which ReadObject maps back to
		/// null.
		/// </summary>
		public void WriteObject(object obj) {
			// Little endian = LSB (least significant byte) first.
			if (obj == null) {
				base.Write((byte)ObjType.nullType);
				return;
			}
			switch (obj.GetType().Name) {
			case "Boolean":
				base.Write((byte)ObjType.boolType);
				base.Write((Boolean)obj);
				break;
			case "Byte":
				base.Write((byte)ObjType.byteType);
				base.Write((Byte)obj);
				break;
			case "UInt16":
				base.Write((byte)ObjType.uint16Type);
				base.Write((UInt16)obj);
				break;
			case "UInt32":
				base.Write((byte)ObjType.uint32Type);
				base.Write((UInt32)obj);
				break;
			case "UInt64":
				base.Write((byte)ObjType.uint64Type);
				base.Write((UInt64)obj);
				break;
			case "SByte":
				base.Write((byte)ObjType.sbyteType);
				base.Write((SByte)obj);
				break;
			case "Int16":
				base.Write((byte)ObjType.int16Type);
				base.Write((Int16)obj);
				break;
			case "Int32":
				base.Write((byte)ObjType.int32Type);
				base.Write((Int32)obj);
				break;
			case "Int64":
				base.Write((byte)ObjType.int64Type);
				base.Write((Int64)obj);
				break;
			case "Char":
				base.Write((byte)ObjType.charType);
				base.Write((Char)obj);
				break;
			case "String":
				base.Write((byte)ObjType.stringType);
				base.Write((String)obj);
				break;
			case "Single":
				base.Write((byte)ObjType.singleType);
				base.Write((Single)obj);
				break;
			case "Double":
				base.Write((byte)ObjType.doubleType);
				base.Write((Double)obj);
				break;
			case "Decimal":
				base.Write((byte)ObjType.decimalType);
				base.Write((Decimal)obj);
				break;
			case "DateTime":
				base.Write((byte)ObjType.dateTimeType);
				Write((DateTime)obj);
				break;
			case "Byte[]":
				base.Write((byte)ObjType.byteArrayType);
				Write((Byte[])obj);
				break;
			case "Char[]":
				base.Write((byte)ObjType.charArrayType);
				Write((Char[])obj);
				break;
			case "Color":
				base.Write((byte)ObjType.colorType);
				Write((Color)obj);
				break;
			case "Quaternion":
				base.Write((byte)ObjType.quaternionType);
				Write((Quaternion)obj);
				break;
			case "Vector3":
				base.Write((byte)ObjType.vector3Type);
				Write((Vector3)obj);
				break;
			case "Vector3[]":
				base.Write((byte)ObjType.vector3ArrayType);
				Write((Vector3[])obj);
				break;
			case "Vector2":
				base.Write((byte)ObjType.vector2Type);
				Write((Vector2)obj);
				break;
			case "Vector2[]":
				base.Write((byte)ObjType.vector2ArrayType);
				Write((Vector2[])obj);
				break;
			default:
				base.Write((byte)ObjType.otherType);
				// Serializes directly onto BaseStream right after the tag, at the position where
				// SerializationReader's otherType case starts deserializing.
				LazyBinaryFormatter.Create().Serialize(base.BaseStream, obj);
				break;
 			}
		}
		/// <summary>
		/// Casts BaseStream to MemoryStream, so this throws InvalidCastException for a writer built
		/// over any other stream. ToArray copies every byte written, regardless of the current
		/// position.
		/// </summary>
		public void AddToInfo(SerializationInfo info) {
			MemoryStream memStream = (MemoryStream)this.BaseStream;
			byte[] buf = memStream.ToArray();
			info.AddValue("X", buf, typeof(byte[]));
		}
	}
}
