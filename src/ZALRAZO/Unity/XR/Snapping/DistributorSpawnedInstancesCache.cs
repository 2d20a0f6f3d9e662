/*
 * Keeps the instances spawned for one SnappingObjectDistributor in a list. AddInstance can skip
 * duplicates, and GetAllInstances first drops destroyed entries, then hands back the list. A cache
 * compares equal to its own distributor object and to any other cache for the same distributor.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using ZALRAZO.Unity;

namespace ZALRAZO.Unity.XR.Snapping
{
    public class DistributorSpawnedInstancesCache : IEquatable<SnappingObjectDistributor>
    {
        #region Elements
        public SnappingObjectDistributor distributor { get; private set; }
        internal List<ITargetMoveObject> _spawnedInstances;
        #endregion
        public DistributorSpawnedInstancesCache(SnappingObjectDistributor distributor)
        {
            this.distributor = distributor;
            this._spawnedInstances = new List<ITargetMoveObject>();
        }
        #region API Functions
        /// <summary>
        /// With checkExisting false, the linear Contains scan is skipped, so the same instance can
        /// be stored twice.
        /// </summary>
        public void AddInstance(ITargetMoveObject newInstance, bool checkExisting = true)
        {
            if (checkExisting)
            {
                if (!this._spawnedInstances.Contains(newInstance))
                    this._spawnedInstances.Add(newInstance);
                else
                    Debug.LogWarningFormat("Unable to add the instance {0} as new, because it is already in the cache", newInstance.transform.name);
            }
            else
                this._spawnedInstances.Add(newInstance);
        }
        /// <summary>
        /// Returns the internal list itself, so any changes a caller makes go straight into the
        /// cache.
        /// </summary>
        public IList<ITargetMoveObject> GetAllInstances()
        {
            CleanDestroyedInstances();
            return _spawnedInstances;
        }
        public void RemoveInstance(ITargetMoveObject instanceToRemove)
        {
            _spawnedInstances.Remove(instanceToRemove);
        }
        public void CleanDestroyedInstances()
        {
            // Walks backward so that RemoveAt shifts only entries already checked; with three
            // entries, removing index 2 leaves indices 0 and 1 still to visit.
            for (int i = _spawnedInstances.Count - 1; i > -1; i--)
            {
                if (IGameObjectHelper.IsDestroyed(_spawnedInstances[i]))
                {
                    _spawnedInstances.RemoveAt(i);
                }
            }
        }
        #endregion
        #region Override Functions
        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(obj, null))
                return false;
            // Lets a cache match its own distributor passed as an object, as well as another
            // cache.
            if (object.ReferenceEquals(obj, distributor))
                return true;
            var other = obj as DistributorSpawnedInstancesCache;
            if (object.ReferenceEquals(other, null))
                return false;
            return other.distributor == this.distributor;
        }
        public bool Equals(SnappingObjectDistributor other)
        {
            return distributor == other;
        }
        public static bool operator ==(DistributorSpawnedInstancesCache dsic1, DistributorSpawnedInstancesCache dsic2)
        {
            if (object.ReferenceEquals(dsic1, dsic2))
                return true;
            if ((object)dsic1 == null || (object)dsic2 == null)
                return false;
            // Equality here rests on hash codes, which come from distributorGUID, not on Equals.
            // Any two caches whose GUIDs hash to the same value compare equal.
            return dsic1.GetHashCode() == dsic2.GetHashCode();
        }
        public static bool operator !=(DistributorSpawnedInstancesCache dsic1, DistributorSpawnedInstancesCache dsic2)
        {
            return !(dsic1 == dsic2);
        }
        public override int GetHashCode()
        {
            return distributor.distributorGUID.GetHashCode();
        }
        #endregion
    }
}
