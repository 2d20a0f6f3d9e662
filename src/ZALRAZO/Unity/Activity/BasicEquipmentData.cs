/*
 * Produces the activity's equipment task: each name in equipmentNames with its result from the
 * Equipment component, plus a time line. The task is built once and cached in the inherited
 * _equipmentTask. It is built either when GetEquipmentTask is first asked for it, or by
 * OnPlayerAreaChanged when the player leaves the area named "Vestiaires" after the activity has
 * started. Both paths check for null, so whichever runs first wins, and only the area-change path
 * records a measured time.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Unity.Activity
{
    public class BasicEquipmentData : EquipmentData
    {
        /// <summary>
        /// Hashes of the areas passed to the previous OnPlayerAreaChanged call, used to tell that
        /// the player has just left the locker area.
        /// </summary>
        List<int> _previousAreas = new List<int>();
        
        public BasicEquipmentData()
        {

        }

        public override void Init()
        {

        }

        public override Task GetEquipmentTask()
        {
            // After the first build the cached task is returned unchanged, so equipping done later
            // does not change its results.
            if(_equipmentTask == null)
            {
                _equipmentTask = new Task("S'équiper", "Prendre ses EPI");
                CubicArea area = GetFirstArea("Vestiaires");
                if(area != null)
                {
                    List<int> areas = GetCurrentPlayerAreas();
                    // Adds the warning if the player stands in any area other than the locker
                    // area. Areas {locker, corridor} give one warning because of the break, while
                    // the locker area alone, or no area at all, gives none.
                    for(int i = 0; i < areas.Count; i++)
                    {
                        if(areas[i] != area.hash)
                        {
                            _equipmentTask.AddItem("L'utilisateur ne s'est pas équipé ou pas au bon moment", Result.None);
                            break;
                        }
                    }
                }
                for(int i = 0; i < equipmentNames.Length; i++)
                {
                    _equipmentTask.AddItem(equipmentNames[i], equipment.GetResult(equipmentNames[i]));
                }
                _equipmentTask.AddItem("Temps passé à s'équiper: N/A", Result.None);
            }
            return _equipmentTask;
        }
        
        public override void OnPlayerAreaChanged(List<CubicArea> actualAreas)
        {
            if(_activityStarted && actualAreas != null)
            {
                CubicArea area = GetFirstArea("Vestiaires");
                if(area != null)
                {
                    bool wasInArea = false;
                    for(int i = 0; i < _previousAreas.Count; i++)
                    {
                        if(_previousAreas[i] == area.hash)
                        {
                            wasInArea = true;
                            break;
                        }
                    }
                    bool isOut = true;
                    for(int i = 0; i < actualAreas.Count; i++)
                    {
                        if(actualAreas[i].hash == area.hash)
                        {
                            isOut = false;
                            break;
                        }
                    }
                    
                    // Being inside the locker area on the last call and outside it now builds the
                    // task, but only if nothing has built it yet.
                    if(wasInArea && isOut && _equipmentTask == null)
                    {
                        _equipmentTask = new Task("S'équiper", "Prendre ses EPI");
                        for(int i = 0; i < equipmentNames.Length; i++)
                        {
                            _equipmentTask.AddItem(equipmentNames[i], equipment.GetResult(equipmentNames[i]));
                        }
                        // Stamps the current time on the counter created in StartActivity before
                        // its elapsed time is formatted into the report line.
                        _equipementTaskCounter.SetElapsedTime(Time.time);
                        _equipmentTask.AddItem(string.Format("Temps passé à s'équiper: {0}", ActivityManager.GetTimeFromFloat(_equipementTaskCounter.elapsedTime)), Result.None);
                    }
                }
            }
            // The list is refreshed on every call, even before the activity starts, so each call
            // compares against the areas of the call before; a null argument leaves it empty.
            _previousAreas.Clear();
            if(actualAreas != null)
            {
                for(int i = 0; i < actualAreas.Count; i++)
                {
                    _previousAreas.Add(actualAreas[i].hash);
                }
            }
        }
    }
}
