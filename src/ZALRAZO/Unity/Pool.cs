/*
 * Looks up Unity assets by name across every live pool component of a given asset type. Empty
 * subclasses fix that type for prefabs, audio clips, shaders and materials. Each pool registers
 * itself in a static per-type list in Awake and removes itself in OnDestroy, and ExecuteInEditMode
 * makes this happen in the editor too. Get searches all registered pools in registration order.
 */
using System.Collections.Generic;
using UnityEngine;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;

namespace ZALRAZO.Unity
{
    public class PrefabPool : Pool<GameObject>
    {
    }

    public class AudioClipPool : Pool<AudioClip>
    {
    }

    public class ShaderPool : Pool<Shader>
    {
    }

    public class MaterialPool : Pool<Material>
    {
    }

    [ExecuteInEditMode]
    public class Pool<T> : MonoBehaviour where T : UnityEngine.Object
    {
        /// <summary>
        /// Static fields of a generic class are separate for each closed type, so
        /// Pool&lt;Shader&gt; and Pool&lt;Material&gt; keep separate lists.
        /// </summary>
        static List<Pool<T>> instances = new List<Pool<T>> ();
        [Reorderable (false, true, false)]
        public List<T> items = new List<T> ();

        public virtual void Awake () {
            instances.Add (this);
        }
        public virtual void OnDestroy () {
            instances.Remove (this);
        }

        static string GetName (T obj) {
            // Unity's null check also treats destroyed objects as missing, so they get an empty
            // name.
            if (obj) {
                return obj.name;
            }
            return string.Empty;
        }
        /// <summary>
        /// Tries an exact name match over every pool first, and only then a substring match,
        /// returning the first hit in pool and item order. With items named Crate and CrateBig,
        /// Get("Crate") returns Crate and Get("Big") returns CrateBig. If both passes fail, it logs
        /// a warning and returns null.
        /// </summary>
        public static T Get (string name) {
            bool found = false;
            T retured = null;
            // total string equils
            foreach (Pool<T> pool in instances) {
                foreach (T obj in pool.items) {
                    if (GetName (obj) == name) {
                        retured = obj;
                        found = true;
                        break;
                    }
                }
                if (found) {
                    break;
                }
            }
            if (!found) {
                // partual string eqiuls
                foreach (Pool<T> pool in instances) {
                    foreach (T obj in pool.items) {
                        if (GetName (obj).Contains (name)) {
                            retured = obj;
                            found = true;
                            break;
                        }
                    }
                    if (found) {
                        break;
                    }
                }
            }

            if (!found) {
                Debug.LogWarning (string.Format ("Object {0} not found in any pool", name));
            }
            return retured;
        }
        
        
		static ZALRAZO.Utils.Log.ILogger _logger;
		public static ZALRAZO.Utils.Log.ILogger logger
		{
			get
			{
				if(_logger == null)
				{
					var logging = ZALRAZO.Utils.Implementator.Get<ZALRAZO.Utils.Log.ILogging>();
					if(logging != null)
					{
						_logger = logging.Get("UnityLogger", "POOL");
					}
				}
				
				return _logger;
			}
		}
        
        [System.Diagnostics.Conditional("DEBUG_POOL")]
        private static void Log(string format, params object[] paramList)
        {
            Pool<T>.logger.Info(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_POOL")]
        private static void LogWarning(string format, params object[] paramList)
        {
            Pool<T>.logger.Warn(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_POOL")]
        public static void LogError(string format, params object[] paramList)
        {
            Pool<T>.logger.Error(format, paramList);
        }
    }
}
