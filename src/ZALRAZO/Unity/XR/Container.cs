/*
 * Base class for objects that hold ContainerItems, with flags that can block adding or removing.
 * Add and Remove keep the list free of duplicates and send an "added" or "removed" notice through
 * NotifyManager on success. Otherwise they log a warning and return false.
 */
using System.Collections.Generic;
using UnityEngine;
using ZALRAZO.Unity;

namespace ZALRAZO.Unity.XR
{
    public abstract class Container : MonoBehaviour
    {
        [Header("Container Settings")]
        public bool allowFilling = true;

        public bool allowEmptying = true;

        /// <summary>
        /// Protected so subclasses can read the contents directly. Add keeps each item in the list
        /// at most once.
        /// </summary>
        protected List<ContainerItem> items = new List<ContainerItem>();

        public virtual bool Add(ContainerItem item)
        {
            bool result =  false;
            if (allowFilling && !items.Contains(item))
            {
                items.Add(item);
                NotifyManager.SendMessage(this, "added", item);
                result = true;
            }
            else
            {
                Debug.LogWarningFormat("{0} Container does not allow filling or item already stored in container.", ReplayManager.prefix);
            }
            return result;
        }

        public virtual bool Remove(ContainerItem item)
        {
            bool result = false;
            if (allowEmptying && items.Contains(item))
            {
                items.Remove(item);
                NotifyManager.SendMessage(this, "removed", item);
                result = true;
            }
            else
            {
                Debug.LogWarningFormat("{0} Container does not allow emptying or item not stored in container.", ReplayManager.prefix);
            }
            return result;
        }
    }
}
