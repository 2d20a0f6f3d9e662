/*
 * Abstract base for tracking equipping during an activity, holding the Equipment component, the
 * area managers, the equipment task and its time counter. StartActivity creates the counter and
 * raises _activityStarted, which subclasses read when the player's areas change. Equip and Release
 * just forward to Equipment. Two helpers let subclasses find an area by name across all managers
 * and list the hashes of the areas that contain the active user.
 */
using System.Collections.Generic;
using ZALRAZO.Unity.XR;
using UnityEngine;

namespace ZALRAZO.Unity.Activity
{
    public abstract class EquipmentData : MonoBehaviour, IGameObject
    {
        public Equipment equipment;
        
        /// <summary>
        /// Hidden from the inspector, so it has to be filled before GetFirstArea or
        /// GetCurrentPlayerAreas run.
        /// </summary>
        [HideInInspector]
        public AreaManager[] mainAreas;
        
        /// <summary>
        /// Stays null until a subclass builds the task; subclasses test for null to build it only
        /// once.
        /// </summary>
        protected Task _equipmentTask;
        protected TaskTimeCounter _equipementTaskCounter;
        protected bool _activityStarted = false;

        public abstract Task GetEquipmentTask();

        public abstract void Init();

        public string[] equipmentNames = new string[] { "Chaussures de sécurité", "Tenue de travail", "Gants" };

        protected EquipmentData() {}
        
        public virtual void StartActivity()
        {
            // A fresh counter is made on each start, so a restarted activity measures from its new
            // start time.
            _equipementTaskCounter = new TaskTimeCounter(1, Time.time);
            _activityStarted = true;
        }

        public virtual void EndActivity()
        {
            _activityStarted = false;
        }
        
        public virtual void OnPlayerAreaChanged(List<CubicArea> actualAreas)
        {
        }

        public virtual void Equip(Tool t)
        {
            equipment.Equip(t);
        }

        public virtual void Release(Tool t)
        {
            equipment.Release(t);
        }
        
        /// <summary>
        /// Managers are asked in array order and the first non-null area wins; the result is null
        /// when no manager knows the name or the array is empty.
        /// </summary>
        protected CubicArea GetFirstArea(string name)
        {
            CubicArea area = null;
            for(int i = 0; i < mainAreas.Length; i++)
            {
                area = mainAreas[i].GetArea(name);
                if(area != null) break;
            }
            return area;
        }
        
        /// <summary>
        /// Returns one hash for every area containing the user's position, so overlapping areas
        /// yield several hashes; outside all areas the list is empty.
        /// </summary>
        protected List<int> GetCurrentPlayerAreas()
        {
            List<int> areas = new List<int>();
            for(int i = 0; i < mainAreas.Length; i++)
            {
                for(int j = 0; j < mainAreas[i].areas.Length; j++)
                {
                    if(mainAreas[i].areas[j].isInside(NotifyManager.instance.activeUser.transform.position))
                    {
                        areas.Add(mainAreas[i].areas[j].hash);
                    }
                }
            }
            return areas;
        }
        
        /// <summary>
        /// Explicit IGameObject members forwarding to the component's own transform, gameObject and
        /// enabled.
        /// </summary>
        Transform IGameObject.transform { get { return transform; } }
        GameObject IGameObject.gameObject { get { return gameObject; } }
        bool IGameObject.enabled { get { return enabled; } set { enabled = value; } }
    }
}
