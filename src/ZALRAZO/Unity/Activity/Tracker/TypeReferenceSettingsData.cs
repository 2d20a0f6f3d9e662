/*
 * Serializable inspector data that chooses how devices are matched, by specific object references
 * or by class names, and exposes those values read-only.
 */
using UnityEngine;

namespace ZALRAZO.Unity.Activity.Tracker
{
    [System.Serializable]
    public class TypeReferenceSettingsData
    {
        public enum ValidationType
        {
            instances,
            types
        }

        [SerializeField]
        private ValidationType _validationType;
        [SerializeField]
        private Object[] _specificObjects;
        /// <summary>
        /// Compared against the short class name of a device's runtime type.
        /// </summary>
        [SerializeField]
        private string[] _allowedTypes;

        public ValidationType validationType { get { return _validationType; } }
        public Object[] specificObjects { get { return _specificObjects; } }
        public string[] allowedTypes { get { return _allowedTypes; } }
    }
}
