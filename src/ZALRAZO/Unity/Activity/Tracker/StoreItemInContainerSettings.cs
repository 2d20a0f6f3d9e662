/*
 * Step settings that pass when every listed item is in the container. StartStep reads the
 * container's item list through reflection and keeps a reference to that same list object, and
 * each evaluation, while an active user exists, checks by reference that each required item is in
 * it.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Unity.Activity.Tracker
{
    public class StoreItemInContainerSettings : TrackerStepSettingsBase
    {
        public ContainerItem[] items;
        public Container container;

        private List<ContainerItem> _containedItems;

        public override void StartStep(ITrackerStep callingStep, int stepIndex)
        {
            base.StartStep(callingStep, stepIndex);

            // Reads a field named "items" on the container's runtime type, public or not; if its
            // value is not a List<ContainerItem>, the as cast gives null and CheckContainer
            // returns false.
            _containedItems = container.GetType().GetField("items", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(container) as List<ContainerItem>;
        }

        public override void UpdatePosition()
        { 
            callingStep.position = TrackerStep.GetNavigationFootOffset(container.transform.position, 1);
        }

        public override bool Evaluate(MonoBehaviour sender, string message, params object[] parameters)
        {
            bool result = false;

            if(NotifyManager.instance.activeUser != null)
            {
                if(CheckContainer())
                {
                    result = true;
                }
            }

            return result;
        }

        private bool CheckContainer()
        {
            if (_containedItems != null)
            {
                // Example: items [A, B] with the container holding [B, C] fail at A; extra
                // contained items do not matter, and an empty items array passes.
                for (int i = 0; i < items.Length; i++)
                {
                    bool found = false;

                    for (int j = 0; j < _containedItems.Count; j++)
                    {
                        if (_containedItems[j] == items[i])
                        {
                            found = true;
                            break;
                        }
                    }

                    if(!found)
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }
    }
}
