/*
 * A value snapshot of an array of snapping bounds, made of a guid plus, for each bounds, a copy of
 * its local points and its local center. It provides equality that compares the contents, and
 * extension methods that write and read the guid, points and centers in one fixed order. isValid
 * isn't stored, so it is set to true when the data is read back.
 */
using System;
using System.Collections.Generic;
using ZALRAZO.Unity.Serialization;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Snapping
{
    [Serializable]
    public struct SnappingSettingsData : IEquatable<SnappingSettingsData>
    {
        public string guid;
        /// <summary>
        /// A default struct has false here, while the constructor, UpdateData and
        /// ReadSnappingSettingsData all set it to true.
        /// </summary>
        public bool isValid;
        public List<Vector3[]> localPoints;
        public Vector3[] localCenters;

        /// <summary>
        /// Each bounds' points are copied into a new array, so the snapshot keeps its own arrays;
        /// entry i of localPoints and of localCenters belongs to sBounds[i].
        /// </summary>
        public SnappingSettingsData(SnappingBounds[] sBounds, string guid)
        {
            this.isValid = true;

            this.guid = guid;

            this.localPoints = new List<Vector3[]>(sBounds.Length);
            this.localCenters = new Vector3[sBounds.Length];

            for (int i = 0; i < sBounds.Length; i++)
            {
                localCenters[i] = sBounds[i].localCenter;
                this.localPoints.Add(new Vector3[sBounds[i].localPoints.Length]);
                sBounds[i].localPoints.CopyTo(localPoints[i], 0);
            }
        }

        /// <summary>
        /// Unboxes obj to this struct and hands it to the typed Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.Equals((SnappingSettingsData)obj);
        }

        /// <summary>
        /// The checks run in this order: guid and flag, then point lists, then centers. The first
        /// mismatch leaves diffCheck false, and no later check runs.
        /// </summary>
        public bool Equals(SnappingSettingsData ssd)
        {
            bool diffCheck = this.isValid == ssd.isValid && this.guid == ssd.guid;
            if (diffCheck)
            {
                // The lists count as equal when both are null, or when they hold the same number of
                // entries. The loop then compares each entry point by point.
                diffCheck = this.localPoints == null ? ssd.localPoints == null :
                            ssd.localPoints != null && this.localPoints.Count == ssd.localPoints.Count;
                if (diffCheck && this.localPoints != null)
                {
                    for (int i = 0; i < this.localPoints.Count; i++)
                    {
                        if (!PointsEqual(this.localPoints[i], ssd.localPoints[i]))
                        {
                            diffCheck = false;
                            break;
                        }
                    }
                }

                if (diffCheck)
                {
                    // The centers follow the same rule: both null, or equal length and equal values.
                    // Vector3 != uses Unity's approximate comparison.
                    diffCheck = this.localCenters == null ? ssd.localCenters == null :
                                ssd.localCenters != null && this.localCenters.Length == ssd.localCenters.Length;
                    if (diffCheck && this.localCenters != null)
                    {
                        for (int i = 0; i < this.localCenters.Length; i++)
                        {
                            if (this.localCenters[i] != ssd.localCenters[i])
                            {
                                diffCheck = false;
                                break;
                            }
                        }
                    }
                }
            }
            
            return diffCheck;
        }

        /// <summary>
        /// Two null arrays count as equal and a single null doesn't; otherwise the lengths must
        /// match, and then each element is compared with Unity's approximate Vector3 comparison.
        /// </summary>
        private static bool PointsEqual(Vector3[] a, Vector3[] b)
        {
            if (a == null || b == null)
                return a == b;
            if (a.Length != b.Length)
                return false;
            for (int j = 0; j < a.Length; j++)
            {
                if (a[j] != b[j])
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                int hash = 17;
                // The guid and the flag are hashed by value, and the list and array add only their
                // sizes, so equal snapshots hash alike.
                hash = hash * 23 + (this.guid != null ? this.guid.GetHashCode() : 0);
                hash = hash * 23 + this.isValid.GetHashCode();
                if (this.localPoints != null)
                {
                    hash = hash * 23 + this.localPoints.Count;
                }
                if (this.localCenters != null)
                {
                    hash = hash * 23 + this.localCenters.Length;
                }
                
                return hash;
            }
        }

        /// <summary>
        /// Rebuilds every field from new arrays, as the constructor does. Called on a copy of the
        /// struct, it changes only that copy.
        /// </summary>
        public void UpdateData(SnappingBounds[] sBounds, string guid)
        {
            this.isValid = true;

            this.guid = guid;

            this.localPoints = new List<Vector3[]>(sBounds.Length);
            this.localCenters = new Vector3[sBounds.Length];

            for (int i = 0; i < sBounds.Length; i++)
            {
                localCenters[i] = sBounds[i].localCenter;
                this.localPoints.Add(new Vector3[sBounds[i].localPoints.Length]);
                sBounds[i].localPoints.CopyTo(localPoints[i], 0);
            }
        }
    }

    public static class SnappingSettingsDataExtension
    {
        /// <summary>
        /// Reads the Int32 count that the list Write puts first. A negative count yields null, and
        /// zero yields an empty list.
        /// </summary>
        public static List<SnappingSettingsData> ReadSnappingSettingsDataList(this SerializationReader sr)
        {
            int count = sr.ReadInt32();
            
            if (count < 0)
            
                return null;
            
            List<SnappingSettingsData> ssdl = new List<SnappingSettingsData>(count);
            
            for (int i = 0; i < count; i++)
            
                ssdl.Add(sr.ReadSnappingSettingsData());
            
            return ssdl;
        }
        
        /// <summary>
        /// Reads in the same order as Write: guid, point lists, then centers.
        /// </summary>
        public static SnappingSettingsData ReadSnappingSettingsData(this SerializationReader sr)
        {
            
            var data = new SnappingSettingsData();

            data.isValid = true;
            
            data.guid = sr.ReadString();
            
            data.localPoints = sr.ReadVector3ListArray();
            data.localCenters = sr.ReadVector3Array();
			
			return data;
        }
        
        /// <summary>
        /// Writes the count before the items, as ReadSnappingSettingsDataList expects.
        /// </summary>
        public static void Write(this SerializationWriter sw, List<SnappingSettingsData> snappingSettingsDatas)
        {
            sw.Write(snappingSettingsDatas.Count);
            
            for (int i = 0; i < snappingSettingsDatas.Count; i++)
            
                sw.Write(snappingSettingsDatas[i]);
        }

        /// <summary>
        /// isValid isn't written; the reader sets it to true.
        /// </summary>
        public static void Write(this SerializationWriter sw, SnappingSettingsData snappingSettingsData)
        {
            sw.Write(snappingSettingsData.guid);
            sw.Write(snappingSettingsData.localPoints);
            sw.Write(snappingSettingsData.localCenters);
        }
    }
}
