/*
 * Holds a data file's version, authors and timestamps, and writes them either as one "key: value;"
 * text line or under a "header" object in a JSON tree, and reads the JSON form back. Both writers
 * take the current local time as the last edit time, and as the creation time too when
 * firstCreation is set. GetHeaderFromJSON reads back what GetJSONNode wrote. Equality and the hash
 * leave headerType out.
 */
using System;
using ZALRAZO.Utils;
using ZALRAZO.Utils.JSON;
using System.Text;

namespace ZALRAZO.Unity.Serialization
{
  //Header added to serialized data files to allow for versioning them.

  /// <summary>
  /// version lets a reader detect files written in an older layout.
  /// </summary>
  [Serializable]
  public struct SerializationHeader : IEquatable<SerializationHeader>
  {
    public string headerType;
    public int version;
    public bool firstCreation;

    private DateTime _creationTime;
    private DateTime _lastEditTime;

    public string creationAuthor;
    public string lastAuthor;

    public DateTime creationTime
    {
      get
      {
        return _creationTime;
      }

      set
      {
        _creationTime = value;
      }
    }

    public DateTime lastEditTime
    {
      get
      {
        return _lastEditTime;
      }

      set
      {
        _lastEditTime = value;
      }
    }

    /// <summary>
    /// Unlike GetJSONNode, this changes the struct's own time properties, so on a value held in a
    /// copy the new stamps are lost once the copy goes. Times are written with DateTime's default
    /// formatting for the current culture.
    /// </summary>
    public string GetCSVFormat()
    {
      StringBuilder sb = new StringBuilder();
      if (firstCreation)
      {
        creationTime = DateTime.Now;
      }
      lastEditTime = DateTime.Now;
      sb.Append("creationAuthor: "); sb.Append(creationAuthor);
      sb.Append(";creationTime: "); sb.Append(creationTime);
      sb.Append(";lastAuthor: "); sb.Append(lastAuthor);
      sb.Append(";lastEditTime: "); sb.Append(lastEditTime);
      sb.Append(";version: "); sb.Append(version);
      return sb.ToString();
    }

    /// <summary>
    /// Times are written as tick counts, but the struct's own time fields are left as they were.
    /// headerType and firstCreation are not written.
    /// </summary>
    public JSONNode GetJSONNode(JSONNode rootNode)
    {
      JSONClass headerNode = rootNode["header"].AsObject;

      headerNode["version"].AsInt = version;

      if (firstCreation)
      {
        headerNode["creationTime"].AsLong = System.DateTime.Now.Ticks;
      }
      else
      {
        headerNode["creationTime"].AsLong = _creationTime.Ticks;
      }

      headerNode["lastEditTime"].AsLong = System.DateTime.Now.Ticks;

      headerNode["creationAuthor"] = creationAuthor;
      headerNode["lastAuthor"] = lastAuthor;

      return headerNode;
    }

    /// <summary>
    /// firstCreation is left false, so saving the returned header again keeps the creation ticks
    /// that were read. headerType is left null.
    /// </summary>
    public static SerializationHeader GetHeaderFromJSON(JSONNode rootNode)
    {
      SerializationHeader header = new SerializationHeader();

      JSONClass headerNode = rootNode["header"].AsObject;

      header.version = headerNode["version"].AsInt;

      header.creationTime = new DateTime(headerNode["creationTime"].AsLong);

      header.lastEditTime = new DateTime(headerNode["lastEditTime"].AsLong);

      header.creationAuthor = headerNode["creationAuthor"].AsString;

      header.lastAuthor = headerNode["lastAuthor"].AsString;

      return header;
    }

    public override bool Equals(object obj) { return Equals((SerializationHeader)obj); }

    /// <summary>
    /// headerType is not compared, which keeps this in step with GetHashCode.
    /// </summary>
    public bool Equals(SerializationHeader sh)
    {
      return
      this.version == sh.version &&
      this.firstCreation == sh.firstCreation &&
      this.creationTime == sh.creationTime &&
      this.lastEditTime == sh.lastEditTime &&
      this.creationAuthor == sh.creationAuthor &&
      this.lastAuthor == sh.lastAuthor;
    }

    public override int GetHashCode()
    {
      unchecked // Overflow is fine, just wrap
      {
        int hash = 17;
        hash = hash * 23 + version.GetHashCode();
        hash = hash * 23 + firstCreation.GetHashCode();
        hash = hash * 23 + creationTime.GetHashCode();
        hash = hash * 23 + lastEditTime.GetHashCode();
        hash = hash * 23 + (creationAuthor == null ? 0 : creationAuthor.GetHashCode());
        hash = hash * 23 + (lastAuthor == null ? 0 : lastAuthor.GetHashCode());
        return hash;
      }
    }
  }
}
