/*
 * Makes a set of scene objects blink by switching their highlight on and off, driven by repeated
 * Blink calls, for example one per frame. Each tracked object is paired with a colour. Every
 * blinkRate seconds, Blink flips a shared on/off state, prunes destroyed objects and skips any
 * object whose interactive target is in the activeTargets of the active user's left or right
 * device. Start resets the clock, and StopBlink turns every highlight off and parks the timers at
 * infinity. An optional maxBlinkTime stops the whole set after that many seconds.
 */
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Highlight;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Color = ZALRAZO.Unity.XR.Highlight.Color;

namespace ZALRAZO.Unity.Activity.Tracker
{
  public class BlinkingElements
  {
    public bool includeChildrens;

    /// <summary>
    /// Equality and the hash go through the GameObject alone, so Contains lets each object be
    /// tracked only once, whatever its colour.
    /// </summary>
    private class ColorTuple : System.IEquatable<ColorTuple>, System.IEquatable<GameObject>
    {
      public ITargetInteractive interactiveTarget { get; private set;  }
      public Color color;
      public GameObject go;
      public ColorTuple(GameObject go, Color color)
      {
        this.go = go;
        // The interactive component is fetched once here; it stays null for objects without one,
        // and those objects are then always toggled.
        this.interactiveTarget = go.GetComponent<ITargetInteractive>();
        this.color = color;
      }
      public void StopBlink()
      {
        NotifyManager.highlight.Off(go);
      }

      public override bool Equals(object obj)
      {
        if (object.ReferenceEquals(obj, null))
        {
          return false;
        }
        else if (object.ReferenceEquals(obj, this))
        {
          return true;
        }
        else if (obj is ColorTuple)
        {
          return go == (obj as ColorTuple).go;
        }
        else if (obj is GameObject)
        {
          return go == (obj as GameObject);
        }
        else
        {
          return false;
        }
      }

      public bool Equals(ColorTuple ct)
      {
        return go == ct.go;
      }

      public bool Equals(GameObject go)
      {
        return this.go == go;
      }

      public override int GetHashCode()
      {
        return go.GetHashCode();
      }
    }

    private List<ColorTuple> _elements;
    private bool _state;
    private float _startTime;
    public float blinkRate = .5f;
    /// <summary>
    /// A negative value, -1 by default, means no time limit, because Blink only applies the limit
    /// when maxBlinkTime &gt; -1.
    /// </summary>
    public float maxBlinkTime = -1;

    private float _nextBlinkEvent = float.PositiveInfinity;
    private bool _timedOut;

    public BlinkingElements(float blinkRate = .5f, float maxBlinkTime = -1)
    {
      _elements = new List<ColorTuple>();
      this.active = true;
      this.blinkRate = blinkRate;
      this.maxBlinkTime = maxBlinkTime;

      // Start runs a first Blink at once, so construction needs NotifyManager.instance and its
      // active user to be available.
      Start();
    }

    public bool active { get; private set; }

    public int elementsCount
    {
      get
      {
        return _elements.Count;
      }
    }

    public void Start()
    {
      active = true;
      _timedOut = false;
      _startTime = Time.time;
      _state = false;
      // Setting the next event to 0 makes the Blink below act immediately; with _state false, that
      // first step turns the highlights on.
      _nextBlinkEvent = 0;
      Blink();
    }

    public void Blink()
    {
      // After StopBlink the next Blink call restarts blinking; after the time limit, only an
      // element added since restarts it.
      if (!active && !_timedOut && _elements.Count > 0)
      {
        Start();
      }

      // Example: with maxBlinkTime 3 and a start at 10 s, the first call at or after 13 s stops
      // everything. _timedOut then keeps the restart above from firing until AddElement clears it.
      if (maxBlinkTime > -1 && Time.time >= _startTime + maxBlinkTime)
      {
        StopBlink();
        _timedOut = true;
        return;
      }

      if (Time.time >= _nextBlinkEvent)
      {
        IUserDevice l = NotifyManager.instance.activeUser.GetDevice(Side.Left);
        IUserDevice r = NotifyManager.instance.activeUser.GetDevice(Side.Right);
        if (_state)
        {
          // The loops run backwards so RemoveAt does not shift entries still to be visited;
          // Unity's == also treats destroyed objects as null, so those are pruned here.
          for (int i = _elements.Count - 1; i > -1; i--)
          {
            if (_elements[i] == null || _elements[i].go == null)
            {
              _elements.RemoveAt(i);
            }
            else if (_elements[i].interactiveTarget != null)
            {
              IUserDevice d = InteractiveTargetContainingDevice(_elements[i].interactiveTarget, l, r);
              if (d == null)
              {
                NotifyManager.highlight.Off(_elements[i].go);
              }
            }
            else
            {
              NotifyManager.highlight.Off(_elements[i].go);
            }
          }
        }
        else
        {
          for (int i = _elements.Count - 1; i > -1; i--)
          {
            if (_elements[i] == null || _elements[i].go == null)
            {
              _elements.RemoveAt(i);
            }
            else if (_elements[i].interactiveTarget != null)
            {
              IUserDevice d = InteractiveTargetContainingDevice(_elements[i].interactiveTarget, l, r);
              if (d == null)
              {
                NotifyManager.highlight.On(_elements[i].go, _elements[i].color, includeChildrens, true);
              }
            }
            else
            {
              NotifyManager.highlight.On(_elements[i].go, _elements[i].color, includeChildrens, true);
            }
          }
        }
        _state = !_state;

        // With blinkRate 0.5, highlights come on at t and go off at the first call after t + 0.5,
        // and so on; the actual step also depends on how often Blink is called.
        _nextBlinkEvent = Time.time + blinkRate;
      }
    }
    private IUserDevice InteractiveTargetContainingDevice(ITargetInteractive target, IUserDevice left, IUserDevice right)
    {
      IUserDevice res = null;
      // The left device is checked first, so a target in both lists reports left; Blink only uses
      // whether the result is null.
      if (left.activeTargets.Contains(target))
      {
        res = left;
      }
      else if (right.activeTargets.Contains(target))
      {
        res = right;
      }

      return res;
    }

    public void StopBlink()
    {
      active = false;
      // Infinity in both fields makes Blink's time checks fail, so it does nothing until Start
      // runs again.
      _nextBlinkEvent = float.PositiveInfinity;
      _startTime = float.PositiveInfinity;
      for (int i = 0; i < _elements.Count; i++)
      {
        NotifyManager.highlight.Off(_elements[i].go);
      }
    }

    /// <summary>
    /// Keeps only the elements whose object appears in the given list, turning off the highlight of
    /// each one that is dropped.
    /// </summary>
    public void ValidateElements(List<GameObject> objects)
    {
      for (int i = _elements.Count - 1; i > -1; i--)
      {
        bool found = false;
        for (int j = 0; j < objects.Count; j++)
        {
          if (_elements[i].go == objects[j])
          {
            found = true;
          }
        }

        if (!found)
        {
          _elements[i].StopBlink();
          _elements.RemoveAt(i);
        }
      }
    }

    public void AddElement(GameObject go, Color color = Color.Orange)
    {
      if (go != null && _elements != null)
      {
        if (!Contains(go))
        {
          _elements.Add(new ColorTuple(go, color));
          // Clearing _timedOut lets the next Blink restart a set that stopped on its time limit.
          _timedOut = false;
        }
      }
    }

    public bool Contains(GameObject go)
    {
      bool found = false;
      for (int i = 0; i < _elements.Count; i++)
      {
        if (_elements[i].Equals(go))
        {
          found = true;
          break;
        }
      }
      return found;
    }

    public void RemoveElement(GameObject go)
    {
      for (int i = 0; i < _elements.Count; i++)
      {
        // Only the first matching entry is removed, which is enough because AddElement never adds
        // the same object twice.
        if (_elements[i].go == go)
        {
          _elements[i].StopBlink();
          _elements.RemoveAt(i);
          break;
        }
      }
    }
  }
}
