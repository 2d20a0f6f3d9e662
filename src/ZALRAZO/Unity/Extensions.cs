using UnityEngine;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// GameObject helpers.
    /// </summary>
    public static class GameObjectExtensions
    {
        /// <summary>
        /// Instantiates <paramref name="prefab"/> under <paramref name="parent"/> (keeping the
        /// prefab's local pose), names the copy, and optionally resets its local position, rotation
        /// and scale.
        /// </summary>
        public static GameObject InstantiateTo(this GameObject prefab, Transform parent, string name, bool resetPosition = false, bool resetRotation = false, bool resetScale = false)
        {
            GameObject instance = Object.Instantiate(prefab, parent, false);
            instance.name = name;
            Transform t = instance.transform;
            if (resetPosition)
                t.localPosition = Vector3.zero;
            if (resetRotation)
                t.localRotation = Quaternion.identity;
            if (resetScale)
                t.localScale = Vector3.one;
            return instance;
        }

        /// <summary>
        /// The component of type <typeparamref name="T"/> on the object, added when missing.
        /// </summary>
        public static T GetComponentOrAdd<T>(this GameObject gameObject) where T : Component
        {
            T component = gameObject.GetComponent<T>();
            if (component == null)
                component = gameObject.AddComponent<T>();
            return component;
        }

        /// <summary>
        /// The first component of type <typeparamref name="T"/> on the object or its children,
        /// active or not.
        /// </summary>
        public static T GetComponentInStateLessChildren<T>(this GameObject gameObject)
        {
            return gameObject.GetComponentInChildren<T>(true);
        }

        /// <summary>
        /// The first descendant (depth first) named <paramref name="name"/>, or null.
        /// </summary>
        public static GameObject FindInChildren(this GameObject gameObject, string name)
        {
            foreach (Transform child in gameObject.transform)
            {
                if (child.name == name)
                    return child.gameObject;
                GameObject found = FindInChildren(child.gameObject, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// The names of the object and its parents from the root, joined by
        /// <paramref name="separator"/>: "Root/Child/Object".
        /// </summary>
        public static string Path(this GameObject gameObject, string separator = "/")
        {
            string path = gameObject.name;
            for (Transform parent = gameObject.transform.parent; parent != null; parent = parent.parent)
                path = parent.name + separator + path;
            return path;
        }

        /// <summary>
        /// True for a prefab asset (an object that belongs to no loaded scene).
        /// </summary>
        public static bool IsPrefab(this GameObject gameObject)
        {
            return !gameObject.scene.IsValid();
        }

        /// <summary>
        /// True for null and for a destroyed Unity object (also through an interface reference).
        /// </summary>
        public static bool IsDestroyed(this object obj)
        {
            return IGameObjectHelper.IsDestroyed(obj);
        }
    }

    /// <summary>
    /// The static form of <see cref="GameObjectExtensions.IsDestroyed"/>.
    /// </summary>
    public static class IGameObjectHelper
    {
        /// <summary>
        /// True for null and for a destroyed Unity object (also through an interface reference).
        /// </summary>
        public static bool IsDestroyed(object obj)
        {
            return obj == null || obj.Equals(null);
        }
    }

    /// <summary>
    /// Component helpers.
    /// </summary>
    public static class ComponentExtensions
    {
        /// <summary>
        /// A readable label for logs: "GameObjectName&lt;ComponentType&gt;" ("null" when destroyed).
        /// </summary>
        public static string GetName(this MonoBehaviour monoBehaviour)
        {
            if (monoBehaviour == null)
                return "null";
            return string.Format("{0}<{1}>", monoBehaviour.gameObject.name, monoBehaviour.GetType().Name);
        }

        /// <summary>
        /// Makes the camera render the layer named <paramref name="layerName"/>.
        /// </summary>
        public static void LayerCullingShow(this Camera camera, string layerName)
        {
            camera.cullingMask |= 1 << LayerMask.NameToLayer(layerName);
        }

        /// <summary>
        /// Makes the camera skip the layer named <paramref name="layerName"/>.
        /// </summary>
        public static void LayerCullingHide(this Camera camera, string layerName)
        {
            camera.cullingMask &= ~(1 << LayerMask.NameToLayer(layerName));
        }
    }

    /// <summary>
    /// Vector helpers: copies with one component replaced, component-wise product.
    /// </summary>
    public static class VectorExtensions
    {
        public static Vector3 X(this Vector3 v, float x)
        {
            v.x = x;
            return v;
        }

        public static Vector3 Y(this Vector3 v, float y)
        {
            v.y = y;
            return v;
        }

        public static Vector3 Z(this Vector3 v, float z)
        {
            v.z = z;
            return v;
        }

        public static Vector3 Multiply(this Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        /// <summary>
        /// The largest component.
        /// </summary>
        public static float MaxAxis(this Vector3 v)
        {
            return Math3d.MaxAxis(v);
        }
    }

    /// <summary>
    /// Transform helpers: change one component of the local position, or set the world scale.
    /// </summary>
    public static class TransformExtensions
    {
        public static void SetLocalPositionX(this Transform transform, float x)
        {
            transform.localPosition = transform.localPosition.X(x);
        }

        public static void SetLocalPositionY(this Transform transform, float y)
        {
            transform.localPosition = transform.localPosition.Y(y);
        }

        public static void SetLocalPositionZ(this Transform transform, float z)
        {
            transform.localPosition = transform.localPosition.Z(z);
        }

        /// <summary>
        /// Sets the local scale that gives <paramref name="lossyScale"/> as the world scale under the parent's.
        /// </summary>
        public static void SetLossyScale(this Transform transform, Vector3 lossyScale)
        {
            Vector3 parentScale = transform.parent != null ? transform.parent.lossyScale : Vector3.one;
            transform.localScale = Vector3.Scale(lossyScale, new Vector3(1f / parentScale.x, 1f / parentScale.y, 1f / parentScale.z));
        }
    }

    /// <summary>
    /// Color helpers.
    /// </summary>
    public static class ColorExtensions
    {
        /// <summary>
        /// A copy of the colour with alpha <paramref name="alpha"/>.
        /// </summary>
        public static Color Alpha(this Color color, float alpha)
        {
            color.a = alpha;
            return color;
        }
    }

    /// <summary>
    /// UI helpers.
    /// </summary>
    public static class UIExtensions
    {
        /// <summary>
        /// Sets the slider's value and calls its listeners, also when the value does not change.
        /// </summary>
        public static void SetValue(this UnityEngine.UI.Slider slider, float value)
        {
            if (slider.value != value)
                slider.value = value;
            else
                slider.onValueChanged.Invoke(slider.value);
        }
    }
}
