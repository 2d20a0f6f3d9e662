/*
 * Tracker step that passes only when the equipment manager reports Result.Success for every name
 * in equipmentData; the sender, message and parameters are ignored.
 */
using UnityEngine;
using System;

namespace ZALRAZO.Unity.Activity.Tracker
{
    public class EquipmentStep : TrackerStep
    {
        public Equipment equipmentManager;
        public EquipmentData equipmentData;

        public override Color editorColor { get { return new Color32(153, 50, 204, 255); } }
        public override Type stepSettingsType { get { return null; } }

        public override bool Evaluate(MonoBehaviour sender, string message, params object[] parameters)
        {
            bool result = true;
            // Once one name fails, && short-circuits, so GetResult is not called for later names;
            // an empty name list returns true.
            for (int i = 0; i < equipmentData.equipmentNames.Length; i++)
            {
                result = result && equipmentManager.GetResult(equipmentData.equipmentNames[i]) == Result.Success;
            }

            return result;
        }
    }
}
