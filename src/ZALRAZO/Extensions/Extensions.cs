namespace ZALRAZO.Extensions
{
    /// <summary>
    /// The namespace imported by 004 Conveyor/CubicArea and the CAD parser files. None of them
    /// calls a member of it any more (the plane helpers are members of ZALRAZO.Unity.Plane), so it
    /// holds no helper; this class only makes the namespace exist.
    /// </summary>
    internal static class NamespaceAnchor
    {
    }
}

namespace ZALRAZO.Unity.Extensions
{
    /// <summary>
    /// The namespace imported by 005 ErrorActivity; its helpers are in ZALRAZO.Unity (found from
    /// every ZALRAZO.Unity.* file), so this class only makes the namespace exist.
    /// </summary>
    internal static class NamespaceAnchor
    {
    }
}
