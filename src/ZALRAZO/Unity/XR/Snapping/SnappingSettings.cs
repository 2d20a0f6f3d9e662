/*
 * Describes where an object may snap: a set of SnappingBounds regions, each with permission
 * hashes, plus an index (surfacesBounds) from permission hash to the bounds that carry it. Editor
 * helpers build those regions from the object's mesh vertices. While measuring, they detach the
 * transform and reset its rotation and scale, then put them back. Init runs once, from Start or
 * from a caller. It fills bounds from a static vertex cache keyed by the GUID's hash, or computes
 * and caches them, then registers the component with ReplayManager. For replays it stores
 * position, rotation and scale per tick and later interpolates between two loaded frames, while
 * equality, hashing and ordering all depend on _replayId alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ZALRAZO.Utils;
using ZALRAZO.Unity.XR;
using ILogger = ZALRAZO.Utils.Log.ILogger;
using Diagnostics = System.Diagnostics; //ignora errore IDE currentContext

namespace ZALRAZO.Unity.XR.Snapping
{	
	/// <summary>
	/// Contiene le informazioni che riguardano un oggetto, con cui è possibile permana lo snapping
	/// </summary>
	[DisallowMultipleComponent]
	[AddComponentMenu("ZALRAZO/Snapping/SnappingSettings")]
	public class SnappingSettings : MonoBehaviour, IReplayable, IComparable, IEquatable<SnappingSettings>, IGameObject, IInitable
	{
        // Private fields

		[SerializeField] private string _guid = null;// the id that identify this object

        // Public fields

		[Tooltip("Show the area where the snapping is allowed")]
		public bool showSnapArea = false;
        /// <summary>
        /// Used as the radius of the wire sphere drawn in the editor when showSnapArea is set.
        /// </summary>
        [Tooltip("The maximum distance when the snapping is allowed")]
        [Range(0.01f, 100f)]
        public float maxSnappingDistance = 5f;
        [Tooltip("Allow this object to be placed only if there's a collider")]
        public bool placeOnlyOnCollider = true;
        /// <summary>
        /// Copied into every bound's snappingSettingsID during Init, so bounds of identical items
        /// share the same value.
        /// </summary>
        [Tooltip("This ID is used to find identical items")]
        public string id = null;
        /// <summary>
        /// Grown one element at a time by AddNewBounds, so a bound's index is the order in which it
        /// was added; LoadVerticeData relies on that index matching the cached arrays.
        /// </summary>
        public SnappingBounds[] bounds;
		/// <summary>
		/// Keyed by permission hash; a bound with several hashes is listed under each of them. It
		/// stays null until ProcessSurfacesBounds or LoadVerticeData fills it, so ContainsSurface
		/// and GetBoundsFromPermissions need one of those to have run first.
		/// </summary>
		public Dictionary<Int32, List<SnappingBounds>> surfacesBounds = null;

        // Private field

        private Vector3 _lastPosition;
        private Quaternion _lastRotation;
        /// <summary>
        /// Cached in Init from the same GameObject; ReplayUpdateRecording forwards to it only when
        /// one was found.
        /// </summary>
        private ITargetMoveObject _movingObjectRef = null;

        /// <summary>
        /// Holds each child replayable's replayId as it was before the first rewrite by
        /// ReplayIdUpdate or ReplayIdUpdateRandom. Only the replayables present at that first call
        /// are recorded, and ReplayIdUpdate(true) restores from it before appending a new counter.
        /// </summary>
        private Dictionary<IReplayable, String> _originalReplayIds;

        /// <summary>
        /// Each instance starts with a fresh prefixed GUID. Equals, ==, CompareTo and GetHashCode
        /// compare only this string, and Init regenerates the ids only when it is exactly empty.
        /// </summary>
        public String _replayId = "_011_snappingSettings_" + Guid.NewGuid().ToString();
		/// <summary>
		/// Replaced through the replayData setter, which keeps a value only if it is a
		/// ReplayData&lt;FrameData&gt;; any other type leaves this field null.
		/// </summary>
		private ReplayData<FrameData> data = new ReplayData<FrameData>();
        /// <summary>
        /// Set in Init; SaveData and ReplayUpdateReplaying read it, so they depend on Init having
        /// run.
        /// </summary>
        private Transform _transform;

        /// <summary>
        /// Set at the very start of Init, so a second call, from Start or elsewhere, does nothing.
        /// </summary>
        private Boolean _initDone = false;
        /// <summary>
        /// A single FrameData reused across SaveData calls. It is dropped only when SaveFrame
        /// reports true, so the next save allocates a new object instead of overwriting the stored
        /// one.
        /// </summary>
        private FrameData _frameDataCache;

        private static ILogger _logger;

        // Public variables

		public bool active
		{
			get
            {
				// Looks up ITargetMoveObject on every access, and the setter does the same;
				// without that component on the GameObject both throw a NullReferenceException.
				return this.GetComponent<ITargetMoveObject>().active;
			}
			set
            {
				this.GetComponent<ITargetMoveObject>().active = value;
			}
		}

		/// <summary>
		/// Gets the unique identifier.
		/// </summary>
		/// <value>The unique identifier.</value>
        public string guid { 
			get
            {
				return _guid;
			}
			set
            {
				_guid = value;
			}
		}

        /// <summary>
        /// Set to True if Init was successful.
        /// </summary>
        /// <value>The init done.</value>
		public Boolean initDone
		{
			get
            {
				return _initDone;
			}
		}

		/// <summary>
		/// Resets the GUID.
		/// </summary>
		public void ResetGUID()
        {
			// Because the vertex cache is keyed by _guid.GetHashCode(), a new GUID makes the next
			// LoadVerticeData miss the cache and compute fresh data.
			_guid = System.Guid.NewGuid().ToString();
		}

        // Public methods

        /// <summary>
        /// Raises the draw gizmos selected event.
        /// </summary>
        void OnDrawGizmosSelected()
        {
            // Runs only in edit mode, so the sphere and bound gizmos disappear while playing.
            if (!Application.isPlaying)
            {
                if (this.transform.position != _lastPosition || this.transform.rotation != _lastRotation)
                {
                    _lastPosition = this.transform.position;
                    _lastRotation = this.transform.rotation;
                }

                if (showSnapArea)
                {
                    Gizmos.DrawWireSphere(this.transform.position, maxSnappingDistance);
                }

                if (this.bounds != null)
                {
                    for (int i = 0; i < this.bounds.Length; i++)
                    {
                        // Each bound decides on its own, through show, whether it draws itself
                        // relative to this transform.
                        if (this.bounds[i].show)
                        {
                            this.bounds[i].DrawGizmos(this.transform);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Gets the encapsulated bounds.
		/// </summary>
		/// <returns>The encapsulated bounds.</returns>
		/// <param name="points">Points.</param>
		internal EncapsulatedBounds GetEncapsulatedBounds(List<Vector3> points = null)
        {
			// When transform is null, the default EncapsulatedBounds comes back with its fields
			// unset.
			EncapsulatedBounds encapsulatedBounds = new EncapsulatedBounds();

			if (this.transform != null)
            {
                // The rotation is zeroed so that vertices gathered now give an axis-aligned box in
                // the unrotated pose; it is restored at the end. Points passed in by the caller
                // are used as given and are not affected by this.
                Quaternion originalRot = this.transform.rotation;
                this.transform.rotation = Quaternion.identity;

                if (points == null)
                {
                    points = MeshTools.GetAllVertex(this.transform, true, true);
                }

                // Starting from a zero-size box at the first point lets Encapsulate grow it
                // without including the origin. An empty point list throws here on points[0].
                encapsulatedBounds.bounds = new Bounds(points[0], Vector3.zero);
                for (int i = 0; i < points.Count; i++)
                {
                    encapsulatedBounds.bounds.Encapsulate(points[i]);
                }

                // Gives the box centre relative to the pivot. For example, a pivot at (0,0,0) with
                // vertices spanning x from 0 to 2 gives a centre of (1,…) and an offset of (1,…).
                encapsulatedBounds.centerOffset = encapsulatedBounds.bounds.center - this.transform.position;
                this.transform.rotation = originalRot;
            }
            return encapsulatedBounds;
		}

		/// <summary>
		/// Saves the vertice data.
		/// </summary>
		/// <returns>The vertice data.</returns>
        public SnappingSettingsData SaveVerticeData()
        {
            SnappingSettingsData obj = new SnappingSettingsData();
            // The returned object stays at isValid = false when there are no bounds, and in that
            // case surfacesBounds is left untouched.
            obj.isValid = false;

            if (this.bounds != null && this.bounds.Length > 0)
            {
                List<Vector3> points = MeshTools.GetAllVertex(this.transform, true, true);

                // Rewrites the gathered points into local space in place, gives each bound its
                // points, and rebuilds surfacesBounds before the data is packed.
                ProcessSurfacesBounds(points);

                obj.UpdateData(this.bounds, this._guid);
            }

            return obj;
        }

		/// <summary>
		/// Loads the vertice data.
		/// </summary>
		/// <returns><c>true</c>, if vertice data was loaded, <c>false</c> otherwise.</returns>
		public bool LoadVerticeData()
        {
            bool dataLoaded = false;

            // The cache is static, so all instances share it. The first instance to arrive creates
            // it and stores its own data; later ones read or add entries.
            if (SnappingOptions.snappingVerticeData != null)
            {
                SnappingSettingsData verticesObj;

                // Requires a non-null _guid, which Init ensures. Two GUIDs whose hash codes
                // collide would share one cache entry.
                if (SnappingOptions.snappingVerticeData.TryGetValue(_guid.GetHashCode(), out verticesObj))
                {
                    // Rebuilt with the same hash-to-bounds grouping as ProcessSurfacesBounds, but
                    // with IntComparer and a capacity equal to the number of bounds.
                    surfacesBounds = new Dictionary<int, List<SnappingBounds>>(bounds.Length, new IntComparer());
                    for (int i = 0; i < bounds.Length; i++)
                    {
                        // Reads the cached arrays by the bound's index, so this assumes the bounds
                        // array has the same length and order as when the data was saved.
                        bounds[i].localPoints = verticesObj.localPoints[i];
                        for (int j = 0; j < bounds[i].permissionHashes.Length; j++)
                        {
                            if (!surfacesBounds.ContainsKey(bounds[i].permissionHashes[j]))
                            {
								surfacesBounds.Add(bounds[i].permissionHashes[j], new List<SnappingBounds>());
                            }
                            surfacesBounds[bounds[i].permissionHashes[j]].Add(bounds[i]);
                        }
                        bounds[i].localCenter = verticesObj.localCenters[i];
                    }
                }
                else
                {
					// On a cache miss the data is computed from the current mesh and stored for
					// the next instance with the same GUID.
					AddCurrentDataToSnappingOptionsCache();
                }

                // Returns true whenever the cache already existed, whether it was a hit or a miss;
                // it returns false only when this call created the cache.
                dataLoaded = true;
            }
            else
            {
                SnappingOptions.snappingVerticeData = new Dictionary<int, SnappingSettingsData>(20);
				AddCurrentDataToSnappingOptionsCache();
            }

            return dataLoaded;
        }

        private void AddCurrentDataToSnappingOptionsCache()
        {
			// Dictionary.Add throws on an existing key. Both callers reach this only after a
			// failed TryGetValue or on a freshly created dictionary.
			SnappingOptions.snappingVerticeData.Add(_guid.GetHashCode(), SaveVerticeData());
        }

		/// <summary>
		/// Automatically generates the all bounds.
		/// </summary>
		public void AutoGenerateAll()
        {
            // Each face is skipped if a bound with that name already exists, so a second call adds
            // nothing. New faces are appended in this order: Back, Bottom, Front, Left, Right,
            // Top.
            AutoGenerateBack();
            AutoGenerateBottom();
            AutoGenerateFront();
            AutoGenerateLeft();
            AutoGenerateRight();
            AutoGenerateTop();
        }

		/// <summary>
		/// Checks the existing bounds.
		/// </summary>
		/// <returns><c>true</c>, if existing bounds was checked, <c>false</c> otherwise.</returns>
		/// <param name="name">Name.</param>
		bool CheckExistingBounds(string name)
        {
            if (this.bounds != null && this.bounds.Length > 0)
            {
                for (int i = 0; i < this.bounds.Length; i++)
                {
                    // Comparison is case-insensitive, so an existing "bottom" blocks generating
                    // "Bottom".
                    if (this.bounds[i].name.ToLower() == name.ToLower())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

		/// <summary>
		/// Adds to the new bounds.
		/// </summary>
		/// <param name="newBounds">New bounds.</param>
		/// <param name="length">Length.</param>
		void AddNewBounds(SnappingBounds newBounds, int length)
        {
            // Callers pass length as the current count plus one. The first length-1 entries are
            // copied and the new bound is placed last.
            SnappingBounds[] temp = new SnappingBounds[length];

            if (this.bounds != null && this.bounds.Length > 0)
            {
                for (int i = 0; i < length - 1; i++)
                {
                    temp[i] = this.bounds[i];
                }

                temp[length - 1] = newBounds;
                this.bounds = new SnappingBounds[length];
                temp.CopyTo(this.bounds, 0);
            }
            else
            {
                // Reached when bounds is null or empty; in either case the result is a one-element
                // array.
                this.bounds = new SnappingBounds[1];
                this.bounds[0] = newBounds;
            }
        }

		/// <summary>
		/// Generates the raw bounds.
		/// </summary>
		public void AddRawBounds()
        {
            int length = 1;
            if (this.bounds != null)
            {
                length = this.bounds.Length + 1;
            }

            SnappingBounds newBounds = new SnappingBounds()
            {
                name = "New bounds",
                active = true,
                allowSubSnapping = false,
                advancedSubSnapping = false,
                allowSubAlign = false,
            };

			// Unlike AutoGenerateGeneric, the transform is not detached and its scale is not reset
			// here; only GetEncapsulatedBounds' temporary rotation reset applies.
			EncapsulatedBounds encapsulatedBound = this.GetEncapsulatedBounds();
            Vector3 centerToCenterOffset = encapsulatedBound.bounds.size; // the offset from the local center to Unity's center

            newBounds.transform = transform;
            // The box covers the whole object: its centre is the pivot-to-centre offset and its
            // size is the full encapsulated size.
            newBounds.bounds.center = encapsulatedBound.centerOffset;
            newBounds.bounds.size = encapsulatedBound.bounds.size;
            newBounds.color = Color.white;
            newBounds.maxSubDistance = .5f;

            AddNewBounds(newBounds, length);
        }

		/// <summary>
		/// Builds a thin slab for one face. Axes where the direction is non-zero get a thickness of
		/// 0.01, and the other axes keep the full bounds size; size is 0, so it adds nothing. For
		/// direction -up and a bounds size of (2,1,3), the result is (2,0.01,3) before conversion.
		/// </summary>
		Vector3 ConvertBoundsSizeToInvertSize(Vector3 direction, Vector3 boundsSize, Transform transform)
        {
            float size = 0f;
            float min = 0.01f;
            Vector3 invertSize = Vector3.zero;

            if (Mathf.Approximately(direction.x, 0))
            {
                invertSize.x = boundsSize.x + size;// size in the opposite line
            }
            else
            {
                invertSize.x = min; // force thinness to be work
            }

            if (Mathf.Approximately(direction.y, 0))
            {
                invertSize.y = boundsSize.y + size;
            }
            else
            {
                invertSize.y = min;
            }

            if (Mathf.Approximately(direction.z, 0))
            {
                invertSize.z = boundsSize.z + size;
            }
            else
            {
                invertSize.z = min;
            }
            // The vector is converted into the transform's local space. The absolute value is
            // taken afterwards because an inverse transform can flip component signs, and a size
            // must stay positive.
            invertSize = transform.InverseTransformVector(invertSize);

            return new Vector3(Mathf.Abs(invertSize.x), Mathf.Abs(invertSize.y), Mathf.Abs(invertSize.z));
        }

		/// <summary>
		/// Automatically generates the bottom bounds.
		/// </summary>
		public void AutoGenerateBottom()
        {
            // Each face helper passes the outward normal of that face. The stored bound direction
            // is its opposite, set in AutoGenerateGeneric.
            AutoGenerateGeneric(-Vector3.up, "Bottom", Color.yellow);
        }

		/// <summary>
		/// Automatically generates the top bounds.
		/// </summary>
		public void AutoGenerateTop()
        {
            AutoGenerateGeneric(Vector3.up, "Top", Color.cyan);
        }

		/// <summary>
		/// Automatically generates the back bounds.
		/// </summary>
		public void AutoGenerateBack()
        {
            AutoGenerateGeneric(-Vector3.forward, "Back", Color.red);
        }

		/// <summary>
		/// Automatically generates the front bounds.
		/// </summary>
		public void AutoGenerateFront()
        {
            AutoGenerateGeneric(Vector3.forward, "Front", Color.green);
        }

		/// <summary>
		/// Automatically generates the left bounds.
		/// </summary>
		public void AutoGenerateLeft()
        {
            AutoGenerateGeneric(-Vector3.right, "Left", Color.magenta);
        }

		/// <summary>
		/// Automatically generates the right bounds.
		/// </summary>
		public void AutoGenerateRight()
        {
            AutoGenerateGeneric(Vector3.right, "Right", Color.gray);
        }

		/// <summary>
		/// Deletes all the  bounds.
		/// </summary>
		public void DeleteAll()
        {
            // Only the array is cleared; surfacesBounds keeps its previous entries until it is
            // rebuilt.
            this.bounds = null;
        }

		/// <summary>
		/// Generates the self collider.
		/// </summary>
        public void GenerateSelfCollider()
        {
            // The parent, sibling index, rotation and scale are saved and then neutralised, so the
            // measured world-space box has the same size as a local one. They are restored
            // afterwards, in the same order as AutoGenerateGeneric uses.
            var trs = new TransformData(this.transform);
            var sibling = this.transform.GetSiblingIndex();
            this.transform.SetParent(null);
            this.transform.rotation = Quaternion.identity;
            this.transform.localScale = Vector3.one;

            var coll = GetComponent<Collider>();
            var boxcoll = coll as BoxCollider;
            // A BoxCollider is added only when the object has no collider at all. If a collider of
            // another type exists, boxcoll stays null and nothing is sized.
            if (boxcoll == null && coll == null)
                boxcoll = gameObject.AddComponent<BoxCollider>();
            if(boxcoll!=null){
                var bounds = GetEncapsulatedBounds();
                // The box centre is measured in world space and converted into the collider's
                // local space.
                boxcoll.center = this.transform.InverseTransformPoint(bounds.bounds.center);
                boxcoll.size = bounds.bounds.size;
            }

            this.transform.SetParent(trs.parent);
            this.transform.SetSiblingIndex(sibling);
            this.transform.rotation = trs.rotation;
            this.transform.localScale = trs.localScale;
        }

		/// <summary>
		/// Automatically generates the specific bounds.
		/// </summary>
		/// <param name="direction">Direction.</param>
		/// <param name="name">Name.</param>
		/// <param name="color">Color.</param>
        public void AutoGenerateGeneric(Vector3 direction, string name, Color color)
        {
            // Returns before touching the transform, so a duplicate name leaves the hierarchy
            // unchanged.
            if (CheckExistingBounds(name))
            {
                return;
            }

            var trs = new TransformData(this.transform);
            var sibling = transform.GetSiblingIndex();
            this.transform.SetParent(null);
            this.transform.rotation = Quaternion.identity;
            this.transform.localScale = Vector3.one;

            int length = 1;
            if (this.bounds != null)
            {
                length = this.bounds.Length + 1;
            }
            SnappingBounds newBounds = new SnappingBounds()
            {
                name = name,
                active = true,
                allowSubSnapping = false,
                advancedSubSnapping = false,
                allowSubAlign = false,
            };

            EncapsulatedBounds encapsulatedBound = this.GetEncapsulatedBounds();
            // Holds the full box size; half of it, multiplied by the direction, reaches from the
            // box centre to the chosen face.
            Vector3 centerToCenterOffset = encapsulatedBound.bounds.size; // the offset from the local center to Unity's center

            // this is needed because of a Unity's bug ad we can't use this left
            Vector3 centerToTransformCenterOffset = transform.position - encapsulatedBound.bounds.center;

            newBounds.transform = transform;
            // Puts the face centre in local space. Example: a box of size (2,2,2) centred at
            // pivot+(0,1,0) gives an offset of (0,-1,0). With direction up, this yields (0,1,0) -
            // (0,-1,0) = (0,2,0), which is the top face at local y = 2.
            newBounds.bounds.center = (Vector3.Scale(transform.InverseTransformDirection(direction), transform.InverseTransformVector(centerToCenterOffset / 2))) - this.transform.InverseTransformDirection(centerToTransformCenterOffset);
            newBounds.bounds.size = ConvertBoundsSizeToInvertSize(direction, centerToCenterOffset, transform);
            // The stored direction points inward, against the face normal. Each component is
            // rounded to a whole number so the stored axis is exact.
            newBounds.direction = this.transform.InverseTransformDirection(-direction);
            newBounds.direction.x = Mathf.RoundToInt(newBounds.direction.x);
            newBounds.direction.y = Mathf.RoundToInt(newBounds.direction.y);
            newBounds.direction.z = Mathf.RoundToInt(newBounds.direction.z);
            newBounds.color = color;
            newBounds.maxSubDistance = .5f;

            AddNewBounds(newBounds, length);

            // The parent is restored before the sibling index, because SetSiblingIndex acts within
            // the current parent.
            this.transform.SetParent(trs.parent);
            this.transform.SetSiblingIndex(sibling);
            this.transform.rotation = trs.rotation;
            this.transform.localScale = trs.localScale;
        }

        /// <summary>
        /// Creates the colliders.
        /// </summary>
        public void CreateColliders()
        {
            if (this.bounds == null || this.bounds.Length == 0)
            {
                return;
            }

            GameObject go = null;

            for (int i = 0; i < this.bounds.Length; i++)
            {
                // Inactive bounds get no child collider.
                if (this.bounds[i].active)
                {
                    // Skips any direct child that already has this name, so repeated calls do not
                    // create duplicates.
                    if (this.transform.Find(this.bounds[i].name))
                        continue;
                    
                    go = new GameObject(this.bounds[i].name, new System.Type[] { typeof(BoxCollider), typeof(SnappingSurface), typeof(SnappingProxy) });
                    go.transform.SetParent(this.transform);
                    // The offset lives in the child's position and the collider keeps its default
                    // centre, so the BoxCollider sits on the bound's centre.
                    go.transform.localPosition = this.bounds[i].bounds.center;
                    go.transform.localScale = Vector3.one;
                    // The proxy refers back to this transform, with raycast redirection turned
                    // off.
                    go.GetComponent<SnappingProxy>().movingObject = this.transform;
                    go.GetComponent<SnappingProxy>().redirectRaycast = false;

                    var col = go.GetComponent<BoxCollider>();
                    var surface = go.GetComponent<SnappingSurface>();
                    // Permission hashes are copied element by element, so the surface does not
                    // share the bound's array.
                    surface.permissions = new int[this.bounds[i].permissionHashes.Length];

                    for (int j = 0; j < this.bounds[i].permissionHashes.Length; j++)
                    {
                        surface.permissions[j] = this.bounds[i].permissionHashes[j];
                    }

                    col.size = this.bounds[i].bounds.size;
                }
            }
        }

		/// <summary>
		/// Regenerates the replayId of this object and of its replayable children
		/// </summary>
		public void GenerateReplayID()
        {
            // Each collected replayable gets a new GUID with a prefix chosen by its type. The
            // checks run in order, so the first type that matches decides the prefix.
            List<IReplayable> list = new List<IReplayable>();
            SnappingFunctions.GetSafeChilds<IReplayable>(this, transform, list);
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] is SnappingSettings)
                {
                    list[i].replayId = "_011_snappingSettings_" + System.Guid.NewGuid().ToString();
                }
                else if (list[i] is SnappingProxy)
                {
                    list[i].replayId = "_012_snappingProxy_" + System.Guid.NewGuid().ToString();
                }
                else if (list[i] is SpecialSnappingProxy)
                {
                    list[i].replayId = "_012_specialSnappingProxy_" + System.Guid.NewGuid().ToString();
                }
                else if (typeof(BaseProxy).IsAssignableFrom(list[i].GetType()))
                {
                    list[i].replayId = "_012_otherProxy_" + System.Guid.NewGuid().ToString();
                }
                else
                {
                    list[i].replayId = "_013_snapping_" + System.Guid.NewGuid().ToString();
                }
            }
        }

        // Start is called before the first frame update
		void Start()
        {
            Init();
        }

		/// <summary>
		/// Inizializza this component (Da chiamare in Start()).
		/// </summary>
		public void Init()
        {
            if (!initDone)
            {
                _initDone = true;

                // Caches the transform and the moving-object reference used by the replay methods.
                _transform = this.transform;
                _movingObjectRef = this.GetComponent<ITargetMoveObject>();

                // The field initializer always gives a non-empty id, so this branch runs only when
                // the serialized value was set to an empty string.
                if (_replayId == string.Empty)
                {
                    GenerateReplayID();
                }

                // Must come before LoadVerticeData, which hashes _guid. Only null triggers a new
                // GUID; an empty string is kept.
                if (_guid == null)
                {
                    _guid = System.Guid.NewGuid().ToString();
                }

                if (this.bounds != null)
                {
                    // Either loads cached vertex data or computes and caches it. The result does
                    // not change what happens next.
                    if (!LoadVerticeData())
                    {
					// We are in edit mode, we don't need to do anything
                    }

                    // Init snapping bounds
				for (int i = 0; i < this.bounds.Length; i++)
                    {
					// Every bound is stamped with this component's id, even after a cache hit.
					this.bounds[i].snappingSettingsID = this.id;
                    }
                }

                // Registers with ReplayManager once per component, because Init's guard prevents a
                // second pass.
                Register();
            }
        }

		/// <summary>
		/// Processes the surfaces bounds.
		/// </summary>
		/// <param name="points">Points.</param>
        public void ProcessSurfacesBounds(List<Vector3> points = null)
        {
            // When no list is given, world-space vertices are gathered here. A list supplied by
            // the caller is also treated as world space.
            if (points == null)
            {
				points = MeshTools.GetAllVertex(this.transform, true, true);
            }

			// Always starts a new dictionary, so hashes removed from bounds disappear from the
			// index.
			surfacesBounds = new Dictionary<int, List<SnappingBounds>>();
			for (int i = 0; i < points.Count; i++)
            {
				// Converts the caller's list into local space in place, so the caller sees local
				// points afterwards.
				points[i] = this.transform.InverseTransformPoint(points[i]);
            }

			for (int i = 0; i < this.bounds.Length; i++)
            {
				// Each bound receives the same local point list along with this transform.
				this.bounds[i].SetPoints(this.transform, points);

				for (int j = 0; j < this.bounds[i].permissionHashes.Length; j++)
                {
                    if (!surfacesBounds.ContainsKey(this.bounds[i].permissionHashes[j]))
                    {
                        surfacesBounds.Add(this.bounds[i].permissionHashes[j], new List<SnappingBounds>());
                    }
                    surfacesBounds[this.bounds[i].permissionHashes[j]].Add(this.bounds[i]);
                }
            }
        }

		/// <summary>
		/// Registra snapping nella lista del ReplayManager.
		/// </summary>
		public void Register()
        {
            ReplayManager.GetOrCreateInstance().Register(this);
        }

		/// <summary>
		/// Gets the bounds that allow the given permission.
		/// </summary>
		/// <returns>The bounds.</returns>
		/// <param name="permissionValue">Permission hash.</param>
		public List<SnappingBounds> GetBoundsFromSurface(int permissionValue) 
		{
            // Scans the bounds array directly rather than surfacesBounds, so inactive bounds are
            // included and no prior Init is needed.
            List<SnappingBounds> list = new List<SnappingBounds>(bounds.Length);
            for (int i = 0; i < bounds.Length; i++)
            {
                if (bounds[i].permissionHashes.Contains(permissionValue))
                {
                    list.Add(bounds[i]);
                }
            }
            return list;
		}

		/// <summary>
		/// Checks if there's at least one surface type that matches with snapping.
		/// </summary>
		/// <param name="permissionValueArray">Permission hash array.</param>
        public bool ContainsSurface(int[] permissionValueArray)
        {
            // Stops at the first hash that has any bounds; an empty array returns false.
            bool surface = false;

			for (int i = 0; i < permissionValueArray.Length; i++)
			{
				if (surfacesBounds.ContainsKey(permissionValueArray[i])){
                    surface = true;
                    break;
				}
			}
            return surface;
        }

		/// <summary>
		/// Checks if there's at least one surface type that matches with snapping.
		/// </summary>
        public bool ContainsSurface(int permissionValue)
        {
            return surfacesBounds.ContainsKey(permissionValue);
        }

		/// <summary>
		/// Gets the bounds from surface.
		/// </summary>
		/// <returns>The bounds from surface.</returns>
		/// <param name="permissions">Permission hashes.</param>
        public IList<SnappingBounds> GetBoundsFromPermissions(int[] permissions)
        {
            // A bound listed under two of the given hashes is added twice, and the result keeps
            // the order of the permissions array.
            List<SnappingBounds> builder = new List<SnappingBounds>();
            for (int i = 0; i < permissions.Length; i++)
            {
                if (surfacesBounds.ContainsKey(permissions[i]))
                {
                    builder.AddRange(surfacesBounds[permissions[i]]);
                }
            }
            return builder;
        }

		/// <summary>
		/// Selects the bounds and return the closest to origin
		/// </summary>
		/// <returns>Snapping bounds</returns>
		/// <param name="hit">Hit.</param>
		/// <param name="surface">Surface.</param>
		/// <param name="ray">Ray.</param>
		/// <param name="forceBounds">If set to <c>true</c> force bounds.</param>
		/// <param name="subSnappingBounds">Sub snapping bounds.</param>
		/// <param name="anchor">Anchor.</param>
		/// <param name="lastBounds">Last bounds.</param>
        public SnappingBounds SelectBounds(RaycastHit hit, SnappingSurface surface, Ray ray, bool forceBounds, List<SnappingBounds> subSnappingBounds, Transform anchor, out SnappingBounds lastBounds)
		{
			// Active bounds that accept the surface become candidates. Active bounds that do not
			// accept it but allow sub-snapping are appended to the caller's subSnappingBounds
			// list, which is not cleared first. Inactive bounds are ignored.
			List<SnappingBounds> potenziale = new List<SnappingBounds>(bounds.Length);
			SnappingBounds selectedBounds = null;

            for (int i = 0; i < this.bounds.Length; i++)
            {
                if (this.bounds[i].Contains(surface.permissions) && this.bounds[i].active)
                {
					potenziale.Add(this.bounds[i]);
                }
                else if (!this.bounds[i].Contains(surface.permissions) && this.bounds[i].active && this.bounds[i].allowSubSnapping)
                {
                    subSnappingBounds.Add(this.bounds[i]);
                }
            }

            if (potenziale.Count == 0)
            {
                selectedBounds = null;
                lastBounds = null;
            }
            else
            {

                // Without forcing, a single candidate is taken directly; with several, the one
                // whose centre is closest to the hit point is chosen, and subSnappingBounds is
                // passed along.
                if (!forceBounds)
                {
                    if(potenziale.Count > 1)
                    {
                        selectedBounds = SnappingBounds.GetClosestBoundsByCenter(hit.point, potenziale, subSnappingBounds);
                    }
                    else
                    {
                        selectedBounds = potenziale[0];
                    }
                }
                else
                {
					// When forcing, the first candidate in array order wins, and GetSubBounds then
					// works on the candidates and the sub-snapping list.
					selectedBounds = potenziale[0];
					SnappingBounds.GetSubBounds(selectedBounds, potenziale, subSnappingBounds);
                }
                // lastBounds always matches the returned bounds, and both are null when no bound
                // accepts the surface.
                lastBounds = selectedBounds;
            }

            return selectedBounds;
        }

        void OnDestroy() 
        {
        }

		// IReplayable

		public void ReplayAwake()
		{
		}

		public void ReplayPreUpdate()
		{
		}

		public void ReplayUpdateRecording()
		{
            // While recording, movement is handed to the moving object, which is cached only by
            // Init.
            if(_movingObjectRef != null){
                _movingObjectRef.DoUpdate();
            }
        }

		public void ReplayUpdateReplaying()
		{
			// Does nothing until a frame has been loaded. Interpolation then uses LoadData's
			// ratio: 0 gives fd1, 1 gives fd2 and 0.5 gives the midpoint.
			if (data.lastFrameLoaded)
			{
				_transform.position = Vector3.Lerp(data.fd1.position, data.fd2.position, data.ratio);
				_transform.rotation = Quaternion.Lerp(data.fd1.rotation, data.fd2.rotation, data.ratio);
				_transform.localScale = Vector3.Lerp(data.fd1.scale, data.fd2.scale, data.ratio);
			}
		}

		public void ReplayUpdate()
		{
		}

		public void ReplayPostUpdate()
		{
		}

		public void SaveData(long tick, long subtick)
		{
			// A new snapshot object is made only after the previous one was kept by SaveFrame.
			if (_frameDataCache == null)
			{
				_frameDataCache = new FrameData();
			}
			_frameDataCache.position = _transform.position;
			_frameDataCache.rotation = _transform.rotation;
			_frameDataCache.scale = _transform.localScale;
			if (data.SaveFrame(tick, subtick, _frameDataCache))
			{
				_frameDataCache = null;
			}
		}

		public void LoadData(long tick, long subtick, float ratio)
		{
			// Only stores the frame choice and ratio; the transform moves in
			// ReplayUpdateReplaying.
			data.LoadFrame(tick, subtick, ratio);
		}

		public IReplayData replayData
		{
			get
            {
				return data;
			}
			set
            {
				data = value as ReplayData<FrameData>;
			}
		}

		public string replayId
		{
			get
            {
				return _replayId;
			}
			set
            {
				_replayId = value;
			}
		}

        public void ReplayIdUpdateRandom()
		{
            // Includes inactive children and this component itself, because
            // GetComponentsInChildren also searches its own GameObject.
            var replayables = GetComponentsInChildren<IReplayable>(true);
            var first = false;
            if (_originalReplayIds == null)
            {
                first = true;
                _originalReplayIds = new Dictionary<IReplayable, String>(replayables.Length);
            }
            for (int i = 0; i < replayables.Length; i++)
            {
                // Originals are saved only on the first call; later calls overwrite the ids
                // without recording them.
                if(first)
                    _originalReplayIds.Add(replayables[i], replayables[i].replayId);
                // Assigns a bare GUID with no type prefix. Surface GUIDs are then replaced too,
                // without saving their originals.
                replayables[i].replayId = System.Guid.NewGuid().ToString();
            }
            var surfaces = GetComponentsInChildren<SnappingSurface>(true);
            for (int i = 0; i < surfaces.Length; i++)
            {
                surfaces[i].guid = System.Guid.NewGuid().ToString();
            }
        }

		public void ReplayIdUpdate(bool restoreCacheBefore = false)
		{
            var replayables = GetComponentsInChildren<IReplayable>(true);
            var first = false;
            if (_originalReplayIds == null)
            {
                first = true;
                _originalReplayIds = new Dictionary<IReplayable, String>(replayables.Length);
            }

            // Reads the shared counter once, so every id rewritten in this call receives the same
            // number.
            var counter = SnappingOptions.instance.replayIdRegenerationCounter;
            for (int i = 0; i < replayables.Length; i++)
            {
                if (first)
                    _originalReplayIds.Add(replayables[i], replayables[i].replayId);
                // With restoreCacheBefore set, the saved original is put back first, so the
                // counter replaces earlier suffixes instead of piling up.
                if(restoreCacheBefore && _originalReplayIds.ContainsKey(replayables[i]))
                    replayables[i].replayId = _originalReplayIds[replayables[i]];
                // An id without "@" becomes "@id_[n]"; an id that already has one gets "/[n]"
                // appended. For "abc" with counters 3 and then 4, no restore gives "@abc_[3]/[4]",
                // and restore gives "@abc_[4]".
                if (!replayables[i].replayId.Contains("@"))
                    replayables[i].replayId = "@" + replayables[i].replayId + "_[" + counter + "]";
                else
                    replayables[i].replayId = replayables[i].replayId + "/[" + counter + "]";
            }
            var surfaces = GetComponentsInChildren<SnappingSurface>(true);
            for (int i = 0; i < surfaces.Length; i++)
            {
                // Surface GUIDs follow the same "@…_[n]" and "/[n]" scheme, but they are never
                // restored, so their suffixes build up.
                if (!surfaces[i].guid.Contains("@"))
                    surfaces[i].guid = "@" + surfaces[i].guid + "_[" + counter + "]";
                else
                    surfaces[i].guid = surfaces[i].guid + "/[" + counter + "]";
            }
            // The counter advances only after every id has been rewritten.
            SnappingOptions.instance.IncrementReplayIdCounter();
        }


        public override bool Equals(object obj)
        {
            // ReferenceEquals is used so that Unity's overloaded null comparison is not involved.
            if (object.ReferenceEquals(obj, null))
            {
                return false;
            }

            SnappingSettings p = obj as SnappingSettings;
            if (object.ReferenceEquals(p, null))
            {
                return false;
            }

            if (object.ReferenceEquals(this, p))
                return true;

            // Two distinct components with the same replay id count as equal.
            if (this._replayId == p._replayId)
                return true;

            return false;
        }

        /// <summary>
        /// Test if two snapping settings have the same replay id
        /// </summary>
        /// <returns>true if both have the same replay id</returns>
        public bool Equals(SnappingSettings other)
        {
            if (object.ReferenceEquals(other, null))
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
                return true;

            // Reads the other object's id through the replayId property, which returns the same
            // field.
            return this._replayId == other.replayId;
        }

        public int CompareTo(object obj)
        {
            // A null or non-SnappingSettings argument returns 1, so those values sort before every
            // SnappingSettings.
            if (object.ReferenceEquals(obj, null))
            {
                return 1;
            }

            SnappingSettings p = obj as SnappingSettings;
            if (object.ReferenceEquals(p, null))
            {
                return 1;
            }

            // Uses string.CompareTo on the replay ids, which is culture-sensitive.
            return this._replayId.CompareTo(p._replayId);
        }

        public override int GetHashCode()
        {
            // The hash changes whenever replayId is rewritten, so an instance must not be
            // rewritten while it is held as a key in a hash-based collection.
            return this._replayId.GetHashCode();
        }

        /// <summary>
        /// Test if two objects are the same (object value compare)
        /// </summary>
        /// <returns>true if both are told the same value</returns>
        /// <param name="s1">The SnappingSettings on the left side</param>
        /// <param name="s2">The SnappingSettings on the right side</param>
        public static bool operator ==(SnappingSettings s1, SnappingSettings s2)
        {
            // Checks by reference only. With this operator chosen, a destroyed component compared
            // with null is not equal to null, unlike UnityEngine.Object's comparison.
            if (object.ReferenceEquals(s1, s2))
                return true;

            if (object.ReferenceEquals(s1, null) || object.ReferenceEquals(s2, null))
                return false;

            if (s1._replayId == s2._replayId)
                return true;

            return false;
        }

        /// <summary>
        /// Test if two objects are not the same (object value compare)
        /// </summary>
        /// <returns>false if both are told the same value</returns>
        /// <param name="s1">The SnappingSettings on the left side</param>
        /// <param name="s2">The SnappingSettings on the right side</param>
        public static bool operator !=(SnappingSettings s1, SnappingSettings s2)
        {
            // Defined as the exact negation of == above.
            return !(s1 == s2);
        }

        public static ILogger logger
        {
            get
            {
                // Created lazily from the registered ILogging implementation. If none is
                // registered, the field stays null and the lookup is retried on each access.
                if (_logger == null)
                {
                    var logging = ZALRAZO.Utils.Implementator.Get<ZALRAZO.Utils.Log.ILogging>();
                    if (logging != null)
                        _logger = logging.Get("UnityLogger", "SNAPPING");
                }
                return _logger;
            }
        }

        /// <summary>
        /// Calls to these three methods are removed at compile time unless DEBUG_SNAPPING is
        /// defined, and then their arguments are not evaluated either.
        /// </summary>
        [Diagnostics.ConditionalAttribute("DEBUG_SNAPPING")]
        public static void Log(String format, params System.Object[] paramList)
        {
            logger.Info(format, paramList);
        }
        [Diagnostics.ConditionalAttribute("DEBUG_SNAPPING")]
        public static void LogWarning(String format, params System.Object[] paramList)
        {
            logger.Warn(format,paramList);
        }
        [Diagnostics.ConditionalAttribute("DEBUG_SNAPPING")]
        public static void LogError(String format, params System.Object[] paramList)
        {
            logger.Error(format, paramList);
        }

        /// <summary>
        /// These explicit IGameObject members forward to the MonoBehaviour's own transform,
        /// gameObject and enabled.
        /// </summary>
        Transform IGameObject.transform{
            get{
                return transform;
            }
        }

        GameObject IGameObject.gameObject{
            get{
                return gameObject;
            }
        }

        bool IGameObject.enabled{
            get{
                return enabled;
            }
            set{
                enabled = value;
            }
        }

        /// <summary>
        /// One recorded transform sample, taken in world-space position and rotation with local
        /// scale.
        /// </summary>
        private class FrameData : IEquatable<FrameData>
		{
			public Vector3 position;
			public Quaternion rotation;
			public Vector3 scale;

			public override bool Equals(System.Object obj)
			{
				FrameData fd = obj as FrameData;
				if (fd == null)
				{
					return false;
				}

				// Unity's == on Vector3 and Quaternion tolerates tiny differences, so nearly
				// identical frames compare as equal.
				if (position != fd.position)
				{
					return false;
				}
				if (rotation != fd.rotation)
				{
					return false;
				}
				if (scale != fd.scale)
				{
					return false;
				}

				return true;
			}

			public bool Equals(FrameData other)
			{
				if (position != other.position)
				{
					return false;
				}
				if (rotation != other.rotation)
				{
					return false;
				}
				if (scale != other.scale)
				{
					return false;
				}

				return true;
			}

			public override int GetHashCode()
			{
				// Combines the three hashes by multiplying by 7 and adding; in C#'s default
				// unchecked context, overflow wraps instead of throwing.
				int hash = 13;
				hash = (hash * 7) + position.GetHashCode();
				hash = (hash * 7) + rotation.GetHashCode();
				hash = (hash * 7) + scale.GetHashCode();
				return hash;
			}

			public override string ToString()
			{
				// The output starts with ReplayManager's prefix, followed by position, rotation
				// and scale in that order.
				return string.Format ("{0} Transform: {1} {2} {3}", ReplayManager.prefix, position, rotation, scale);
			}
		}
	}
}
