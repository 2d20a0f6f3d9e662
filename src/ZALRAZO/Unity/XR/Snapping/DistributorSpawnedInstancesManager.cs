/*
 * Tracks, for each spawner, the objects it has spawned, so they can be looked up and torn down
 * together. Each entry in distributorsSpawnCache pairs a SnappingObjectDistributor with its list
 * of spawned instances. Lookups scan the list from the start and act on the first entry whose
 * distributor matches. AddNewInstance creates an entry when none exists, so RegisterDistributor
 * need not run first. DestroySpawnedInstances empties the instances of every entry but keeps the
 * entries themselves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Snapping
{
    /// <summary>
    /// Keeps one cache entry per spawner, each holding the instances that spawner has created; the
    /// list exists from the start, so a scene without a spawner has an empty one.
    /// </summary>
    public class DistributorSpawnedInstancesManager
    {
        /// <summary>
        /// Only this class can replace the list, but a caller holding it can still change its
        /// contents.
        /// </summary>
        public List<DistributorSpawnedInstancesCache> distributorsSpawnCache { get; private set; }

        public DistributorSpawnedInstancesManager()
        {
            distributorsSpawnCache = new List<DistributorSpawnedInstancesCache>();
        }

        public void RegisterDistributor(SnappingObjectDistributor distributor)
        {
            if (distributorsSpawnCache == null)
                distributorsSpawnCache = new List<DistributorSpawnedInstancesCache>();

            var cache = new DistributorSpawnedInstancesCache(distributor);

            // A freshly built entry is compared here, so whether a duplicate is caught depends on
            // how DistributorSpawnedInstancesCache defines equality.
            if (!distributorsSpawnCache.Contains(cache))
                distributorsSpawnCache.Add(cache);
        }

        /// <summary>
        /// Scans the entries in order and returns the first distributor whose GUID matches, or null
        /// when none matches or the cache is empty.
        /// </summary>
        public SnappingObjectDistributor GetDistributorFromGUID(string guid)
        {
            if (distributorsSpawnCache == null)
                distributorsSpawnCache = new List<DistributorSpawnedInstancesCache>();

            for (int i = 0; i < distributorsSpawnCache.Count; i++)
            {
                if (distributorsSpawnCache[i].distributor.distributorGUID == guid)
                    return distributorsSpawnCache[i].distributor;
            }

            return null;
        }

        /// <summary>
        /// Matches on the prefab reference, so when two spawners share a prefab, the one whose
        /// entry comes first is returned.
        /// </summary>
        public SnappingObjectDistributor FindDistributorFromPrefab(GameObject prefab)
        {
            if (distributorsSpawnCache == null)
                distributorsSpawnCache = new List<DistributorSpawnedInstancesCache>();

            for (int i = 0; i < distributorsSpawnCache.Count; i++)
            {
                if (distributorsSpawnCache[i].distributor.prefab == prefab)
                    return distributorsSpawnCache[i].distributor;
            }

            return null;
        }

        /// <summary>
        /// Only the first entry for the distributor is checked, and a distributor with no entry
        /// yields false.
        /// </summary>
        public bool ContainsInstance(SnappingObjectDistributor distributor, ITargetMoveObject instanceToCheck)
        {
            var hasBeenFound = false;
            for (int i = 0; i < distributorsSpawnCache.Count; i++)
            {
                if (distributorsSpawnCache[i].distributor == distributor)
                {
                    hasBeenFound = distributorsSpawnCache[i]._spawnedInstances.Contains(instanceToCheck);
                    break;
                }
            }

            return hasBeenFound;
        }

        public void AddNewInstance(SnappingObjectDistributor distributor, ITargetMoveObject newInstance)
        {
            var hasBeenFound = false;
            for (int i = 0; i < distributorsSpawnCache.Count; i++)
            {
                if (distributorsSpawnCache[i].distributor == distributor)
                {
                    distributorsSpawnCache[i].AddInstance(newInstance);
                    hasBeenFound = true;
                    break;
                }
            }

            // A distributor with no entry gets one here, so instances can be recorded without a
            // prior RegisterDistributor call.
            if (!hasBeenFound)
            {
                var newCache = new DistributorSpawnedInstancesCache(distributor);
                newCache.AddInstance(newInstance); 

                distributorsSpawnCache.Add(newCache);
            }
        }

        /// <summary>
        /// Does nothing when the distributor has no entry.
        /// </summary>
        public void RemoveInstance(SnappingObjectDistributor distributor, ITargetMoveObject newInstance)
        {
            for (int i = 0; i < distributorsSpawnCache.Count; i++)
            {
                if (distributorsSpawnCache[i].distributor == distributor)
                {
                    distributorsSpawnCache[i].RemoveInstance(newInstance);
                    break;
                }
            }
        }

        public IList<ITargetMoveObject> GetAllInstances(SnappingObjectDistributor distributor)
        {
            for (int i = 0; i < distributorsSpawnCache.Count; i++)
            {
                if (distributorsSpawnCache[i].distributor == distributor)
                {
                    // This is a read-only view over the live list, so later adds and removals show
                    // through it, but callers can't change it.
                    return distributorsSpawnCache[i]._spawnedInstances.AsReadOnly();
                }
            }

            // A distributor with no entry gets a new empty list rather than null, so callers can
            // iterate without a check.
            return new List<ITargetMoveObject>();
        }

        public void DestroySpawnedInstances()
        {
            for (int i = 0; i < distributorsSpawnCache.Count; i++)
            {
                // Walks backwards so that RemoveAt(j) never shifts an index still to be visited;
                // with 3 instances it destroys and removes index 2, then 1, then 0.
                for (int j = distributorsSpawnCache[i]._spawnedInstances.Count-1; j > -1; j--)
                {
                    SnappingOptions.Destroy(distributorsSpawnCache[i]._spawnedInstances[j]);
                    distributorsSpawnCache[i]._spawnedInstances.RemoveAt(j);
                }
            }
        }
    }
}
