/*
 * Saves and loads an object's shared identity block: a SerializationHeader plus a GUID, type tag,
 * class name, active flag and file name. The format follows the file extension: ".json" goes
 * through WriteJSON/ReadJSON under a "base" object, and any other extension goes through
 * LazyBinaryFormatter, which calls GetObjectData and the (info, context) constructor. Binary reads
 * must follow the write order exactly: header first, then the five fields. Subclasses override the
 * virtual read and write methods and call the base ones to keep this block in place.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Diagnostics;
using ZALRAZO.Utils;
using ZALRAZO.Utils.JSON;
using ZALRAZO.Unity.SystemProcess;



namespace ZALRAZO.Unity.Serialization
{
  [Serializable]
  public abstract class BaseFile : ISerializable, IBaseFile
  {
    /// <summary>
    /// Fields are only loaded when the stored header version lies between 1 and VERSION.
    /// </summary>
    public const int VERSION = 1;

    /// <summary>
    /// Each new instance gets a fresh GUID, and a successful read replaces it with the stored one.
    /// </summary>
    private string _guid = Guid.NewGuid().ToString();
    private string _type = "none";
    private SerializationHeader _header;
    private bool _active;

    public SerializationHeader header
    {
      get { return _header; }
      set { _header = value; }
    }

    public string GUID
    {
      get { return _guid; }
      set { _guid = value; }
    }

    public string type
    {
      get { return _type; }
      set { _type = value; }
    }

    public string typeOfClass { get; set; }

    public bool active
    {
      get { return _active; }
      set { _active = value; }
    }

    public string fileName { get; set; }

    #region Constructors
    public BaseFile() { }

    /// <summary>
    /// The binary formatter calls this on load, so a subclass that chains to it gets the base
    /// fields read first.
    /// </summary>
    public BaseFile(SerializationInfo info, StreamingContext context)
    {
      ReadBase(info, context);
    }
    #endregion

    #region Reading
    /// <summary>
    /// Returns the reader positioned after the base fields, so an override can go on reading its
    /// own fields from it.
    /// </summary>
    public virtual SerializationReader ReadBase(SerializationInfo info, StreamingContext context)
    {
      SerializationReader r = SerializationReader.GetReader(info);
      ReadBase(ref r);
      return r;
    }
    public void ReadBase(ref SerializationReader sr)
    {
      try
      {
        header = sr.ReadHeader();

        const int MinVersion = 0;

        // With VERSION 1, a stored version of 0 or 2 reads only the header and keeps the current
        // field values.
        if (this.header.version > MinVersion && this.header.version <= VERSION)
        {
          this._guid = sr.ReadString();
          this._type = sr.ReadString();
          this.typeOfClass = sr.ReadString();
          this._active = sr.ReadBoolean();
          this.fileName = sr.ReadString();
        }
      }
      catch (Exception e)
      {
        // Read errors are logged, not rethrown, so fields read before the failure keep their new
        // values.
        Logging.Error(e.Message);
      }
    }

    public virtual JSONNode ReadJSON(string fileName)
    {
      return ReadJSONBase(fileName);
    }

    public JSONNode ReadJSONBase(string fileName)
    {
      JSONNode node = JSONClass.Parse(File.ReadAllText(fileName));

      if (node != null)
      {
        header = SerializationHeader.GetHeaderFromJSON(node);

        // The header sits at the root, and the base fields sit in the "base" child that
        // WriteJSONBase fills.
        JSONClass baseNode = node["base"].AsObject;

        const int MinVersion = 0;

        if (this.header.version > MinVersion && this.header.version <= VERSION)
        {
          this._guid = baseNode["guid"];
          this._type = baseNode["type"];
          this.typeOfClass = baseNode["typeName"];
          this._active = baseNode["active"].AsBool;
          this.fileName = baseNode["fileName"];
        }
      }
      return node;
    }
    #endregion Reading

    #region Writing

    /// <summary>
    /// Builds a new writer and fills it through WriteBase(ref). Overrides can append their own
    /// fields before GetObjectData adds the writer to the info.
    /// </summary>
    public virtual SerializationWriter WriteBase(SerializationInfo info, StreamingContext context)
    {
      SerializationWriter w = SerializationWriter.GetWriter();
      WriteBase(ref w);
      return w;
    }

    public void WriteBase(ref SerializationWriter sw)
    {
      // This order must match ReadBase: header, guid, type, class name, active, fileName.
      sw.Write(header);

      sw.Write(this._guid);
      sw.Write(this._type);
      // Binary output stores the short class name. JSON output stores the assembly-qualified name,
      // which DeserializeBase resolves with Type.GetType.
      sw.Write(this.GetType().Name);
      sw.Write(this._active);
      sw.Write(this.fileName);
    }

    public virtual JSONNode WriteJSON(string fileName)
    {
      return WriteJSONBase(fileName);
    }

    public JSONNode WriteJSONBase(string fileName)
    {
      JSONNode rootNode = new JSONClass();

      try
      {
        header.GetJSONNode(rootNode);

        JSONClass baseNode = rootNode["base"].AsObject;

        baseNode["guid"] = _guid;
        baseNode["type"] = _type;
        baseNode["typeName"] = this.GetType().AssemblyQualifiedName;
        baseNode["active"].AsBool = _active;
        baseNode["fileName"] = this.fileName;
      }
      catch (Exception e)
      {
        Logging.Error(e.Message);
      }

      return rootNode;
    }

    /// <summary>
    /// Every binary write goes through WriteBase, so overriding WriteBase is how a subclass adds
    /// data.
    /// </summary>
    public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      this.WriteBase(info, context).AddToInfo(info);
    }
    #endregion Writing

    /// <summary>
    /// Binary files come back from the formatter. For ".json", a T is built with its parameterless
    /// constructor and ReadJSON parses the file again. An IOException is logged, and the result is
    /// returned cast to T.
    /// </summary>
    public static T Deserialize<T>(string file)
    {

      BaseFile baseFile = null;
      try
      {
        FileInfo fi = new FileInfo(file);
        if (fi.Extension != ".json")
        {
          using (Stream stream = File.OpenRead(file))
          {
            baseFile = LazyBinaryFormatter.Create().Deserialize(stream) as BaseFile;
          }
        }
        else
        {
          JSONNode data = JSONClass.Parse(System.IO.File.ReadAllText(file, System.Text.Encoding.Unicode));

          if (data != null)
          {
            Type type = Type.GetType(data["base"].AsObject["typeName"]);
            baseFile = Activator.CreateInstance<T>() as BaseFile;
            baseFile.ReadJSON(file);
          }
        }
      }
      catch (IOException e)
      {
        Logging.Error(e.Message);
      }
      return (T)(object)baseFile;
    }

    /// <summary>
    /// The concrete type comes from the stored "typeName". If it doesn't resolve, is abstract or
    /// doesn't derive from BaseFile, the result is null. Exceptions are not caught here.
    /// </summary>
    public static BaseFile DeserializeBase(string file)
    {
      BaseFile bf = null;
      FileInfo fi = new FileInfo(file);
      if (fi.Extension != ".json")
      {
        using (Stream stream = File.OpenRead(file))
        {
          bf = LazyBinaryFormatter.Create().Deserialize(stream) as BaseFile;
        }
      }
      else
      {
        JSONNode data = JSONClass.Parse(System.IO.File.ReadAllText(file, System.Text.Encoding.Unicode));

        if (data != null)
        {
          Type type = Type.GetType(data["base"].AsObject["typeName"]);
          if (type != null && !type.IsAbstract && typeof(BaseFile).IsAssignableFrom(type))
          {
            bf = Activator.CreateInstance(type) as BaseFile;
            bf.ReadJSON(file);
          }
        }
      }
      return bf;
    }

    public void Serialize(string fileName)
    {
      try
      {
        FileInfo fi = new FileInfo(fileName);
        // The comparison is case-sensitive, so "save.JSON" is written as binary.
        if (fi.Extension == ".json")
        {

          JSONNode fileNode = this.WriteJSON(fileName);

          // Written as UTF-16, the same encoding the static deserializers use to read it.
          System.IO.File.WriteAllText(fileName, fileNode.ToString(""), System.Text.Encoding.Unicode);
        }
        else
        {
          using (Stream stream = File.Create(fileName))
          {
            LazyBinaryFormatter.Create().Serialize(stream, this);
          }
        }
      }
      catch (IOException e)
      {
        Logging.Error(e.Message);
      }
    }
    #region Debug
    /// <summary>
    /// Calls are removed unless DEBUG_SERIALIZATION is defined, and the bodies are empty in either
    /// case.
    /// </summary>
    [Conditional("DEBUG_SERIALIZATION")]
    public static void Log(string format, params System.Object[] paramList)
    {
    }
    [Conditional("DEBUG_SERIALIZATION")]
    public static void LogWarning(string format, params System.Object[] paramList)
    {
    }
    [Conditional("DEBUG_SERIALIZATION")]
    public static void LogError(string format, params System.Object[] paramList)
    {
    }
    #endregion Debug
  }
}
