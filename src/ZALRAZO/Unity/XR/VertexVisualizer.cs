using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Unity.XR.Snapping;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// The script to improve the snapping adding a small visualization of the vertices.
    /// </summary>
    public class VertexVisualizer : MonoBehaviour
    {
        /// <summary>
        /// The prefab used for the vertices
        /// </summary>
        [SerializeField]
        [Tooltip("The prefab used for the vertices")]
        private GameObject _vertexPrefab = null;

        /// <summary>
        /// Display all the vertices, may be slow for huge models
        /// </summary>
        [SerializeField]
        [Tooltip("Display all the vertices, may be slow for huge models")]
        private bool _showVertices = true;

        /// <summary>
        /// The displayed vertices are within a specific radius
        /// </summary>
        [SerializeField]
        [Tooltip("The displayed vertices are within a specific radius")]
        private bool _showOnlyInRange = true;

        /// <summary>
        /// The raduis where the points are displayed
        /// </summary>
        [SerializeField]
        [Tooltip("The raduis where the points are displayed")]
        [Range(0f, 10f)]
        private float _radius = 0.2f;


        /// <summary>
        /// Created once in Init and never destroyed here, so every pooled marker outlives any
        /// single target and is reused across hits.
        /// </summary>
        private Transform _vertexPoolParent = null;
        private List<Transform> _vertexPool = null;
        /// <summary>
        /// Vertices are cached per collider transform and never evicted, so a mesh that changes
        /// after its first hit keeps its old points.
        /// </summary>
        private Dictionary<Transform, List<Vector3>> _dynamicMeshCache = null;
        /// <summary>
        /// Keyed by the snapping settings guid, so every child sharing those settings reuses one
        /// vertex list instead of one per collider.
        /// </summary>
        private Dictionary<string, List<Vector3>> _dynamicSnappingMeshCache = null;

        private Transform _lastDisplayedTransform = null;
        private bool _initDone = false;

        public enum CacheType
        {
            snapping,
            transform,
            none
        }

        private void Start()
        {
            Init();
        }

        /// <summary>
        /// Initialize visualizer
        /// </summary>
        public void Init()
        {
            // Guarded so that calling Init again from outside, before or after Start, keeps the
            // existing caches and pool parent.
            if (!_initDone)
            {
                _dynamicMeshCache = new Dictionary<Transform, List<Vector3>>(50);
                _dynamicSnappingMeshCache = new Dictionary<string, List<Vector3>>(50);
                _vertexPool = new List<Transform>(500);

                _vertexPoolParent = new GameObject("__DYNAMIC_VERTEX_PARENT").transform;
                _initDone = true;
            }
        }

        /// <summary>
        /// Is this object toe cache or does it already cacched?
        /// </summary>
        /// <param name="transform">the transform to check</param>
        /// <param name="cacheType">the type of cache, snapping or object cache</param>
        /// <returns>state if its cached already or not</returns>
        public bool Cached(Transform transform, out CacheType cacheType)
        {
            // Objects with ITargetMoveObject are looked up by guid in the snapping cache; all
            // others are looked up by their own transform.
            ITargetMoveObject moveObject = transform.GetComponent<ITargetMoveObject>();
            if (moveObject == null)
            {
                cacheType = CacheType.transform;
                return ContainsObject(transform);
            }

            cacheType = CacheType.snapping;
            return ContainsGuid(SnappingFunctions.GetSnappingSettingsFromChild(moveObject).guid);
        }

        /// <summary>
        /// Modifies the hit output to match with the vertices plus additional information about snapping and vertices
        /// </summary>
        /// <param name="hit">the hit ray collision</param>
        /// <returns></returns>
        public Vector3 CheckVertexSnapping(RaycastHit hit)
        {
            List<Vector3> vertices = null;
            CacheType cacheType = CacheType.none;
            string guid = string.Empty;

            // When nothing is cached, cacheType still comes back as snapping or transform, so the
            // lookup below uses whichever cache the first-time path just filled.
            bool containsKey = Cached(hit.collider.transform, out cacheType);
            // snapping cache
            if (containsKey && cacheType == CacheType.snapping)
            {
                ITargetMoveObject parent = hit.collider.GetComponent<ITargetMoveObject>();
                if (parent != null)
                {
                    guid = SnappingFunctions.GetSnappingSettingsFromChild(parent).guid;
                }
            }

            // no key try to find 
            if (!containsKey)
            {
                ITargetMoveObject parent = hit.collider.GetComponent<ITargetMoveObject>();
                if (parent != null)
                {
                    var snappingSettings = SnappingFunctions.GetSnappingSettingsFromChild(parent);
                    if (snappingSettings != null)
                    {
                        // Vertices come from the snapping settings transform rather than from the
                        // hit collider, so they cover the whole snapping group.
                        vertices = MeshTools.GetAllVertex(snappingSettings.transform, true, true);
                    }

                    // additional double check
                    if (vertices != null && vertices.Count > 0)
                    {
                        guid = snappingSettings.guid;
                        TryAddSnappingEntry(snappingSettings.guid, vertices);
                        containsKey = true;
                    }
                }

                // we want to have a normal transform with mesh vertices
                if (!containsKey && hit.collider.GetComponent<MeshFilter>() != null && !hit.collider.GetComponent<MeshFilter>().sharedMesh.name.Contains("Combined Mesh"))
                {
                    vertices = MeshTools.GetAllVertex(hit.collider.transform, true, true);
                    if (vertices.Count > 0)
                    {
                        TryAddTransform(hit.collider.transform, vertices);
                        cacheType = CacheType.transform;
                        containsKey = true;
                    }
                }
                else
                {
                    // Reached for a collider that has a snapping parent or cannot be used as a
                    // plain mesh, so markers from an earlier target do not stay visible.
                    HideVerticesInRange();
                }
            }

            if (containsKey)
            {
                MeshTools.Anchor anchor = null;
                // use snapping cache
                if (cacheType == CacheType.snapping)
                {
                    // Returns null when no vertex lies within _radius of the hit, and the code
                    // then falls back to the raw hit point.
                    anchor = MeshTools.GetClosestVertex(_dynamicSnappingMeshCache[guid], hit.point, _radius);
                }

                // normal object cache
                if (cacheType == CacheType.transform)
                {
                    anchor = MeshTools.GetClosestVertex(_dynamicMeshCache[hit.collider.transform], hit.point, _radius);
                }

                if (anchor != null)
                {
                    if (_showVertices)
                    {
                        // With range display, markers are refreshed on every hit because the
                        // visible subset moves with the pointer. With full display they are
                        // rebuilt only when the collider changes.
                        if (_showOnlyInRange || _lastDisplayedTransform != hit.collider.transform)
                        {
                            if (cacheType == CacheType.transform)
                            {
                                ShowVertices(_dynamicMeshCache[hit.collider.transform], anchor.position);
                            }

                            if (cacheType == CacheType.snapping)
                            {
                                ShowVertices(_dynamicSnappingMeshCache[guid], anchor.position);
                            }
                            _lastDisplayedTransform = hit.collider.transform;
                        }
                    }

                    // Only the local copy of the struct changes; callers must use the returned
                    // position.
                    hit.point = anchor.position;

                    return anchor.position;
                }
            }

            // Cleared so that the next hit on the same collider rebuilds the full vertex display
            // after a miss.
            _lastDisplayedTransform = null;
            return hit.point;
        }

        private bool ContainsObject(Transform transform)
        {
            return _dynamicMeshCache.ContainsKey(transform);
        }

        /// <summary>
        /// Try adding a new snapping entry to the visualizer
        /// </summary>
        /// <param name="guid">snapping guid</param>
        /// <param name="points">all points for the snapping</param>
        /// <returns>state if the snapping entry was successfull</returns>
        public bool TryAddSnappingEntry(string guid, List<Vector3> points)
        {
            // The first list stored for a guid wins; later calls with other points return false
            // and leave it unchanged.
            if (!_dynamicSnappingMeshCache.ContainsKey(guid))
            {
                _dynamicSnappingMeshCache.Add(guid, points);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Try adding a new transform entry to the visualizer
        /// </summary>
        /// <param name="transform">scene object the points are associated with</param>
        /// <param name="points">all points for the associated object</param>
        /// <returns>state if the object entry was successfull</returns>
        public bool TryAddTransform(Transform transform, List<Vector3> points)
        {
            if (!_dynamicMeshCache.ContainsKey(transform))
            {
                _dynamicMeshCache.Add(transform, points);
                return true;
            }

            return false;
        }

        private bool ContainsGuid(string guid)
        {
            return _dynamicSnappingMeshCache.ContainsKey(guid);
        }

        private void ShowVertices(List<Vector3> vertices, Vector3 point)
        {
            List<Vector3> allVertices = null;
            if (_showOnlyInRange)
            {
                // Range display uses only the vertices within _radius of the snapped anchor, not
                // of the raw hit point.
                allVertices = MeshTools.GetAllVerticesInRange(vertices, point, _radius);
            }
            else
            {
                allVertices = vertices;
            }

            if (allVertices.Count > 0)
            {
                // set amount of points visible
                if (allVertices.Count >= _vertexPool.Count)
                {
                    for (int i = _vertexPool.Count; i < allVertices.Count; i++)
                    {
                        Transform vertexTransform = Instantiate(_vertexPrefab).transform;
                        vertexTransform.SetParent(_vertexPoolParent);
                        _vertexPool.Add(vertexTransform);
                    }
                }

                for (int i = 0; i < allVertices.Count; i++)
                {
                    // Checking activeInHierarchy before SetActive skips redundant state changes on
                    // markers that already have the right state.
                    if (!_vertexPool[i].gameObject.activeInHierarchy)
                    {
                        _vertexPool[i].gameObject.SetActive(true);
                    }
                    _vertexPool[i].position = allVertices[i];
                }

                // disable all other unused ones
                for (int i = allVertices.Count; i < _vertexPool.Count; i++)
                {
                    if (_vertexPool[i].gameObject.activeInHierarchy)
                    {
                        _vertexPool[i].gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                HideVerticesInRange();
            }
        }

        public void HideVerticesInRange()
        {
            for (int i = 0; i < _vertexPool.Count; i++)
            {
                if (_vertexPool[i].gameObject.activeInHierarchy)
                {
                    _vertexPool[i].gameObject.SetActive(false);
                }
            }
        }
    }
}
