/*
 * A device that places helper objects on surfaces. When a user is attached and unlocked and
 * presses action, it raycasts. On a hit, it instantiates the prefab chosen by the current type at
 * the hit point and calls Place with the hit normal and point. The type is changed through the
 * three SetTypeTo methods.
 */
using System.Collections.Generic;
using ZALRAZO.Unity;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Devices/Helper (DeviceHelper)")]
    public class DeviceHelper : DeviceBase
    {
        public enum Type {
            look,
            warning,
            hazard
        }

        /// <summary>
        /// Starts as look, the first enum value, until one of the SetTypeTo methods is called.
        /// </summary>
        Type _type;

        public override List<System.Type> targetTypes
        {
            get
            {
                if(_targetTypes == null)
                {
                    _targetTypes = new List<System.Type>();
                    _targetTypes.Add(typeof(ITargetInteractive));
                }

                return _targetTypes;
            }
        }

        public GameObject helperLook;

        public GameObject helperWarning;

        public GameObject helperHazard;

        /// <summary>
        /// This device keeps no target, so there is nothing to clear.
        /// </summary>
        protected override void ClearTargets()
        {
        }

        public override Highlight.Color highlightColor
        {
            get
            {
                return Highlight.Color.Selected;
            }
			
            set
            {
				Debug.Log("Not implemented");
            }
        }

        public void SetTypeToLook()
        {
            _type = Type.look;
        }

        public void SetTypeToWarning()
        {
            _type = Type.warning;
        }

        public void SetTypeToHazard()
        {
            _type = Type.hazard;
        }

        void Update()
        {
            activeTick = -1;
            if(activeUser!=null && !activeUser.locked){
                if (input.buttonDown.Contains(ButtonID.action)){
                    // The raycast's return value is not used; the result is read back from
                    // activeHit on the next line.
                    this.RaycastWith<ITargetInteractive>(null, false, true);
                    var hit = activeHit;
                    // With no collider, nothing was hit, so no helper is placed.
                    if(hit.collider){
                        Debug.Log("DeviceHelper");
                        GameObject helper = null;
                        switch (_type)
                        {
                            case Type.look:
                                helper = helperLook;
                                break;
                            case Type.warning:
                                helper = helperWarning;
                                break;
                            case Type.hazard:
                                helper = helperHazard;
                                break;
                        }

                        // Instantiated with identity rotation. GetComponentOrAdd makes sure a
                        // Helper exists, and Place is then given the surface normal.
                        GameObject go = GameObject.Instantiate(helper, hit.point, Quaternion.identity);
                        Helper h = go.GetComponentOrAdd<Helper>();
                        h.Place(hit.normal, hit.point);
                    }
                }
            }
        }
    }
}
