/*
 * PropertyAttribute with no members, used only as a marker on serialized fields.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
  public class ReadOnlyAttribute : PropertyAttribute
  {
  }
}
