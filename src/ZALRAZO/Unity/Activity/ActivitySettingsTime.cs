/*
 * Holds the time limits of an activity, tracks one timed run against them and turns the outcome
 * into report tasks. StartCounting stores a start time and clears the Result flags. EvaluateTime,
 * called repeatedly, raises those flags stage by stage, and GetTimeTaskEvaluation reads whatever
 * flags the last call left. The four public settings can be written and read either as a binary
 * stream or under a "timeSettings" JSON object. Each reader expects the layout its matching writer
 * produces.
 */
using ZALRAZO.Unity.Serialization;
using ZALRAZO.Utils.JSON;
using UnityEngine;

namespace ZALRAZO.Unity.Activity
{
  [System.Serializable]
  public class ActivitySettingsTime
  {
    public const int VERSION = 1;

    public bool useTime;
    public float timeLimit;
    public float firstWarningTime;
    public float additionnalTime;

    private float _startTime;
    private Result _result;

    public ActivitySettingsTime()
    {
      // Defaults are in seconds: a first warning at 500, the limit at 600 and 120 more seconds of
      // grace, so the last stage is reached after 720 seconds.
      useTime = false;
      timeLimit = 600;
      firstWarningTime = 500;
      additionnalTime = 120;
    }

    /// <summary>
    /// This is a value type, so the Result returned by EvaluateTime is a copy that later calls do
    /// not change; equality compares all three flags.
    /// </summary>
    public struct Result : System.IEquatable<Result>
    {
      public bool firstWarning;
      public bool baseTimeElapsed;
      public bool additionalTimeElapsed;

      public override bool Equals(object obj)
      {
        Result res = (Result)obj;
        return res.firstWarning == firstWarning && res.baseTimeElapsed == baseTimeElapsed && res.additionalTimeElapsed == additionalTimeElapsed;
      }

      public bool Equals(Result r)
      {
        return r.firstWarning == firstWarning && r.baseTimeElapsed == baseTimeElapsed && r.additionalTimeElapsed == additionalTimeElapsed;
      }

      public override int GetHashCode()
      {
        // Combines the three flags with the usual 17/23 multiply-and-add, so results that are
        // equal under Equals get equal hashes.
        int hash = 17;
        hash = (hash * 23) + firstWarning.GetHashCode();
        hash = (hash * 23) + baseTimeElapsed.GetHashCode();
        hash = (hash * 23) + additionalTimeElapsed.GetHashCode();
        return hash;
      }
    }

    public void StartCounting(float time)
    {
      // The start time must be on the same clock that EvaluateTime reads, Time.time, or every
      // elapsed value is offset by the difference.
      _startTime = time;
      _result = new Result()
      {
        firstWarning = false,
        additionalTimeElapsed = false,
        baseTimeElapsed = false
      };
    }

    public Result EvaluateTime()
    {
      float elapsedTime = Time.time - _startTime;
      // The stages are checked from last to first, and each one needs the previous flag from an
      // earlier call, so one call advances at most one stage. With the defaults and a first call
      // at 800 s elapsed, that call sets only firstWarning. The next call sets baseTimeElapsed,
      // and the one after sets additionalTimeElapsed since 800 > 720.
      if (_result.baseTimeElapsed && !_result.additionalTimeElapsed && additionnalTime + timeLimit < elapsedTime)
      {
        _result.additionalTimeElapsed = true;
      }

      if (_result.firstWarning && !_result.baseTimeElapsed && timeLimit < elapsedTime)
      {
        _result.baseTimeElapsed = true;
      }

      if (!_result.firstWarning && firstWarningTime < elapsedTime)
      {
        _result.firstWarning = true;
      }

      return _result;
    }

    public Task GetTimeTaskInformation()
    {
      // Lists the configured durations, formatted by GetTimeFromFloat, as items that carry no pass
      // or fail result.
      Task task = new Task("Temps de réalisation de la tâche", string.Empty);
      task.AddItem(string.Format ("Temps imparti: {0}", GetTimeFromFloat(timeLimit)), ZALRAZO.Unity.Activity.Result.None, null);
      task.AddItem(string.Format ("Temps avant le premier avertissement: {0}", GetTimeFromFloat(firstWarningTime)), ZALRAZO.Unity.Activity.Result.None, null);
      task.AddItem(string.Format ("Temps additionnel: {0}", GetTimeFromFloat(additionnalTime)), ZALRAZO.Unity.Activity.Result.None, null);

      return task;
    }

    public Task GetTimeTaskEvaluation()
    {
      Task task = new Task ("Gestion du temps", "Respect des consignes de temps");
      // Grades from the flags left by the last EvaluateTime call. Passing the grace time fails,
      // passing only the limit is intermediate, and finishing before the limit succeeds whether or
      // not the warning was reached.
      if(useTime)
      {
        if(_result.baseTimeElapsed)
        {
          if(_result.additionalTimeElapsed)
          {
            task.AddItem("Réaliser la tâche dans le temps imparti (après le tmeps additionnel)", ZALRAZO.Unity.Activity.Result.Fail, null);
          }
          else
          {
            task.AddItem("Réaliser la tâche dans le temps imparti", ZALRAZO.Unity.Activity.Result.Intermediate, null);
          }
        }
        else if(_result.firstWarning)
        {
          task.AddItem("Réaliser la tâche  dans le temps imparti(après le premier avertissement)", ZALRAZO.Unity.Activity.Result.Success, null);
        }
        else
        {
          task.AddItem("Réaliser la tâche  dans le temps imparti(avant le premier avertissement)", ZALRAZO.Unity.Activity.Result.Success, null);
        }
      }
      else
      {
        task.AddItem("Pas de limite de temps", ZALRAZO.Unity.Activity.Result.None, null);
      }

      return task;
    }

    /// <summary>
    /// Serializes the instance with the given SerializationWriter.
    /// It's important to make sure the same order is used for the de-serialization.
    /// </summary>
    /// <param name="sw"></param>
    public void Serialize(ref SerializationWriter sw)
    {
      sw.Write(useTime);
      sw.Write(timeLimit);
      sw.Write(firstWarningTime);
      sw.Write(additionnalTime);
    }

    public void Serialize(JSONNode parentNode)
    {
      // Writes under a "timeSettings" child of the given node, the same key the JSON Deserialize
      // reads.
      var node = parentNode["timeSettings"].AsObject;
      node["useTime"].AsBool = useTime;
      node["timeLimit"].AsFloat = timeLimit;
      node["firstWarningTime"].AsFloat = firstWarningTime;
      node["additionnalTime"].AsFloat = additionnalTime;
    }

    /// <summary>
    /// Deserializes and creates a new time settings instance with the SerializationReader.
    /// Order is important. It should match the serializing order.
    /// </summary>
    /// <param name="sr">The SerializationReader.</param>
    /// <returns>The deserialized time settings</returns>
    public static ActivitySettingsTime Deserialize(ref SerializationReader sr)
    {
      // Object initializers assign in textual order, which is what keeps these reads in step with
      // the writes.
      return new ActivitySettingsTime()
      {
        useTime = sr.ReadBoolean(),
        timeLimit = sr.ReadSingle(),
        firstWarningTime = sr.ReadSingle(),
        additionnalTime = sr.ReadSingle()
      };
    }

    public static ActivitySettingsTime Deserialize(JSONNode parentNode)
    {
      // Every field is assigned from the node after construction, so the result holds what AsBool
      // and AsFloat yield rather than the constructor defaults.
      ActivitySettingsTime res = new ActivitySettingsTime ();

      var node = parentNode["timeSettings"].AsObject;
      res.useTime = node["useTime"].AsBool;
      res.timeLimit = node["timeLimit"].AsFloat;
      res.firstWarningTime = node["firstWarningTime"].AsFloat;
      res.additionnalTime = node["additionnalTime"].AsFloat;

      return res;
    }

    /// <summary>
    /// Get a string literal that represents the time
    /// </summary>
    /// <param name="time">The time to convert</param>
    /// <returns>A string representing the time in a "numberOfMinutes minutes numberOfSeconds secondes" format</returns>
    public static string GetTimeFromFloat(float time)
    {
      // Fractions are dropped by the int casts. 59.9 gives "59 secondes". 125.7 gives 125 / 60 = 2
      // minutes and 125 - 120 = 5 seconds, so "2 minutes 5 secondes".
      if(time < 60.0f)
      {
        return string.Format("{0} secondes", (int)time);
      }
      else
      {
        int minutes = (int)time / 60;
        int seconds = (int)time - minutes * 60;
        return string.Format("{0} minutes {1} secondes", minutes, seconds);
      }
    }
  }
}
