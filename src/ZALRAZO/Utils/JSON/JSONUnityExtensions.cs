using UnityEngine;

namespace ZALRAZO.Utils.JSON
{
    /// <summary>
    /// Unity values in JSON: a Vector3 is an object {"x": .., "y": .., "z": ..}.
    /// </summary>
    public static class JSONUnityExtensions
    {
        /// <summary>
        /// The vector stored in <paramref name="node"/>; missing components read as 0.
        /// </summary>
        public static Vector3 ReadVector3(this JSONNode node)
        {
            return new Vector3(node["x"].AsFloat, node["y"].AsFloat, node["z"].AsFloat);
        }

        public static void WriteVector3(this JSONNode node, Vector3 value)
        {
            node["x"].AsFloat = value.x;
            node["y"].AsFloat = value.y;
            node["z"].AsFloat = value.z;
        }
    }
}
