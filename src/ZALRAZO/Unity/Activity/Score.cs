/*
 * Score kinds whose only shared behaviour is Value, the text that a report shows and Log.Save
 * stores; each subclass formats its numbers in its own way.
 */
using UnityEngine;

namespace ZALRAZO.Unity.Activity
{
  public abstract class ScoreBase : Base
  {
    public abstract string Value { get; }
  }

  public class ScoreNone : ScoreBase
  {
    /// <summary>
    /// Null stands for no score, and Log's reader maps empty text back to ScoreNone.
    /// </summary>
    public override string Value { get { return null; } }
  }

  public class ScoreText : ScoreBase
  {
    protected string value;
    public ScoreText(string value)
    {
      this.value = value;
    }

    public override string Value
    {
      get { return value; }
    }
  }

  public class ScoreBinary : ScoreBase
  {
    protected bool value;
    public ScoreBinary(bool value)
    {
      this.value = value;
    }

    public override string Value
    {
      get { return value.ToString(); }
    }
  }

  public class ScoreNumber : ScoreBase
  {
    protected float value;
    public ScoreNumber(float value)
    {
      this.value = value;
    }

    public override string Value
    {
      get { return value.ToString(); }
    }
  }

  public class ScoreTime : ScoreNumber
  {
    public ScoreTime(float value) : base(value)
    {
    }

    public override string Value
    {
      get
      {
        System.TimeSpan ts = System.TimeSpan.FromSeconds(value);
        // FromSeconds(3725) prints "01h 02min 05s"; each part comes from a TimeSpan component
        // padded to two digits.
        return string.Format("{0:D2}h {1:D2}min {2:D2}s", ts.Hours, ts.Minutes, ts.Seconds);
      }
    }
  }

  public class ScoreProgress : ScoreNumber
  {
    private bool _roundToInt;
    public ScoreProgress(float value, bool roundToInt = false) : base(value)
    {
      _roundToInt = roundToInt;
    }

    public override string Value
    {
      get
      {
        // The int cast truncates, so 0.999 gives "99%"; the unrounded branch prints the float as
        // it is, so 0.5 gives "50%".
        if (_roundToInt)
        {
          return string.Format("{0}%", (int)((value) * 100f));
        }
        else
        {
          return string.Format("{0}%", value * 100f);
        }
      }
    }
  }

  public class ScoreRatio : ScoreNumber
  {
    protected float valueMax;
    public ScoreRatio(float value, float valueMax) : base(value)
    {
      this.valueMax = valueMax;
    }

    public override string Value
    {
      // Prints the value over the maximum, so 3 and 5 give "3/5"; ScoreRange adds the minimum in
      // front, as "1<3<5".
      get { return string.Format("{0}/{1}", value, valueMax); }
    }
  }

  public class ScoreRange : ScoreRatio
  {
    private float valueMin;

    public ScoreRange(float valueMin, float value, float valueMax) : base(value, valueMax)
    {
      this.valueMin = valueMin;
    }

    public override string Value
    {
      get { return string.Format("{0}<{1}<{2}", valueMin, value, valueMax); }
    }
  }
}
