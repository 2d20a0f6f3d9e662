/*
 * Measures one task's duration. The start is set at construction or by Start from Time.time.
 * SetElapsedTime subtracts it from a time the caller gives, which must be on the same clock, and
 * marks the counter finished.
 */
using UnityEngine;

namespace ZALRAZO.Unity.Activity
{
  public class TaskTimeCounter
  {
    public float startTime;
    public bool started;
    public bool finished;
    public int id;

    private float _elapsedTime;

    public TaskTimeCounter(int id, float now)
    {
      this.id = id;
      startTime = now;
    }

    public void Start()
    {
      startTime = Time.time;
      started = true;
    }

    public float elapsedTime { get { return _elapsedTime; } }

    public void SetElapsedTime(float now)
    {
      _elapsedTime = now - startTime;
      finished = true;
    }
  }
}
