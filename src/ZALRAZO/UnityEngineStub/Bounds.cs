/*
 * Holds a box as four separate vectors, center, size, min and max, that are not computed from one
 * another.
 */
namespace ZALRAZO.UnityEngineStub
{
    public sealed class Bounds
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; }
        public Vector3 min { get; set; }
        public Vector3 max { get; set; }
    }
}
