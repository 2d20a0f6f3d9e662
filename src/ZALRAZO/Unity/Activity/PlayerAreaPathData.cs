/*
 * Holds one area's entry count together with the hash that identifies the area.
 */
using UnityEngine;

using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.Serialization;

namespace ZALRAZO.Unity.Activity
{
    [System.Serializable]
    public class PlayerAreaPathData
    {
        public int inCount;
        public int hash;

        public PlayerAreaPathData(int count, int hash) 
        {
            inCount = count;
            this.hash = hash;
        }
    }
}
