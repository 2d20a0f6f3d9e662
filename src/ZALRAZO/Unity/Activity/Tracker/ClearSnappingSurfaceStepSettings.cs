/*
 * Decides whether snapping surfaces are cleared, and can switch the snapping settings found on
 * them on or off. GetChildsToEvaluate walks the configured surfaces, either their direct children
 * or their whole hierarchy, and collects SnappingSettings components. In the two permission modes
 * it keeps only settings for which ContainsSurface(_permissions) holds, and falls back to a
 * proxy's interactive target when a child has no settings of its own. Evaluate,
 * DisableEvaluatingChilds and EnableEvaluatingChilds each rebuild that list on every call, so they
 * work on the scene as it is at that moment.
 */
using System.Collections.Generic;
using UnityEngine;
using ZALRAZO.Unity.XR.Snapping;
using ZALRAZO.Unity.XR;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.Activity.Tracker {
    public class ClearSnappingSurfaceStepSettings : TrackerStepSettingsBase {
        /// <summary>
        /// The directChilds modes look only at each surface's immediate children, and the allChilds
        /// modes look at its whole hierarchy. The WithNoPerms modes pass when nothing is collected,
        /// and the WithPerms modes collect only settings that match _permissions.
        /// </summary>
        public enum ValidationType {
            directChildsWithNoPerms,
            directChildsWithPerms,
            allChildsWithNoPerms,
            allChildsWithPerms
        }

        [SerializeField] ValidationType _validationType;
        public ValidationType validationType {
            get {
                return _validationType;
            }
        }

        public GameObject[] surfaces;
        /// <summary>
        /// Permission values handed to ContainsSurface, both when settings are collected in the
        /// WithPerms modes and again in Evaluate.
        /// </summary>
        [SerializeField] int[] _permissions;

        public override bool Evaluate(MonoBehaviour sender, string message, params object[] parameters) {
            bool validation = false;

            List<XR.Snapping.SnappingSettings> childsToEvaluate = GetChildsToEvaluate();

            // The NoPerms modes only check the count. With directChildsWithNoPerms, each direct
            // child carrying a live ITargetMoveObject adds one entry, so the step passes only once
            // no such child is left.
            if (validationType == ValidationType.allChildsWithNoPerms || validationType == ValidationType.directChildsWithNoPerms) {
                validation = childsToEvaluate.Count == 0;
            }
            else {
                // The Perms modes start as passed and fail on the first live entry that has at
                // least one bounds element and still reports ContainsSurface(_permissions). An
                // entry with an empty bounds array never fails the step, and entries destroyed
                // since collection are skipped.
                validation = true;
                for (int i = 0; i < childsToEvaluate.Count; i++) {
                    if (!IGameObjectHelper.IsDestroyed(childsToEvaluate[i])) {
                        for (int j = 0; j < childsToEvaluate[i].bounds.Length; j++) {
                            if (childsToEvaluate[i].ContainsSurface(_permissions)) {
                                validation = false;
                                break;
                            }
                        }

                        if (!validation) {
                            break;
                        }
                    }
                }
            }

            return validation;
        }

        /// <summary>
        /// Builds a fresh list on each call. The direct and all branches are exclusive by mode, so
        /// only one of them adds entries.
        /// </summary>
        List<XR.Snapping.SnappingSettings> GetChildsToEvaluate() {
            List<XR.Snapping.SnappingSettings> childsToEvaluate = new List<XR.Snapping.SnappingSettings>();

            if (validationType == ValidationType.directChildsWithNoPerms || validationType == ValidationType.directChildsWithPerms) {
                for (int i = 0; i < surfaces.Length; i++) {
                    for (int j = 0; j < surfaces[i].transform.childCount; j++) {
                        ITargetMoveObject moveObject = surfaces[i].transform.GetChild(j).GetComponent<ITargetMoveObject>();
                        if (!IGameObjectHelper.IsDestroyed(moveObject)) {
                            if (validationType == ValidationType.directChildsWithPerms) {
                                XR.Snapping.SnappingSettings set = surfaces[i].transform.GetChild(j).GetComponent<XR.Snapping.SnappingSettings>();

                                // A proxy child without its own SnappingSettings is resolved
                                // through its interactiveTarget, which is cast to MonoBehaviour to
                                // reach its transform.
                                if (IGameObjectHelper.IsDestroyed(set) && moveObject.isProxy) {
                                    set = ((moveObject as BaseProxy).interactiveTarget as MonoBehaviour).transform.GetComponent<XR.Snapping.SnappingSettings>();
                                }

                                // The Contains check keeps one entry per settings component, since
                                // a proxy and its target can resolve to the same one.
                                if (!IGameObjectHelper.IsDestroyed(set) && !childsToEvaluate.Contains(set) && set.ContainsSurface(_permissions)) {
                                    childsToEvaluate.Add(set);
                                }
                            }
                            else {
                                // Without permissions the component is added unchecked, so the
                                // list count equals the number of direct children with a live
                                // ITargetMoveObject.
                                childsToEvaluate.Add(surfaces[i].transform.GetChild(j).GetComponent<XR.Snapping.SnappingSettings>());
                            }
                        }
                    }
                }
            }

            if (validationType == ValidationType.allChildsWithNoPerms || validationType == ValidationType.allChildsWithPerms) {
                for (int i = 0; i < surfaces.Length; i++) {
                    if (validationType == ValidationType.allChildsWithPerms) {
                        ITargetMoveObject[] objectsComponents = surfaces[i].GetComponentsInChildren<ITargetMoveObject>();
                        if (objectsComponents != null) {
                            for (int j = 0; j < objectsComponents.Length; j++) {
                                XR.Snapping.SnappingSettings set = objectsComponents[j].transform.GetComponent<XR.Snapping.SnappingSettings>();

                                if (IGameObjectHelper.IsDestroyed(set) && objectsComponents[j].isProxy) {
                                    set = ((objectsComponents[j] as BaseProxy).interactiveTarget as MonoBehaviour).transform.GetComponent<XR.Snapping.SnappingSettings>();
                                }

                                if (!IGameObjectHelper.IsDestroyed(set) && !childsToEvaluate.Contains(set) && set.ContainsSurface(_permissions)) {
                                    childsToEvaluate.Add(set);
                                }
                            }
                        }
                    }
                    else {
                        // Unity's GetComponentsInChildren also returns a component on the surface
                        // object itself and, by default, skips inactive objects.
                        childsToEvaluate.AddRange(surfaces[i].GetComponentsInChildren<XR.Snapping.SnappingSettings>());
                    }
                }
            }

            return childsToEvaluate;
        }

        /// <summary>
        /// Sets active to false on each collected, non-destroyed settings component.
        /// EnableEvaluatingChilds is its counterpart; both recompute the list, so settings added in
        /// between are affected too.
        /// </summary>
        public void DisableEvaluatingChilds() {
            List<XR.Snapping.SnappingSettings> childsToEvaluate = GetChildsToEvaluate();
            for (int i = 0; i < childsToEvaluate.Count; i++) {
                if (!IGameObjectHelper.IsDestroyed(childsToEvaluate[i])) {
                    childsToEvaluate[i].active = false;
                }
            }
        }

        public void EnableEvaluatingChilds() {
            List<XR.Snapping.SnappingSettings> childsToEvaluate = GetChildsToEvaluate();
            for (int i = 0; i < childsToEvaluate.Count; i++) {
                if (!IGameObjectHelper.IsDestroyed(childsToEvaluate[i])) {
                    childsToEvaluate[i].active = true;
                }
            }
        }
    }
}
