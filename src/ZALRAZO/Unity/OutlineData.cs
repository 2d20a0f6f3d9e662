/*
 * Keeps per-mesh outline normal records keyed by an integer id, smooths normals by averaging those
 * of vertices that share a position, and saves or loads record lists as a serialized file. Each
 * OutlineDataFile carries a raw or processed type, which is written before the list and then
 * decides which lists every record reads or writes. Raw records carry vertices and normals, while
 * processed records carry only smoothed normals. The SerializationInfo constructor and
 * GetObjectData must read and write the same fields in the same order.
 */
using System;
using System.Collections.Generic;
using ZALRAZO.Unity.Serialization;
using ZALRAZO.UnityEngineStub;
using System.IO;
using System.Runtime.Serialization;
using System.Linq;

namespace ZALRAZO.Unity
{

  // raw
  // {
  //     points[ ]
  //     normals[ ]
  // }
  // processed
  // {
  //     smoothedNormals[ ]
  // }

  [System.Serializable]
  public struct OutlineData : IEquatable<OutlineData>
  {
    /// <summary>
    /// Only guid defines equality and the hash, so two records with the same guid but different
    /// lists compare equal.
    /// </summary>
    public int guid;
    public List<Vector3> vertices;
    public List<Vector3> normals;
    public List<Vector3> smoothedNormals;

    /// <summary>
    /// obj must be an OutlineData; any other type, or null, makes the unboxing cast throw.
    /// </summary>
    public override bool Equals(object obj) { return Equals((OutlineData)obj); }

    public bool Equals(OutlineData od)
    {
      return guid == od.guid;
    }

    public override int GetHashCode()
    {
      return guid;
    }

    /// <summary>
    /// Builds a processed record; the raw lists start empty rather than null.
    /// </summary>
    public OutlineData(int guid, List<Vector3> smoothedNormals)
    {
      this.guid = guid;
      this.smoothedNormals = smoothedNormals;
      this.vertices = new List<Vector3>();
      this.normals = new List<Vector3>();
    }

    /// <summary>
    /// Builds a raw record; the smoothed list starts empty rather than null.
    /// </summary>
    public OutlineData(int guid, List<Vector3> vertices, List<Vector3> normals)
    {
      this.guid = guid;
      this.smoothedNormals = new List<Vector3>();
      this.vertices = vertices;
      this.normals = normals;
    }

    public void SetSmoothedNormals(List<Vector3> smoothedNormals)
    {
      this.smoothedNormals = smoothedNormals;
    }

    //https://answers.unity.com/questions/35269/is-there-a-builtin-solution-for-smoothing-normalsd.html
    public static List<Vector3> SmoothNormals( List<Vector3> vertices, List<Vector3> normals)
    {
      // Pairs each vertex with its index and groups the pairs by the Vector3 value, so all indices
      // at one position land in one group.
      var groups = vertices.Select((vertex, index) => new KeyValuePair<Vector3, int>(vertex, index)).GroupBy(pair => pair.Key);
      // Copies normals so the input stays unchanged and every ungrouped vertex keeps its own
      // normal; normals must be at least as long as vertices.
      var smoothNormals = new List<Vector3>(normals);

      Vector3 smoothNormal;
      foreach (var group in groups)
      {
        if (group.Count() == 1)
        {
          continue;
        }
        smoothNormal = Vector3.zero;
        foreach (var pair in group)
        {
          smoothNormal += normals[pair.Value];
        }
        // For example, normals (1,0,0) and (0,1,0) sum to (1,1,0), which normalizes to about
        // (0.707,0.707,0) and is written to both indices.
        smoothNormal.Normalize();
        foreach (var pair in group)
        {
          smoothNormals[pair.Value] = smoothNormal;
        }
      }
      return smoothNormals;
    }
  }

  //used to serialize the outline data objects
  [System.Serializable]
  public class OutlineDataFile : BaseFile, ISerializable
  {
    public enum Type
    {
      raw, processed
    }

    /// <summary>
    /// Decides the per-record layout on disk, so it must be set before writing.
    /// </summary>
    public OutlineDataFile.Type outlineType;

    public List<OutlineData> data;

    public OutlineDataFile()
    {

    }

    /// <summary>
    /// Reads the base fields, then the type, then the list that the type shapes.
    /// </summary>
    public OutlineDataFile(SerializationInfo info, StreamingContext context)
    {
      SerializationReader r = ReadBase(info, context);

      outlineType = (OutlineDataFile.Type) r.ReadInt32();

      data = r.ReadOutlineDataList(this.outlineType);
    }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      SerializationWriter writer = WriteBase(info, context);
      writer.Write((int) this.outlineType);
      writer.Write(this.data, this.outlineType);
      writer.AddToInfo(info);
    }

    public static void SaveAllOutlineData(string folder, string file, List<OutlineData> data, Type type)
    {
      try
      {
        // An empty list writes nothing and leaves any existing file as it was.
        if (data.Count > 0)
        {
          if (!Directory.Exists(folder))
          {
            Directory.CreateDirectory(folder);
          }
          OutlineDataFile obj = new OutlineDataFile
          {
            type = type.ToString(),
            active = true,
            data = data,
            typeOfClass = typeof(OutlineDataFile).FullName,
            fileName = Path.GetFileName(file),
            header = new ZALRAZO.Unity.Serialization.SerializationHeader()
            {
              firstCreation = true,
              version = 1,
              creationAuthor = "ZALRAZO",
              lastAuthor = "ZALRAZO"
            },
            outlineType = type
          };
          obj.Serialize(file);
        }

      }
      catch (IOException)
      {
        throw;
      }

    }

    /// <summary>
    /// A missing file gives an empty object, while an IOException or a file holding another class
    /// gives null.
    /// </summary>
    public static OutlineDataFile LoadOutlineData(string file)
    {
      OutlineDataFile cacheData = null;
      try
      {
        if (!File.Exists(file))
        {
          return new OutlineDataFile() { data = new List<OutlineData>() };
        }
        cacheData = BaseFile.DeserializeBase(file) as OutlineDataFile;
      }
      catch (IOException)
      {
        return cacheData;
      }
      return cacheData;
    }

  }

  public static class OutlineDataExtension
  {
    //Reads a List<OutlineData> from the binary stream
    public static List<OutlineData> ReadOutlineDataList(this SerializationReader sr, OutlineDataFile.Type type)
    {
      int len = sr.ReadInt32();

      // A negative count stands for a null list.
      if (len < 0)
      {
        return null;
      }
      List<OutlineData> outlineData = new List<OutlineData>(len);
      for (int i = 0; i < len; i++)
      {
        outlineData.Add(sr.ReadOutlineData(type));
      }
      return outlineData;
    }

    //Reads a OutlineData from the binary stream
    public static OutlineData ReadOutlineData(this SerializationReader sr, OutlineDataFile.Type type)
    {
      // A default struct leaves all three lists null, so the lists the type skips stay null.
      OutlineData outlineData = new OutlineData();

      outlineData.guid = sr.ReadInt32();
      if (type == OutlineDataFile.Type.processed)
      {
        outlineData.smoothedNormals = sr.ReadVector3List();
      }
      else
      {
        outlineData.vertices = sr.ReadVector3List();
        outlineData.normals = sr.ReadVector3List();
      }
      return outlineData;
    }

    //Writes a List<OutlineData> to the binary stream
    public static void Write(this SerializationWriter sw, List<OutlineData> outlineDatas, OutlineDataFile.Type type)
    {
      // The count prefix is what ReadOutlineDataList reads back as len.
      sw.Write(outlineDatas.Count);
      for (int i = 0; i < outlineDatas.Count; i++)
      {
        sw.Write(outlineDatas[i],type);
      }
    }

    //Writes a OutlineData to the binary stream
    public static void Write(this SerializationWriter sw, OutlineData outlineData, OutlineDataFile.Type type)
    {
      sw.Write(outlineData.guid);
      // Lists that the type does not write are lost on a round trip.
      if (type == OutlineDataFile.Type.processed)
      {
        sw.Write(outlineData.smoothedNormals);
      }
      else
      {
        sw.Write(outlineData.vertices);
        sw.Write(outlineData.normals);
      }
    }
  }
}
