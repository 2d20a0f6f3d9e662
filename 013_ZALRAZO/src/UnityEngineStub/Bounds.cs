/*
 * Holds a box as four separately stored vectors; setting one never updates another.
 */
namespace ZALRAZO.UnityEngineStub
{
    //BOUNDS
    public sealed class Bounds
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; }  //width, height, length

        public Vector3 min { get; set; }
        public Vector3 max { get; set; }
    }
}
