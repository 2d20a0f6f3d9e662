/*
 * Adds outline rendering to a GameObject by appending two per-component material instances, a mask
 * and a fill, to its renderers, and by writing smoothed normals into UV channel 3 of each readable
 * mesh. Init, called directly or by the first activation, attaches the materials and then fills
 * the normals from the shared cache NotifyManager.highlight.outlineData, keyed by
 * GenerateCustomHashCode; on a miss it computes them with OutlineData.SmoothNormals and caches
 * them. Property setters only raise needsUpdate, and the next Update pushes colour, width and
 * per-mode depth tests into the materials. Deactivating strips the materials by name.
 * OutlineDataFile and OutlineDataExtension save and load OutlineData lists in a raw or a processed
 * layout.
 */
using System.Collections.Generic;
using System.Linq;
using ZALRAZO.Unity;
using ZALRAZO.Unity.Serialization;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [DisallowMultipleComponent]
    public class Outline : MonoBehaviour, IActivable
    {
        /// <summary>
        /// Relative subfolder that GetSaveFolder joins to XREnvironment.appExePath.
        /// </summary>
        public const string __SAVE_FOLDER = "ZALRAZO/Outline/";
        public const string __OUTLINE_FILE = "outline.dat";
        /// <summary>
        /// The number of vertex samples GenerateCustomHashCode mixes into the hash, and the divisor
        /// that spaces those samples across the vertex list.
        /// </summary>
        private const float __OFFSET_SUP_10 = 10f;

        /// <summary>
        /// Selects which depth-test combination UpdateMaterialProperties applies to the mask and
        /// fill materials.
        /// </summary>
        public enum Mode
        {
            OutlineAll,
            OutlineVisible,
            OutlineHidden,
            OutlineAndSilhouette,
            SilhouetteOnly
        }

        /// <summary>
        /// Setting the mode, like the colour and the width below, only flags needsUpdate; the
        /// materials change on the next Update, not immediately.
        /// </summary>
        public Mode OutlineMode
        {
            get { return this.outlineMode; }
            set
            {
                outlineMode = value;
                needsUpdate = true;
            }
        }
        [SerializeField]
        private Mode outlineMode;

        public Color OutlineColor
        {
            get { return this.outlineColor; }
            set
            {
                outlineColor = value;
                needsUpdate = true;
            }
        }
        [SerializeField]
        private Color outlineColor = Color.white;

        /// <summary>
        /// Read by CheckMaterials and LoadSmoothNormals on every call: true takes all renderers and
        /// mesh filters in the hierarchy, false takes only those on this GameObject.
        /// </summary>
        public bool includeChildren = true;

        public float OutlineWidth
        {
            get { return this.outlineWidth; }
            set
            {
                outlineWidth = value;
                needsUpdate = true;
            }
        }
        /// <summary>
        /// Copied into the fill material's _OutlineWidth, except in SilhouetteOnly, where 0 is sent
        /// instead.
        /// </summary>
        [SerializeField, Range(0, 10)]
        private float outlineWidth = 2f;

        /// <summary>
        /// Acts only on an actual change. The first activation runs Init. Later activations re-run
        /// CheckMaterials, which rescans the renderers and re-adds missing materials without
        /// recomputing normals. Deactivation strips the outline materials but keeps the instances
        /// for reuse.
        /// </summary>
        public bool active
        {
            get { return this._active; }
            set
            {
                if (this._active != value)
                {
                    this._active = value;

                    if (this._active)
                    {
                        if (this._initDone)
                        {
                            this.CheckMaterials();
                        }
                        else
                        {
                            this.Init();
                        }
                    }
                    else
                    {
                        this.DisableOutline();
                    }
                }
            }
        }
        /// <summary>
        /// Backing flag. Init sets it to true directly, so a direct Init call bypasses the setter's
        /// change check.
        /// </summary>
        [SerializeField]
        private bool _active;

        /// <summary>
        /// Renderer list from the last CheckMaterials call. DisableOutline works on this snapshot,
        /// so renderers added afterwards are not cleaned until the list is rebuilt.
        /// </summary>
        private Renderer[] renderers;
        /// <summary>
        /// Per-component copies taken from Pool&lt;Material&gt; and renamed so the name searches
        /// can find them.
        /// </summary>
        private Material outlineMaskMaterial;
        private Material outlineFillMaterial;
        /// <summary>
        /// Set once by Init and never cleared, so later activations skip normal generation.
        /// </summary>
        private bool _initDone;
        private bool needsUpdate;

        #region Initialization

        /// <summary>
        /// Builds a mesh fingerprint from the name, vertex count, vertex buffer count, submesh
        /// count, submesh 0 index count and ten sampled vertices and normals. Each value is folded
        /// in by multiplying by 7 and adding, in unchecked arithmetic, so overflow wraps instead of
        /// throwing. It is the key into the shared smooth-normal cache, so meshes that match on all
        /// these inputs share one entry.
        /// </summary>
        public static int GenerateCustomHashCode(Mesh mesh)
        {
            unchecked
            {
                int vc = mesh.vertexCount;
                int hash = 13;

                hash = hash * 7 + mesh.name.GetHashCode();
                hash = hash * 7 + vc;
                hash = hash * 7 + mesh.vertexBufferCount;
                hash = hash * 7 + mesh.subMeshCount;

                // Only submesh 0's triangle index count enters the hash; other submeshes
                // contribute only through subMeshCount.
                var indices = mesh.GetTriangles(0);

                hash = hash * 7 + indices.Length;

                var vertices = new List<Vector3>(vc);
                mesh.GetVertices(vertices);
                var normals = new List<Vector3>(vc);
                mesh.GetNormals(normals);

                // Sample spacing: with 25 vertices, scale is 2.5 and truncates to 2, so indices 0,
                // 2, ..., 18 are sampled. With fewer than 10 vertices it truncates to 0, and index
                // 0 is sampled ten times.
                float scale = vc / __OFFSET_SUP_10;

                for (int r = 0; r < __OFFSET_SUP_10; r++)
                {
                    hash = hash * 7 + vertices[r * (int)scale].GetHashCode();
                    // Normals are mixed in only when the mesh has them, so a mesh without normals
                    // still hashes.
                    if (normals.Count > 0)
                    {
                        hash = hash * 7 + normals[r * (int)scale].GetHashCode();
                    }
                }

                return hash;
            }
        }

        public static string GetSaveFolder()
        {
            return System.IO.Path.Combine(XREnvironment.appExePath, __SAVE_FOLDER);
        }

        /// <summary>
        /// Must run before the outline shows. It attaches the materials first, then writes smoothed
        /// normals into UV channel 3, and finally flags needsUpdate so the next Update sets colour,
        /// width and depth tests.
        /// </summary>
        public void Init()
        {

            this._initDone = true;

            CheckMaterials();

            LoadSmoothNormals();

            this.needsUpdate = true;
            this._active = true;
        }

        #endregion Initialization

        #region Update Data
        /// <summary>
        /// Applies queued property changes at most once per frame, however many setters ran since
        /// the last frame.
        /// </summary>
        private void Update()
        {
            if (this.needsUpdate)
            {
                this.needsUpdate = false;

                this.UpdateMaterialProperties();
            }
        }

        /// <summary>
        /// Renderer's overloaded == also reports destroyed Unity objects as null, while
        /// ReferenceEquals catches a plain null reference. Renderers on layer 5 get the same
        /// treatment, so outline materials are never added to or removed from them.
        /// </summary>
        private bool IsRendererDestroyedOrWrongLayer(Renderer renderer)
        {
            if (renderer == null || object.ReferenceEquals(renderer, null) || renderer.gameObject.layer == 5)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes every material whose name contains OutlineMask or OutlineFill from each tracked
        /// renderer and keeps the other materials in order.
        /// </summary>
        private void DisableOutline()
        {
            // With no renderer list there is nothing to strip, so CheckMaterials builds one,
            // attaching the materials, before they are removed again below.
            if (!this._initDone && this.renderers == null)
            {
                this.CheckMaterials();
            }

            if (this.renderers != null)
            {
                for (int r = 0; r < this.renderers.Length; r++)
                {
                    if (this.IsRendererDestroyedOrWrongLayer(this.renderers[r]))
                        continue;

                    if (this.renderers[r] != null)
                    {
                        // Works on a copy of sharedMaterials and walks it backwards, so RemoveAt
                        // never shifts an entry that has not been checked yet.
                        List<Material> materials = new List<Material>(this.renderers[r].sharedMaterials);

                        // remove Materials if found
                        for (int matIdx = materials.Count - 1; matIdx > -1; matIdx--)
                        {
                            if (materials[matIdx] == null)
                                continue;
                            // Matching by name also catches materials with these names that come
                            // from other components or assets, not only this component's
                            // instances.
                            if (materials[matIdx].name.Contains("OutlineMask"))
                            {
                                materials.RemoveAt(matIdx);
                            }
                            else if (materials[matIdx].name.Contains("OutlineFill"))
                            {
                                materials.RemoveAt(matIdx);
                            }
                        }
                        // The filtered list replaces the renderer's whole material array.
                        this.renderers[r].materials = materials.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// The instantiated outlineMask and outlineFill materials are destroyed together with this component.
        /// </summary>
        private void OnDestroy()
        {
            Destroy(this.outlineMaskMaterial);
            Destroy(this.outlineFillMaterial);
        }

        /// <summary>
        /// Rescans the renderers and creates the two material instances if they are missing. It
        /// appends each material to a renderer only when no material with a matching name is
        /// already there, so repeated calls do not stack duplicates.
        /// </summary>
        private void CheckMaterials()
        {
            if (this.includeChildren)
            {
                this.renderers = this.GetComponentsInChildren<Renderer>();
            }
            else
            {
                Renderer s = this.GetComponent<Renderer>();
                if (s != null)
                {
                    this.renderers = new Renderer[1] { s };
                }
                else
                {
                    this.renderers = new Renderer[0];
                }
            }

            // The instances are created once per component and reused afterwards, so all of this
            // component's renderers share the same two materials and one property update covers
            // them all.
            if (this.outlineMaskMaterial == null || this.outlineFillMaterial == null)
            {
                if (this.outlineMaskMaterial == null)
                {
                    this.outlineMaskMaterial = Instantiate(ZALRAZO.Unity.Pool<Material>.Get("OutlineMask"));
                }

                if (this.outlineFillMaterial == null)
                {
                    this.outlineFillMaterial = Instantiate(ZALRAZO.Unity.Pool<Material>.Get("OutlineFill"));
                }

                // Renamed so the Contains checks here and in DisableOutline recognise these
                // instances.
                if (this.outlineMaskMaterial)
                    this.outlineMaskMaterial.name = "OutlineMask (Instance)";

                if (this.outlineFillMaterial)
                    this.outlineFillMaterial.name = "OutlineFill (Instance)";
            }

            for (int r = 0; r < this.renderers.Length; r++)
            {
                if (this.IsRendererDestroyedOrWrongLayer(this.renderers[r]))
                    continue;

                List<Material> materials = new List<Material>(this.renderers[r].sharedMaterials);

                bool hasOutlineMask = false;
                bool hasOutlineFill = false;

                for (int matIdx = 0; matIdx < materials.Count; matIdx++)
                {
                    if (materials[matIdx] == null)
                        continue;
                    if (materials[matIdx].name.Contains("OutlineMask"))
                    {
                        hasOutlineMask = true;
                    }
                    if (materials[matIdx].name.Contains("OutlineFill"))
                    {
                        hasOutlineFill = true;
                    }
                }

                // New materials go at the end of the list, after the renderer's existing
                // materials.
                if (!hasOutlineMask)
                {
                    materials.Add(this.outlineMaskMaterial);
                }

                if (!hasOutlineFill)
                {
                    materials.Add(this.outlineFillMaterial);
                }

                this.renderers[r].materials = materials.ToArray();
            }
        }
        
        /// <summary>
        /// For each readable mesh, reuses the cached smoothed normals when the vertex count still
        /// matches and recomputes them otherwise. Either way the result lands in UV channel 3 of
        /// the shared mesh, which affects every renderer using that mesh.
        /// </summary>
        private void LoadSmoothNormals()
        {
            // Retrieve or generate smooth normals
            MeshFilter[] filters;

            if (this.includeChildren)
            {
                filters = this.GetComponentsInChildren<MeshFilter>();
            }
            else
            {
                MeshFilter sourceFilter = this.GetComponent<MeshFilter>();
                if (sourceFilter != null)
                {
                    filters = new MeshFilter[1] { sourceFilter };
                }
                else
                {
                    filters = new MeshFilter[0];
                }
            }

            for (int r = 0; r < filters.Length; r++)
            {
                Mesh m = filters[r].sharedMesh;

                // mesh could be not readable by permissions so skip it
                if (!m.isReadable) continue;

                // The hash is the cache key, so a changed mesh whose sampled data still matches
                // keeps reusing the old entry until the count check below rejects it.
                var guid = GenerateCustomHashCode(m);

                if (NotifyManager.highlight.outlineData != null && NotifyManager.highlight.outlineData.ContainsKey(guid))
                {
                    // A stale entry whose length differs from the mesh is dropped and rebuilt.
                    // Remove must come first, because PushNewDataToCache uses Add, which throws on
                    // an existing key.
                    if (m.vertexCount != NotifyManager.highlight.outlineData[guid].smoothedNormals.Count)
                    {
                        var temp = string.Format("{0}=>{1}", filters[r].name, m.name);
                        Debug.LogWarningFormat("[{0}]: Count don't match {1}=>{2} [hash={3}]", temp, m.vertexCount, NotifyManager.highlight.outlineData[guid].smoothedNormals.Count, guid);
                        NotifyManager.highlight.outlineData.Remove(guid);
                        PushNewDataToCache(m, guid);
                    }
                    else
                    {
                        m.SetUVs(3, NotifyManager.highlight.outlineData[guid].smoothedNormals);
                    }
                }
                else
                {
                    var temp = string.Format("{0}=>{1}", filters[r].name, m.name);
                    Debug.LogWarningFormat("[{0}]: Count not find the cache {1}", temp, guid);

                    // The shared cache dictionary is created lazily by the first mesh that misses.
                    if (NotifyManager.highlight.outlineData == null)
                        NotifyManager.highlight.outlineData = new Dictionary<int, OutlineData>(100);

                    PushNewDataToCache(m, guid);
                }
            }
        }

        /// <summary>
        /// Computes smoothed normals from the mesh's current vertices and normals, writes them to
        /// UV channel 3 and stores them under guid. Callers make sure the dictionary exists and the
        /// key is absent.
        /// </summary>
        private void PushNewDataToCache(Mesh mesh, int guid)
        {
            List<Vector3> vertices = new List<Vector3>(mesh.vertexCount);
            List<Vector3> normals = new List<Vector3>(mesh.vertexCount);
            mesh.GetVertices(vertices);
            mesh.GetNormals(normals);
            var sn = OutlineData.SmoothNormals(vertices, normals);
            mesh.SetUVs(3, sn);
            NotifyManager.highlight.outlineData.Add(guid, new OutlineData(guid, sn));
        }
        #endregion Update Data

        #region Configuration
        /// <summary>
        /// Sends colour, width and depth-test settings to the two material instances; it runs only
        /// from Update, after needsUpdate was set.
        /// </summary>
        private void UpdateMaterialProperties()
        {
            // If either instance was destroyed, CheckMaterials recreates it and re-attaches it
            // before any property is set.
            if(this.outlineFillMaterial == null || object.ReferenceEquals(this.outlineFillMaterial,null) ||
                this.outlineMaskMaterial == null || object.ReferenceEquals(this.outlineMaskMaterial,null))
            {
                CheckMaterials();
            }

            // Apply properties according to mode
            this.outlineFillMaterial.SetColor("_OutlineColor", this.outlineColor);

            // The mask's _ZTest is Always or LessEqual, and the fill's is Always, LessEqual or
            // Greater. For example, OutlineHidden gives the fill Greater, so it draws only where
            // it lies behind existing depth, while OutlineVisible uses LessEqual for the opposite.
            switch (this.outlineMode)
            {
                case Mode.OutlineAll:
                    this.outlineMaskMaterial.SetFloat("_ZTest", (float)UnityEngine.Rendering.CompareFunction.Always);
                    this.outlineFillMaterial.SetFloat("_ZTest", (float)UnityEngine.Rendering.CompareFunction.Always);
                    this.outlineFillMaterial.SetFloat("_OutlineWidth", this.outlineWidth);
                    break;

                case Mode.OutlineVisible:
                    this.outlineMaskMaterial.SetFloat("_ZTest", (float)UnityEngine.Rendering.CompareFunction.Always);
                    this.outlineFillMaterial.SetFloat("_ZTest", (float)UnityEngine.Rendering.CompareFunction.LessEqual);
                    this.outlineFillMaterial.SetFloat("_OutlineWidth", this.outlineWidth);
                    break;

                case Mode.OutlineHidden:
                    this.outlineMaskMaterial.SetFloat("_ZTest", (float)UnityEngine.Rendering.CompareFunction.Always);
                    this.outlineFillMaterial.SetFloat("_ZTest", (float)UnityEngine.Rendering.CompareFunction.Greater);
                    this.outlineFillMaterial.SetFloat("_OutlineWidth", this.outlineWidth);
                    break;

                case Mode.OutlineAndSilhouette:
                    this.outlineMaskMaterial.SetFloat("_ZTest", (float)UnityEngine.Rendering.CompareFunction.LessEqual);
                    this.outlineFillMaterial.SetFloat("_ZTest", (float)UnityEngine.Rendering.CompareFunction.Always);
                    this.outlineFillMaterial.SetFloat("_OutlineWidth", this.outlineWidth);
                    break;

                case Mode.SilhouetteOnly:
                    this.outlineMaskMaterial.SetFloat("_ZTest", (float)UnityEngine.Rendering.CompareFunction.LessEqual);
                    this.outlineFillMaterial.SetFloat("_ZTest", (float)UnityEngine.Rendering.CompareFunction.Greater);
                    this.outlineFillMaterial.SetFloat("_OutlineWidth", 0);
                    break;

                // Any other value leaves the depth tests and width as they were; the colour set
                // above still applies.
                default:
                    break;
            }
        }
        #endregion Configuration
    }
}

namespace ZALRAZO.Unity
{
    /// <summary>
    /// Cache entry for one mesh, identified by guid alone. Equals and GetHashCode ignore the lists,
    /// so two entries with the same guid count as equal whatever their normals.
    /// </summary>
    [System.Serializable]
    public struct OutlineData : System.IEquatable<OutlineData>
    {
        public int guid;
        public List<Vector3> vertices;
        public List<Vector3> normals;
        public List<Vector3> smoothedNormals;

        /// <summary>
        /// Processed form: smoothed normals set, vertex and normal lists left empty.
        /// </summary>
        public OutlineData(int guid, List<Vector3> smoothedNormals)
        {
            this.guid = guid;
            this.smoothedNormals = smoothedNormals;
            this.vertices = new List<Vector3>();
            this.normals = new List<Vector3>();
        }

        /// <summary>
        /// Raw form: vertices and normals set, smoothedNormals left empty to be filled later.
        /// </summary>
        public OutlineData(int guid, List<Vector3> vertices, List<Vector3> normals)
        {
            this.guid = guid;
            this.smoothedNormals = new List<Vector3>();
            this.vertices = vertices;
            this.normals = normals;
        }

        public override bool Equals(object obj)
        {
            return Equals((OutlineData)obj);
        }

        public bool Equals(OutlineData od)
        {
            return this.guid == od.guid;
        }

        public override int GetHashCode()
        {
            return this.guid;
        }

        /// <summary>
        /// Because this is a struct, only the instance it is called on changes; a copy taken from a
        /// list or dictionary must be stored back.
        /// </summary>
        public void SetSmoothedNormals(List<Vector3> smoothedNormals)
        {
            this.smoothedNormals = smoothedNormals;
        }

        /// <summary>
        /// Gives all vertices that share an exact position the normalized sum of their normals, so
        /// split vertices end up with one common direction. For example, normals (1,0,0) and
        /// (0,1,0) at one point both become about (0.707,0.707,0). Vertices at unique positions
        /// keep their own normal.
        /// </summary>
        public static List<Vector3> SmoothNormals(List<Vector3> vertices, List<Vector3> normals)
        {
            // GroupBy uses Vector3's exact Equals, so positions that differ by any rounding stay
            // in separate groups.
            var vertexGroups = vertices
                .Select((vertex, index) => new KeyValuePair<Vector3, int>(vertex, index))
                .GroupBy(pair => pair.Key);

            // The output starts as a copy of the input normals, so the input list stays unchanged
            // and single vertices need no write.
            var smoothNormals = new List<Vector3>(normals);

            foreach (var vertexGroup in vertexGroups)
            {
                if (vertexGroup.Count() == 1)
                {
                    continue;
                }
                var smoothNormal = Vector3.zero;
                foreach (var pair in vertexGroup)
                {
                    smoothNormal += normals[pair.Value];
                }
                smoothNormal.Normalize();
                foreach (var pair in vertexGroup)
                {
                    smoothNormals[pair.Value] = smoothNormal;
                }
            }

            return smoothNormals;
        }
    }

    /// <summary>
    /// Binary file wrapper for a list of OutlineData. The field order written by GetObjectData must
    /// match the order the deserializing constructor reads.
    /// </summary>
    [System.Serializable]
    public class OutlineDataFile : BaseFile, System.Runtime.Serialization.ISerializable
    {
        public enum Type
        {
            raw,
            processed
        }

        public Type outlineType;

        public List<OutlineData> data;

        public OutlineDataFile() { }

        /// <summary>
        /// Reads in write order: the base fields, then the layout type as an int, then the list in
        /// that layout.
        /// </summary>
        public OutlineDataFile(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            var sr = ReadBase(info, context);

            this.outlineType = (Type)sr.ReadInt32();

            this.data = sr.ReadOutlineDataList(this.outlineType);
        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            var sw = WriteBase(info, context);

            sw.Write((int)this.outlineType);

            sw.Write(this.data, this.outlineType);

            sw.AddToInfo(info);
        }

        /// <summary>
        /// Writes nothing and creates no folder when data is empty. Otherwise it creates the folder
        /// if needed and serializes one file holding every entry in the chosen layout.
        /// </summary>
        public static void SaveAllOutlineData(string folder, string file, List<OutlineData> data, OutlineDataFile.Type type)
        {
            try
            {
                // save all data
                if (data.Count > 0)
                {
                    if (!System.IO.Directory.Exists(folder))
                    {
                        System.IO.Directory.CreateDirectory(folder);
                    }

                    OutlineDataFile o = new OutlineDataFile()
                    {
                        type = type.ToString(),
                        active = true,
                        data = data,
                        typeOfClass = typeof(OutlineDataFile).FullName,
                        fileName = System.IO.Path.GetFileName(file),
                        header = new SerializationHeader()
                        {
                            firstCreation = true,
                            version = 1,
                            creationAuthor = "ZALRAZO",
                            lastAuthor = "ZALRAZO"
                        },
                        outlineType = type
                    };

                    o.Serialize(file);
                }
            }
            catch (System.IO.IOException)
            {
                // The IOException is rethrown unchanged, so callers still receive it.
                throw;
            }
        }

        /// <summary>
        /// Gives null when reading raises an IOException or when the deserialized object is not an
        /// OutlineDataFile, since the as cast then yields null; callers must check before using
        /// data.
        /// </summary>
        public static OutlineDataFile LoadOutlineData(string file)
        {
            var starting = System.DateTime.Now;

            OutlineDataFile outlineDataFile = null;

            try
            {
                if (!System.IO.File.Exists(file))
                {
                    // A missing file gives an empty instance with an empty data list.
                    return new OutlineDataFile() { data = new List<OutlineData>() };
                }

                // Load file using the base class
                outlineDataFile = BaseFile.DeserializeBase(file) as OutlineDataFile;
            }
            catch (System.IO.IOException)
            {
            }

            return outlineDataFile;
        }
    }

    /// <summary>
    /// Binary read and write helpers for OutlineData. Each reader mirrors the matching Write
    /// overload field for field, so a change to one side needs the same change to the other.
    /// </summary>
    public static class OutlineDataExtension
    {
        public static List<OutlineData> ReadOutlineDataList(this ZALRAZO.Unity.Serialization.SerializationReader sr, OutlineDataFile.Type type)
        {
            // A negative count yields null instead of a list; a count of 0 yields an empty list.
            int c = sr.ReadInt32();
            if (c < 0) return null;

            var list = new List<OutlineData>(c);

            for (int i = 0; i < c; i++)
            {
                list.Add(sr.ReadOutlineData(type));
            }

            return list;
        }

        public static OutlineData ReadOutlineData(this ZALRAZO.Unity.Serialization.SerializationReader sr, OutlineDataFile.Type type)
        {
            // Starts from the default struct, so the lists not read for this layout stay null
            // rather than empty.
            OutlineData od = new OutlineData();
            od.guid = sr.ReadInt32();

            if (type == OutlineDataFile.Type.processed)
            {
                od.smoothedNormals = sr.ReadVector3List();
            }
            else
            {
                od.vertices = sr.ReadVector3List();
                od.normals = sr.ReadVector3List();
            }

            return od;
        }

        /// <summary>
        /// Writes the count first, as ReadOutlineDataList expects, then each entry in the same
        /// layout.
        /// </summary>
        public static void Write(this ZALRAZO.Unity.Serialization.SerializationWriter sw, List<OutlineData> outlineDatas, OutlineDataFile.Type type)
        {
            sw.Write(outlineDatas.Count);
            for (int i = 0; i < outlineDatas.Count; i++)
            {
                sw.Write(outlineDatas[i], type);
            }
        }

        public static void Write(this ZALRAZO.Unity.Serialization.SerializationWriter sw, OutlineData outlineData, OutlineDataFile.Type type)
        {
            // The guid always goes first. Processed entries then carry only smoothed normals, and
            // raw entries carry vertices followed by normals.
            sw.Write(outlineData.guid);

            if (type == OutlineDataFile.Type.processed)
            {
                sw.Write(outlineData.smoothedNormals);
            }
            else
            {
                sw.Write(outlineData.vertices);
                sw.Write(outlineData.normals);
            }
        }
    }
}
