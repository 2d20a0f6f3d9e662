/*
 * Defines the data of a trainee's activity report and writes it to JSON or rebuilds it from JSON.
 * Items, images and skills are the entries. TempTaskRep gathers them under integer keys and copies
 * them into a Task in key order through GetTask. Log owns an ordered list of Tasks plus the user,
 * score, maxScore and closing message. Save walks the tasks and their entries into a versioned
 * JSON tree and writes it to a file. Load reads that tree back, replacing the task list but
 * keeping the user and name given to the constructor.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.Activity
{
  public class User : Base
  {
    public readonly string firstname;
    public readonly string lastname;

    public User(string firstname, string lastname)
    {
      this.firstname = firstname;
      this.lastname = lastname;
    }
  }

  public class Item : Base
  {
    public readonly float time;
    public readonly string name;
    public readonly ScoreBase score;
    public readonly Result result;

    /// <summary>
    /// The time is stamped with Time.timeSinceLevelLoad when the item is constructed, not when it
    /// is added to a task; a null score becomes a ScoreNone, so score is never null.
    /// </summary>
    public Item(string name, Result result = Result.None, ScoreBase score = null)
    {
      this.time = Time.timeSinceLevelLoad;
      this.name = name;
      this.result = result;
      if (score == null)
      {
        this.score = new ScoreNone();
      }
      else
      {
        this.score = score;
      }
    }

    public override string ToString()
    {
      return string.Format("{0} → {1} = {2}", name, score, result);
    }
  }

  public class ImageItem : Item
  {
    public readonly string path;
    public readonly Vector2Int maxSize;
    public ImageItem(string name, string path, Vector2Int maxSize, Result result = Result.None, ScoreBase score = null) : base(name, result, score)
    {
      this.path = path;
      this.maxSize = maxSize;
    }
  }

  public class Skill : Base
  {
    /// <summary>
    /// Inspector-editable form of a skill: one category with its element texts, edited in two-line
    /// text areas.
    /// </summary>
    [System.Serializable]
    public struct MonoSkill
    {
      public string category;

      [TextArea(1, 2)]
      public string[] elements;
    }

    public readonly string category;
    private List<SkillElement> _elements;

    public Skill(string category)
    {
      this.category = category;

      _elements = new List<SkillElement>();
    }

    /// <summary>
    /// Elements keep insertion order and duplicates are not checked; the new element is returned so
    /// the caller can keep a reference to it.
    /// </summary>
    public SkillElement AddElement(string name, string id)
    {
      SkillElement element = new SkillElement(name, id);
      _elements.Add(element);
      return element;
    }

    public IEnumerable<SkillElement> elements
    {
      // AsReadOnly wraps the list, so callers see later additions but can add only through
      // AddElement.
      get { return _elements.AsReadOnly(); }
    }
  }

  public class SkillElement : Base
  {
    public readonly string name;
    public readonly string id;

    public SkillElement(string name, string id)
    {
      this.name = name;
      this.id = id;
    }
  }

  // task is a group of items that measure a same attribute
  // this is to summurize the trainee's evaluation and proper activity 
  public class TempTaskRep : Base
  {
    // with ids when coming from observers, names when coming from activity managers
    public class SortedKey : System.IComparable
    {
      /// <summary>
      /// Only id takes part in ordering and in ==; the name is kept for lookups by name and for
      /// ToString.
      /// </summary>
      public int id;
      public string name;

      public SortedKey(int id, string name)
      {
        this.id = id;
        this.name = name;
      }

      public override bool Equals(object obj)
      {
        // Equals keeps reference equality, while == and CompareTo compare ids alone.
        // SortedDictionary locates keys only through CompareTo, so two keys with the same id and
        // different names address the same entry.
        return base.Equals(obj);
      }

      public override int GetHashCode()
      {
        int hash = 13;
        hash = (hash * 7) + id.GetHashCode();
        hash = (hash * 7) + name.GetHashCode();
        return hash;
      }

      public static bool operator ==(SortedKey k1, SortedKey k2)
      {
        if (ReferenceEquals(k1, k2))
        {
          return true;
        }
        else if ((object)k1 == null || (object)k2 == null)
        {
          return false;
        }

        return k1.id == k2.id;
      }

      public static bool operator !=(SortedKey k1, SortedKey k2)
      {
        return !(k1 == k2);
      }

      public int CompareTo(object obj)
      {
        SortedKey other = obj as SortedKey;
        return id.CompareTo(other.id);
      }

      public override string ToString()
      {
        return string.Format("{0} [{1}]", name, id);
      }
    }

    /// <summary>
    /// Each collection is ordered by key id, which sets the order in which GetTask copies entries.
    /// </summary>
    private SortedDictionary<SortedKey, Item> _items = new SortedDictionary<SortedKey, Item>();
    private SortedDictionary<SortedKey, ImageItem> _images = new SortedDictionary<SortedKey, ImageItem>();
    private SortedDictionary<SortedKey, Skill> _skills = new SortedDictionary<SortedKey, Skill>();

    public TempTaskRep()
    {
    }

    // Item
    public int itemsCount { get { return _items.Count; } }

    // with ids when coming from observers, names when coming from activity managers
    public void AddItem(int id, string name, Item item, bool overrideExisting = false)
    {
      // An existing entry with the same id is kept unless overrideExisting is set, whatever name
      // the new key carries. Adding id 3 "A" and then id 3 "B" without override leaves the first
      // item in place.
      SortedKey k = new SortedKey(id, name);
      if (!_items.ContainsKey(k))
      {
        _items.Add(k, item);
      }
      else
      {
        if (overrideExisting)
        {
          _items[k] = item;
        }
      }
    }

    public bool RemoveItem(int id, string name = "")
    {
      // Matching is by id alone, so the name argument has no effect on which entry is removed.
      return _items.Remove(new SortedKey(id, name));
    }

    // need to use a foreach as the name is incomplete, so key may be null
    public bool RemoveItem(string name)
    {
      bool res = false;
      foreach (var key in _items)
      {
        if (key.Key.name == name)
        {
          // The break right after Remove ends the enumeration before it would continue over the
          // changed dictionary; only the first match in id order is removed.
          _items.Remove(key.Key);
          res = true;
          break;
        }
      }
      return res;
    }

    public Item GetItem(int id, string name = "")
    {
      SortedKey k = new SortedKey(id, name);
      Item res = null;
      // TryGetValue leaves res null when no entry has this id.
      _items.TryGetValue(k, out res);
      return res;
    }

    // need to use a foreach as the name is incomplete, so key may be null
    public Item GetItem(string name)
    {
      Item res = null;
      // Linear scan in id order that returns the first entry whose key name equals the argument,
      // or null if none does.
      foreach (var item in _items)
      {
        if (item.Key.name == name)
        {
          res = item.Value;
          break;
        }
      }
      return res;
    }

    // Image
    public int imagesCount { get { return _images.Count; } }
    /// <summary>
    /// Images follow the same rule as AddItem: the id alone decides whether an image already
    /// exists.
    /// </summary>
    public void AddImage(int id, string name, ImageItem image, bool overrideExisting = false)
    {
      SortedKey k = new SortedKey(id, name);
      if (!_images.ContainsKey(k))
      {
        _images.Add(k, image);
      }
      else
      {
        if (overrideExisting)
        {
          _images[k] = image;
        }
      }
    }

    public bool RemoveImage(int id, string name = "")
    {
      return _images.Remove(new SortedKey(id, name));
    }

    // need to use a foreach as the name is incomplete, so key may be null
    public bool RemoveImage(string name)
    {
      bool res = false;
      foreach (var key in _images)
      {
        if (key.Key.name == name)
        {
          _images.Remove(key.Key);
          res = true;
          break;
        }
      }
      return res;
    }

    public ImageItem GetImage(int id, string name = "")
    {
      SortedKey k = new SortedKey(id, name);
      ImageItem res = null;
      _images.TryGetValue(k, out res);
      return res;
    }

    // need to use a foreach as the name is incomplete, so key may be null
    public ImageItem GetImage(string name)
    {
      ImageItem res = null;
      foreach (var image in _images)
      {
        if (image.Key.name == name)
        {
          res = image.Value;
          break;
        }
      }
      return res;
    }

    // Skill
    public int _skillsCount { get { return _skills.Count; } }

    /// <summary>
    /// Skills use the same id-only keying and the same keep-or-override rule as items and images.
    /// </summary>
    public void AddSkill(int id, string name, Skill skill, bool overrideExisting = false)
    {
      SortedKey k = new SortedKey(id, name);
      if (!_skills.ContainsKey(k))
      {
        _skills.Add(k, skill);
      }
      else
      {
        if (overrideExisting)
        {
          _skills[k] = skill;
        }
      }
    }

    public bool RemoveSkill(int id, string name = "")
    {
      return _skills.Remove(new SortedKey(id, name));
    }

    // need to use a foreach as the name is incomplete, so key may be null
    public bool RemoveSkill(string name)
    {
      bool res = false;
      foreach (var key in _skills)
      {
        if (key.Key.name == name)
        {
          _skills.Remove(key.Key);
          res = true;
          break;
        }
      }
      return res;
    }

    public Skill GetSkill(int id, string name = "")
    {
      SortedKey k = new SortedKey(id, name);
      Skill res = null;
      _skills.TryGetValue(k, out res);
      return res;
    }

    // need to use a foreach as the name is incomplete, so key may be null
    public Skill GetSkill(string name)
    {
      Skill res = null;
      foreach (var skill in _skills)
      {
        if (skill.Key.name == name)
        {
          res = skill.Value;
          break;
        }
      }
      return res;
    }

    /// <summary>
    /// Copies the current entries into a fresh Task: all items first, then images, then skills,
    /// each group in ascending id order.
    /// </summary>
    public Task GetTask(string name, string description)
    {
      Task t = new Task(name, description);

      foreach (var it in _items)
      {
        t.AddItem(it.Value);
      }

      foreach (var im in _images)
      {
        t.AddImage(im.Value);
      }

      foreach (var sk in _skills)
      {
        t.AddSkill(sk.Value);
      }

      return t;
    }
  }

  // log is the container for trainee log about its scenario
  public class Log
  {
    public readonly User user;
    public readonly string name; // name of the acivity
    public int score;
    public int maxScore;
    public string message;  // summary at the end of the activity
    private const int JSON_VERSION = 1;
    /// <summary>
    /// Tasks are kept in the order they were added, which is the order Save writes them in.
    /// </summary>
    private List<Task> _tasks = new List<Task>();

    public Log(User user, string name)
    {
      this.user = user;
      this.name = name;
    }

    public IEnumerable<Task> tasks
    {
      get { return _tasks.AsReadOnly(); }
    }

    /// <summary>
    /// Creates the task, appends it and returns it so the caller fills it in place.
    /// </summary>
    public Task AddTask(string name, string description)
    {
      Task task = new Task(name, description);
      _tasks.Add(task);
      return task;
    }

    public virtual void Save(string file = null)
    {
      Log log = this;
      // The date and time come from the local clock at the moment of saving, not from the activity
      // itself.
      string date = System.DateTime.Now.ToString("yyyy/MM/dd");
      string time = System.DateTime.Now.ToString("HH:mm");
      // The whole JSON tree is built before the file is touched, so nothing is written if building
      // throws. With a null or empty file name, the tree is built and then discarded. Any
      // exception is logged through Debug.LogException instead of propagating.
      try
      {
        JSONNode n = new JSONClass();
        n["version"].AsInt = JSON_VERSION;
        n["date"] = date;
        n["time"] = time;
        var node = n["activity"].AsObject;
        node["name"] = log.name;
        // Scores are stored as strings, and Load reads them back as integers.
        node["score"] = log.score.ToString();
        node["maxScore"] = log.maxScore.ToString();
        node["message"] = log.message;

        var user = node["user"].AsObject;
        user["firstname"] = log.user.firstname;
        user["lastname"] = log.user.lastname;

        var tasks = node["tasks"].AsArray;
        foreach (var task in log.tasks)
        {
          var element = tasks["task"].AsObject;
          element["name"] = task.name;
          element["description"] = task.description;

          var items = element["elements"].AsArray;
          foreach (var item in task.items)
          {
            var itemsNode = items["item"].AsObject;
            itemsNode["name"] = item.name;
            itemsNode["time"] = item.time.ToString();
            itemsNode["result"] = item.result.ToString();
            // The score's Value text and its concrete class name are stored side by side; Load
            // reads back only the text.
            itemsNode["score"] = item.score.Value;
            itemsNode["type"] = item.score.GetType().Name;
          }

          var skills = element["skills"].AsArray;
          foreach (var skill in task.skills)
          {
            var skillNode = skills["skill"].AsObject;
            skillNode["name"] = skill.category;

            var elements = skillNode["elements"].AsArray;
            foreach (var entry in skill.elements)
            {
              var entryNode = elements["element"].AsObject;
              entryNode["id"] = entry.id;
              entryNode["name"] = entry.name;
            }
          }

          var images = element["images"].AsArray;
          foreach (var image in task.images)
          {
            var imageNode = images["image"].AsObject;
            imageNode["name"] = image.name;
            imageNode["time"] = image.time.ToString();
            imageNode["result"] = image.result.ToString();
            imageNode["score"] = image.score.Value;
            imageNode["type"] = image.score.GetType().Name;
            imageNode["path"] = image.path;
            imageNode["maxWidth"] = image.maxSize.x.ToString();
            imageNode["maxHeight"] = image.maxSize.y.ToString();
          }
        }

        // write the log in the file

        if (!string.IsNullOrEmpty(file))
        {
          // Written in one WriteAllText call with JSONFormat.PrettyPrint, replacing any existing
          // file.
          File.WriteAllText(file, n.ToString(JSONFormat.PrettyPrint));
        }
      }
      catch (System.Exception e)
      {
        Debug.LogException(e);
      }
    }
    public static ID current = 0;

    public virtual void Load(string file)
    {
      try
      {
        // read the activity from the file
        string json = File.ReadAllText(file);
        // Any exception, such as a missing file, is logged in the catch below; fields already
        // assigned before it keep their new values.
        var n = JSONNode.Parse(json);
        if (n != null)
        {
          // Files whose version is above JSON_VERSION are skipped and leave the log untouched.
          int version = n["version"].GetInt(0);
          if (version <= JSON_VERSION)
          {
            string date = n["date"];
            string time = n["time"];

            // The layout written by Save; user and name are set at construction and stay. A score
            // comes back as its text (ScoreText), no score as ScoreNone.
            var node = n["activity"];
            score = node["score"].GetInt(0);
            maxScore = node["maxScore"].GetInt(0);
            message = node["message"];

            // Existing tasks are dropped first, so Load replaces rather than merges; AddTask then
            // rebuilds them in file order.
            _tasks.Clear();
            var tasks = node["tasks"];
            for (int i = 0; i < tasks.count; i++)
            {
              var element = tasks[i];
              Task task = AddTask(element["name"], element["description"]);

              var items = element["elements"];
              for (int j = 0; j < items.count; j++)
              {
                task.AddItem(items[j]["name"], ReadResult(items[j]["result"]), ReadScore(items[j]["score"]));
              }

              var skills = element["skills"];
              for (int j = 0; j < skills.count; j++)
              {
                Skill skill = task.AddSkill((string)skills[j]["name"]);
                var entries = skills[j]["elements"];
                for (int k = 0; k < entries.count; k++)
                {
                  skill.AddElement(entries[k]["name"], entries[k]["id"]);
                }
              }

              var images = element["images"];
              for (int j = 0; j < images.count; j++)
              {
                var image = images[j];
                task.AddImage(image["name"], image["path"], new Vector2Int(image["maxWidth"].GetInt(0), image["maxHeight"].GetInt(0)), ReadResult(image["result"]), ReadScore(image["score"]));
              }
            }
          }
        }
      }
      catch (System.Exception e)
      {
        Debug.LogException(e);
      }
    }

    private static Result ReadResult(string value)
    {
      Result result;
      // Parses the enum name written by Save, such as "Success"; null, empty or unknown text gives
      // Result.None.
      return Enum.TryParse(value, out result) ? result : Result.None;
    }

    private static ScoreBase ReadScore(string value)
    {
      return string.IsNullOrEmpty(value) ? (ScoreBase)new ScoreNone() : new ScoreText(value);
    }
  }
}
