/*
 * Exposes a Unity component as a plane target with an inspector-serialized active flag;
 * interaction does nothing and every pointer call returns false.
 */
using ZALRAZO.Unity;
using UnityEngine;

namespace ZALRAZO.Unity.XR {

    public class MonoPlane : MonoBehaviour, ITargetPlane {
        [SerializeField] private bool _active = true;
        public bool active { get => _active; set => _active = value; }
        public Plane plane { get; set; }

        public void OnInteract(IUserDevice userDevice) { }
        public bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null) => false;

        /// <summary>
        /// Explicit interface members forward to the component's own transform, game object and
        /// enabled flag.
        /// </summary>
        Transform IGameObject.transform => base.transform;
        GameObject IGameObject.gameObject => base.gameObject;

        bool IGameObject.enabled { 
            get => enabled;
            set => enabled = value; 
        }

    }

}
