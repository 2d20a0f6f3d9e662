/*
 * Step settings that pass while the active user holds none of the listed devices in either hand.
 * In instances mode, StartStep casts the configured objects to DeviceBase once into a parallel
 * array, and each check compares both hand devices against it by reference; in types mode, it
 * compares the runtime class names of the held devices. The result is recomputed on every
 * Evaluate, so picking a listed device up again turns the step back to false.
 */
using ZALRAZO.Unity.XR;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.Activity.Tracker
{
    public class ReleaseDeviceStepSettings : TrackerStepSettingsBase
    {
        public TypeReferenceSettingsData typeRefData;

        public override bool containsPath { get { return typeRefData.validationType == TypeReferenceSettingsData.ValidationType.instances; } }

        private DeviceBase[] _references;
       
        public override void StartStep(ITrackerStep callingStep, int stepIndex)
        {
            base.StartStep(callingStep, stepIndex);

            // _references is filled only in instances mode; entries whose object is not a
            // DeviceBase stay null and are skipped during validation.
            if (typeRefData.validationType == TypeReferenceSettingsData.ValidationType.instances)
            {
                _references = new DeviceBase[typeRefData.specificObjects.Length];
                for (int i = 0; i < typeRefData.specificObjects.Length; i++)
                {
                    _references[i] = typeRefData.specificObjects[i] as DeviceBase;
                }
            }

            ValidateDevice();
        }

        public override bool Evaluate(UnityEngine.MonoBehaviour sender, string message, params object[] parameters)
        { 
            bool result = false;

            result = ValidateDevice();

            return result;
        }

        private bool ValidateDevice()
        {
            bool result = false;

            // Either device may be null or not a DeviceBase; the "types" branch skips a null
            // device.
            DeviceBase leftSelectedDevice = NotifyManager.instance.activeUser.leftDevice as DeviceBase;
            DeviceBase rightSelectedDevice = NotifyManager.instance.activeUser.rightDevice as DeviceBase;

            switch (typeRefData.validationType)
            {
                case TypeReferenceSettingsData.ValidationType.instances:
                    // Starts true and turns false at the first listed device held in either hand.
                    // Example: references [A, B] with B in the right hand give false.
                    result = true;
                    // Walks _references using the length of specificObjects, which matches the
                    // array built in StartStep, so StartStep must run before this branch.
                    for (int i = 0; i < typeRefData.specificObjects.Length; i++)
                    {
                        if (_references[i] != null)
                        {
                            if (leftSelectedDevice == _references[i])
                            {
                                result = false;
                                break;
                            }
                            else if (rightSelectedDevice == _references[i])
                            {
                                result = false;
                                break;
                            }
                        }
                    }
                    break;

                case TypeReferenceSettingsData.ValidationType.types:
                    result = true;
                    for (int i = 0; i < typeRefData.allowedTypes.Length; i++)
                    {
                        // Matches the short class name from GetType().Name, so a subclass of an
                        // allowed type does not match unless its own name is listed.
                        if (leftSelectedDevice != null && leftSelectedDevice.GetType().Name == typeRefData.allowedTypes[i])
                        {
                            result = false;
                        }

                        if (rightSelectedDevice != null && rightSelectedDevice.GetType().Name == typeRefData.allowedTypes[i])
                        {
                            result = false;
                        }
                    }

                    break;
                default:
                    break;
            }

            return result;
        }

        public override JSONNode PushJsonNode()
        {
            JSONNode jsonNode = base.PushJsonNode();

            // Adds the validation mode, written as its enum name, to the base node.
            jsonNode[nameof(typeRefData.validationType)] = typeRefData.validationType.ToString();

            return jsonNode;
        }
    }
}
