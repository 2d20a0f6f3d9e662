/*
 * A device that drops navigation marks. When an unlocked user presses action and the raycast hits
 * a collider, it creates a mark at the hit point, draws its line and arranges for it to destroy
 * itself once invisible. The previous mark shrinks to zero over two seconds through a DOTween
 * scale and is then destroyed, so only the newest mark stays.
 */
using System;
using System.Collections.Generic;
using ZALRAZO.Unity;
using DG.Tweening;
using UnityEngine;
using Color = ZALRAZO.Unity.XR.Highlight.Color;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Devices/Mark (DeviceMark)")]
    public class DeviceMark : DeviceBase
    {
        public GameObject navigationMarkPrefab;

        /// <summary>
        /// The newest mark placed. It is shrunk and removed when a newer one appears.
        /// </summary>
        private NavigationMark previousMark;

        public override List<Type> targetTypes
        {
            get {
                if(_targetTypes == null)
                {
                    _targetTypes = new List<Type>();
                    _targetTypes.Add(typeof(ITargetInteractive));
                }

                return _targetTypes;
            }
        }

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

        void Update()
        {
            this.activeTick = -1L;
            if (activeUser != null && !activeUser.locked)
            {
                if (input.buttonDown.Contains(ButtonID.action))
                {
                    this.RaycastWith<ITargetInteractive>(null, false, true);
                    var hit = activeHit;
                    if(hit.collider){
                        GameObject newMarkObject = GameObject.Instantiate(navigationMarkPrefab, hit.point, Quaternion.identity);

                        NavigationMark newMark = newMarkObject.GetComponent<NavigationMark>();
                        newMark.DrawLine(newMarkObject.transform.position, false);

                        // Destroys the new mark once it reports that it has become invisible.
                        newMark.OnInvisible = () =>
                        {
                            GameObject.Destroy(newMark.gameObject);
                        };

                        // Unity's bool check is false for a mark that is missing or already
                        // destroyed.
                        if (previousMark)
                        {
                            NavigationMark deleteMark = previousMark;
                            // Cleared so that becoming invisible during the shrink does not
                            // destroy the mark early. Removal is left to the tween's OnComplete.
                            deleteMark.OnInvisible = null;
                            deleteMark.transform.DOScale(Vector3.zero, 2f).OnComplete(() => {
                                deleteMark.active = false;
                                GameObject.Destroy(deleteMark.gameObject);
                            });
                        }

                        previousMark = newMark;
                    }
                }
            }
        }
    }
}
