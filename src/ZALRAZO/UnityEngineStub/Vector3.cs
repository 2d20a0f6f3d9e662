/*
 * A plain serializable triple of float coordinates x, y and z.
 */
namespace ZALRAZO.UnityEngineStub
{
    [System.Serializable]
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;
    }
}
