using UnityEngine;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// The project's resources: <see cref="pool"/> is the prefab pool of the scene. Inside the
    /// ZALRAZO.Unity namespaces this class is found before UnityEngine.Resources, so it also
    /// forwards the UnityEngine.Resources calls made there.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// The first prefab pool found in the scene (false as a bool when there is none, so the
        /// pooled prefabs cannot be asked for yet).
        /// </summary>
        public static Pool<GameObject> pool
        {
            get { return Object.FindObjectOfType<Pool<GameObject>>(); }
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return UnityEngine.Resources.FindObjectsOfTypeAll<T>();
        }
    }
}
