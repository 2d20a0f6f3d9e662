/*
 * Named potentials for nodes; None is first, so it is the default value.
 */
namespace ZALRAZO.Unity.XR.ElectricalSystem {
  public enum Potential {
    None,
    Ground,
    Ground24V,
    Line1,
    Line2,
    Line3,
    Neutral,
    Positive24V
  }
}
