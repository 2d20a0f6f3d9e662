/*
 * PropertyAttribute carrying display options for a reorderable list field. The constructor sets
 * only isExpandable, drawPath, drawElementLabel and drawSizeField. ElementHeader, HeaderZeroIndex
 * and ElementSingleLine start empty or false, and their protected setters leave them changeable
 * only by subclasses.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
  public class ReorderableAttribute : PropertyAttribute
  {
    public string ElementHeader { get; protected set; }
    public bool HeaderZeroIndex { get; protected set; }
    public bool ElementSingleLine { get; protected set; }
    public bool isExpandable { get; protected set; }
    public bool drawElementLabel { get; protected set; }
    public bool drawSizeField { get; protected set; }
    public bool drawPath { get; protected set; }

    public ReorderableAttribute(bool isExpandable = false, bool drawPath = false, bool drawElementLabel = false, bool drawSizeField = false)
    {
      this.isExpandable = isExpandable;
      this.drawElementLabel = drawElementLabel;
      this.drawSizeField = drawSizeField;
      this.drawPath = drawPath;

      this.ElementHeader = string.Empty;
      this.HeaderZeroIndex = false;
      this.ElementSingleLine = false;
    }
  }
}
