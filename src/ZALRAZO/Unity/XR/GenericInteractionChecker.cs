/*
 * Tracks which interactive object a user device currently points at by filtering raycast hits
 * against a fixed list of exact types. InternalRaycast accepts an active component of an allowed
 * type, makes it the target, lets it handle input through OnInteract and records the hit on the
 * device. The target setter turns each change into Exit on the old target and Enter on the new
 * one, keeping the device's activeTargets and highlight in step, and turns an unchanged target
 * into Hover. SingleRaycastUpdate clears the target on a miss, while MultipleRaycastUpdate only
 * clears the value it returns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity.XR {

    public class GenericInteractionChecker {
        List<Type> _typesToCheck;
        IUserDevice _linkedDevice;
        ITargetInteractive _target;


        public GenericInteractionChecker(IUserDevice linkedDevice, params Type[] types) {
            _linkedDevice = linkedDevice;
            _typesToCheck = new List<Type>(types);
        }

        public ITargetInteractive target {
            get { return _target; }
            set {
                // Target changed.
                if (_target != value) {
                    // De-associate last target.
                    if (!_target.IsDestroyed() && _target.OnPointer(PointerEvent.Exit, _linkedDevice)) {
                        _linkedDevice.activeTargets.Remove(_target);
                        NotifyManager.highlight.Off(_target.gameObject);
                    }
                    _target = value;
                    // Associate new target.
                    if (!_target.IsDestroyed() && _target.OnPointer(PointerEvent.Enter, _linkedDevice)) {
                        // The new target is added and highlighted only if its Enter handler
                        // accepts the event; the Hover result below is ignored.
                        _linkedDevice.activeTargets.Add(_target);
                        NotifyManager.highlight.On(_target.gameObject, Highlight.Color.Yellow, true, true);
                    }
                }
                // Target stayed.
                else {
                    // Call hover method
                    if (!_target.IsDestroyed() && _target.OnPointer(PointerEvent.Hover, _linkedDevice)) {
                    }
                }
            }
        }

        public virtual void ClearTargets() {
            target = null;
        }

        public virtual bool SingleRaycastUpdate(RaycastHit hit) {
            ITargetInteractive temp;
            bool signal = InternalRaycast(hit, out temp);

            // If present, set current target to null.
            if (!signal) {
                target = null;
            }

            return signal;
        }

        public virtual bool MultipleRaycastUpdate(RaycastHit hit, out ITargetInteractive tempTarget) {
            bool signal = InternalRaycast(hit, out tempTarget);

            // If present, set temporary target to null.
            if (!signal) {
                tempTarget = null;
            }

            return signal;
        }

        bool InternalRaycast(RaycastHit hit, out ITargetInteractive tempTarget) {
            bool validInteraction = false;
            // The candidate is written to the out value even when it is then rejected, so callers
            // must check the returned flag.
            tempTarget = hit.collider.GetComponent<ITargetInteractive>();
            if (tempTarget != null && tempTarget.active && isAllowedType(tempTarget.GetType())) {
                // Assigning runs the setter's Enter or Hover logic before OnInteract.
                target = tempTarget;

                // Make target interact with user input.
                target.OnInteract(_linkedDevice);
                // The hit is recorded on the device only for accepted targets.
                _linkedDevice.activeHit = hit;

                validInteraction = true;
            }

            return validInteraction;
        }

        bool isAllowedType(Type typeToCheck) {
            bool isAllowed = false;
            for (int i = 0; i < _typesToCheck.Count; i++) {
                // Types are compared for exact equality, so a subclass of a listed type is
                // rejected.
                if (_typesToCheck[i] == typeToCheck) {
                    isAllowed = true;
                    break;
                }
            }
            return isAllowed;
        }
    }
}
