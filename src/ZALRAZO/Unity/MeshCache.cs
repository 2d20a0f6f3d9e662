/*
 * Captures a Unity mesh's vertices, normals, UVs, triangles and per-submesh indices, optionally
 * with world-space copies of vertices and normals, and saves lists of these captures per scene.
 * SaveAllMeshData writes a list to a file in a folder named after the active scene, and
 * LoadAllMeshData reads it back into a static dictionary keyed by each entry's hashCode. During
 * play, the Mesh constructor loads that dictionary on first use. When a key built from the
 * transform's name, position and rotation matches, it copies the stored capture instead of reading
 * the mesh. The serialization constructor must read fields in exactly the order GetObjectData
 * writes them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using ZALRAZO.Unity.Serialization;
using ZALRAZO.Unity.XR;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Log;
using UnityEngine;
using UnityEngine.Diagnostics;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using ILogger = ZALRAZO.Utils.Log.ILogger;
namespace ZALRAZO.Unity {
    /// <summary>
    /// Stored form is defined by GetObjectData and the SerializationInfo constructor through
    /// ISerializable.
    /// </summary>
    [Serializable()]
    public class MeshCache : ISerializable {
        /// <summary>
        /// Null until LoadAllMeshData runs; keyed by hashCode, so entries with equal transform
        /// name, position and rotation share one key.
        /// </summary>
        private static Dictionary<int, MeshCache> _staticCache;
        /// <summary>
        /// Relative to XREnvironment.appExePath; the scene name is appended directly, which is why
        /// the value ends in a slash.
        /// </summary>
        public const string __SAVE_FOLDER = "ZALRAZO/MeshData/MeshCache/";
        public List<Vector3> vertices;
        /// <summary>
        /// World-space vertices, filled only when a constructor is asked for them; UpdateVertices
        /// rewrites them in place.
        /// </summary>
        public Vector3[] convertedVertices;
        public List<Vector3> normals;
        public Vector3[] convertedNormals;
        /// <summary>
        /// One index array per submesh, unlike triangles, which holds all submeshes back to back.
        /// </summary>
        public int[][] indices;
        public int subMeshCount;
        public List<int> triangles;
        public Vector2[] uvs;
        public int vertexCount;

        public Transform transform;
        public Mesh mesh;
        /// <summary>
        /// Pose at the last world-space refresh, so UpdateVertices can skip frames where nothing
        /// moved.
        /// </summary>
        private Vector3 _lastPosition;
        private Quaternion _lastRotation;
        /// <summary>
        /// Key under which this capture is stored in the static cache; stays 0 when the Transform
        /// constructor finds no mesh.
        /// </summary>
        public int hashCode;

        public string sceneName;

        #region Serialization

        /// <summary>
        /// Reads fields in the same order GetObjectData writes them; transform and mesh come back
        /// from JSON strings through sTransform and sMesh.
        /// </summary>
        public MeshCache(SerializationInfo info, StreamingContext context) {
            var r = SerializationReader.GetReader(info);
            vertices = r.ReadVector3List();
            convertedVertices = r.ReadVector3Array();
            normals = r.ReadVector3List();
            convertedNormals = r.ReadVector3Array();
            indices = r.Read2DInt32Array();
            subMeshCount = r.ReadInt32();
            triangles = r.ReadInt32List();
            uvs = r.ReadVector2Array();
            vertexCount = r.ReadInt32();
            transform = JsonUtility.FromJson<sTransform>(r.ReadString()).transform;
            mesh = JsonUtility.FromJson<sMesh>(r.ReadString()).mesh;
            hashCode = r.ReadInt32();
            sceneName = r.ReadString();
        }

        #endregion Serialization
        public MeshCache() {

        }

        /// <summary>
        /// With simple set, only vertices and, on request, their world-space copies are captured;
        /// buildConvertedArray uses the transform for the conversion.
        /// </summary>
        public MeshCache(Mesh mesh, Transform transform = null, bool simple = false, bool buildConvertedArray = false) {
            // Loads the saved cache once, on the first construction in play mode; outside play
            // mode the cache is neither loaded nor consulted.
            if(_staticCache == null && Application.isPlaying) {
                LoadAllMeshData();
            }

            MeshCache t;
            // A null transform gives key 17, so it matches only a stored entry whose hash was also
            // built without a transform.
            if(Application.isPlaying && _staticCache.TryGetValue(GetMeshCacheHashCode(transform), out t)) {
                CopyFrom(t);
            }
            else {
                this.mesh = mesh;
                vertexCount = mesh.vertexCount;
                vertices = new List<Vector3>(vertexCount);
                mesh.GetVertices(vertices);

                if(!simple) {
                    normals = new List<Vector3>(mesh.normals.Length);
                    mesh.GetNormals(normals);

                    if(buildConvertedArray) {
                        convertedVertices = new Vector3[vertexCount];
                        convertedNormals = new Vector3[vertexCount];

                        for(var i = 0; i < vertexCount; i++) {
                            // Vertices past the end of normals get zero, so a mesh with no normals
                            // yields an all-zero array of vertexCount entries.
                            convertedNormals[i] = i < normals.Count ? transform.TransformDirection(normals[i]) : Vector3.zero;
                            convertedVertices[i] = transform.TransformPoint(vertices[i]);
                        }
                    }

                    uvs = new Vector2[mesh.uv.Length];
                    mesh.uv.CopyTo(uvs, 0);

                    subMeshCount = mesh.subMeshCount;
                    triangles = new List<int>(mesh.triangles.Length);

                    if(subMeshCount == 1) {
                        mesh.GetTriangles(triangles, 0);
                    }
                    else {
                        var tempTriangles = new List<int>();

                        // Triangles of every submesh are joined into one list in submesh order,
                        // with tempTriangles as the per-submesh buffer.
                        for(var i = 0; i < subMeshCount; i++) {
                            mesh.GetTriangles(tempTriangles, i);
                            triangles.AddRange(tempTriangles);
                        }
                    }

                    indices = new int[subMeshCount][];

                    for(var i = 0; i < subMeshCount; i++) {
                        indices[i] = new int[mesh.GetIndices(i).Length];
                        mesh.GetIndices(i).CopyTo(indices[i], 0);
                    }
                }
                else {
                    if(buildConvertedArray) {
                        convertedVertices = new Vector3[vertexCount];

                        for(var i = 0; i < vertexCount; i++)
                            convertedVertices[i] = transform.TransformPoint(vertices[i]);
                    }
                }

                this.transform = transform;
                // Computed after transform is set, so it equals GetMeshCacheHashCode(transform)
                // and can later serve as the cache key.
                hashCode = GetHashCode();
            }
        }

        /// <summary>
        /// When a mesh is found, builds world-space arrays and records the pose, so UpdateVertices
        /// can tell whether the object has moved since.
        /// </summary>
        public MeshCache(Transform transform) {
            _lastPosition = transform.position;
            _lastRotation = transform.rotation;

            // The world-space conversion and the hash use the transform FindMesh returns through
            // its out parameter, not the argument.
            mesh = MeshTools.FindMesh(transform, out this.transform);

            // With no mesh, the capture stays empty and hashCode stays 0.
            if(mesh == null)
                return;

            normals = new List<Vector3>(mesh.normals.Length);
            mesh.GetNormals(normals);

            vertexCount = mesh.vertexCount;
            vertices = new List<Vector3>(vertexCount);
            mesh.GetVertices(vertices);

            convertedVertices = new Vector3[vertexCount];
            convertedNormals = new Vector3[vertexCount];

            for(var i = 0; i < vertexCount; i++) {
                convertedVertices[i] = this.transform.TransformPoint(vertices[i]);
                convertedNormals[i] = i < normals.Count ? this.transform.TransformDirection(normals[i]) : Vector3.zero;
            }

            uvs = new Vector2[mesh.uv.Length];
            mesh.uv.CopyTo(uvs, 0);

            subMeshCount = mesh.subMeshCount;
            triangles = new List<int>(mesh.triangles.Length);

            if(subMeshCount == 1) {
                mesh.GetTriangles(triangles, 0);
            }
            else {
                var tempTriangles = new List<int>();

                for(var i = 0; i < subMeshCount; i++) {
                    mesh.GetTriangles(tempTriangles, i);
                    triangles.AddRange(tempTriangles);
                }
            }

            indices = new int[subMeshCount][];

            for(var i = 0; i < subMeshCount; i++) {
                indices[i] = new int[mesh.GetIndices(i).Length];
                mesh.GetIndices(i).CopyTo(indices[i], 0);
            }
            hashCode = GetHashCode();
        }

        public static Dictionary<int, MeshCache> staticCache {
            get { return _staticCache; }
        }
        public static bool cacheLoaded {
            get { return _staticCache != null; }
        }

        /// <summary>
        /// For example, a scene named Lobby gives appExePath combined with
        /// ZALRAZO/MeshData/MeshCache/Lobby.
        /// </summary>
        public static string GetSaveFolder() {
            return Path.Combine(XREnvironment.appExePath, string.Format("{0}{1}", __SAVE_FOLDER, SceneManager.GetActiveScene().name));
        }

        /// <summary>
        /// Replaces meshData.dat in the active scene's folder; only IOException is caught and
        /// logged, and other failures propagate to the caller.
        /// </summary>
        public static void SaveAllMeshData(List<MeshCache> data) {
            try {
                Directory.CreateDirectory(GetSaveFolder());
                using(Stream s = File.Create(Path.Combine(GetSaveFolder(), "meshData.dat"))) {
                    var b = LazyBinaryFormatter.Create();
                    b.Serialize(s, data);
                }
            }
            catch(IOException e) {
                Debug.LogError(e.Message);
            }
        }

        public static void LoadAllMeshData() {
            var dataFile = Path.Combine(GetSaveFolder(), "meshData.dat");

            // Reset before the existence check, so a missing file leaves an empty, non-null cache
            // and cacheLoaded becomes true.
            _staticCache = new Dictionary<int, MeshCache>();

            if(!File.Exists(dataFile))
                return;

            var data = new List<MeshCache>();

            using(Stream s = File.OpenRead(dataFile)) {
                var b = LazyBinaryFormatter.Create();
                data = (List<MeshCache>)b.Deserialize(s);
            }

            for(int i = 0; i < data.Count; i++) {
                // Dictionary.Add throws on a repeated key, so two saved entries with the same
                // hashCode stop the load partway.
                _staticCache.Add(data[i].hashCode, data[i]);
            }
        }
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            var w  = SerializationWriter.GetWriter(); 
            w.Write(vertices);
            w.Write(convertedVertices);
            w.Write(normals);
            w.Write(convertedNormals);
            w.Write(indices);
            w.Write(subMeshCount);
            w.Write(triangles);
            w.Write(uvs);
            w.Write(vertexCount);
            // Transform and Mesh are written as JSON strings of their wrapper types rather than
            // field by field.
            w.Write(JsonUtility.ToJson(new sTransform(this.transform)));
            w.Write(JsonUtility.ToJson(new sMesh(this.mesh)));
            w.Write(hashCode);
            w.Write(sceneName);
            w.AddToInfo(info);
        }

        public void UpdateVertices() {
            // Unity's == on Vector3 and Quaternion is approximate, so tiny moves skip the refresh;
            // only vertices are refreshed, and convertedVertices must already exist.
            if(_lastPosition != transform.position || _lastRotation != transform.rotation) {
                _lastPosition = transform.position;
                _lastRotation = transform.rotation;

                for(var i = 0; i < vertexCount; i++) {
                    convertedVertices[i] = transform.TransformPoint(vertices[i]);
                }
            }
        }

        /// <summary>
        /// Same formula as GetMeshCacheHashCode, over the transform's current state: 17 with no
        /// transform, otherwise ((17*23+name)*23+position)*23+rotation, wrapping on overflow in
        /// C#'s default unchecked context; the result changes once the object moves.
        /// </summary>
        public override int GetHashCode() {
            var hash = 17;
            if(transform != null) {
                hash = (hash * 23) + transform.name.GetHashCode();
                hash = (hash * 23) + transform.position.GetHashCode();
                hash = (hash * 23) + transform.rotation.GetHashCode();
            }
            return hash;
        }

        /// <summary>
        /// Static form of GetHashCode, used to look up a transform before any MeshCache exists for
        /// it.
        /// </summary>
        public static int GetMeshCacheHashCode(Transform transform) {
            var hash = 17;
            if(transform != null) {
                hash = (hash * 23) + transform.name.GetHashCode();
                hash = (hash * 23) + transform.position.GetHashCode();
                hash = (hash * 23) + transform.rotation.GetHashCode();
            }
            return hash;
        }

        /// <summary>
        /// Lists and arrays are copied into new instances, while transform and mesh stay shared
        /// references with the source.
        /// </summary>
        public void CopyFrom(MeshCache cache) {
            vertexCount = cache.vertexCount;

            vertices = new List<Vector3>(cache.vertices);

            if(cache.convertedVertices != null) {
                convertedVertices = new Vector3[vertexCount];
                cache.convertedVertices.CopyTo(convertedVertices, 0);
            }

            // A capture made with simple set has null normals and no UVs, triangles or indices, so
            // this block is skipped for it.
            if(cache.normals != null) {
                normals = new List<Vector3>(cache.normals);
                uvs = new Vector2[cache.uvs.Length];
                cache.uvs.CopyTo(uvs, 0);
                triangles = new List<int>(cache.triangles);
                subMeshCount = cache.subMeshCount;
                indices = new int[subMeshCount][];

                for(var i = 0; i < subMeshCount; i++) {
                    indices[i] = new int[cache.indices[i].Length];
                    cache.indices[i].CopyTo(indices[i], 0);
                }
            }
            this.transform = cache.transform;
            mesh = cache.mesh;
            hashCode = cache.hashCode;
        }

        #region Logging
        static ILogger _logger;
        /// <summary>
        /// Created on first access from the ILogging service; while no service is registered it
        /// stays null and is tried again on the next access.
        /// </summary>
        public static ILogger logger {
            get {
                if(_logger == null) {
                    var logService = Implementator.Get<ILogging>();
                    if(logService != null) {
                        _logger = logService.Get("UnityLogger", "MESHCACHE");
                    }
                }
                return _logger;
            }
        }

#pragma warning disable 219
#pragma warning disable 162

        /// <summary>
        /// Calls to this method are removed at compile time unless DEBUG_MESHCACHE is defined.
        /// </summary>
        [Conditional("DEBUG_MESHCACHE")]
        static private void Log(string format, params object[] paramList) {
            logger.Info(format, paramList);
        }

        [Conditional("DEBUG_MESHCACHE")]
        static private void LogError(string format, params object[] paramList) {
            logger.Error(format, paramList);
        }

#pragma warning restore 219
#pragma warning restore 162

        #endregion
    }

    /// <summary>
    /// Holds mesh counters, all zero when created.
    /// </summary>
    public class MeshInfo {
        public int vertexCount;
        public int triangleCount;
        public int maxSubMesh;

        public MeshInfo() {
            vertexCount = 0;
            triangleCount = 0;
            maxSubMesh = 0;
        }
    }
}
