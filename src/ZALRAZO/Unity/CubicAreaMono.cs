/*
 * Holds one CubicArea; ResetArea rebuilds it as a unit box linked to this transform.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
  public class CubicAreaMono : MonoBehaviour
  {

    public CubicArea area;

    private void ResetArea()
    {
      area = new CubicArea(Vector3.zero, transform.eulerAngles, Vector3.one, true, transform);
    }

  }
}
