/*
 * Turns a list of triangles into one MeshData on its own worker thread. The constructor only
 * prepares the thread. Start records the id, the welding choice and the start time, then launches
 * ProcessShell. ProcessShell puts each triangle's corners into a sub-mesh chosen by matching the
 * triangle's color against the colors array. With welding on, it reuses earlier vertex/normal
 * pairs. It pads every UV channel and finally fills meshes[0]. While the work runs, other threads
 * can poll progress, isAlive and elapsedTime; meshes is only assigned near the end of
 * ProcessShell.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Remoting.Channels;
using System.Threading;
using ZALRAZO.CAD.Data;
using ZALRAZO.CAD.TDXML.Parser;
using ZALRAZO.Unity.SystemProcess;
using ZALRAZO.Utils.Threading;
using UnityEngine;
using Logging = ZALRAZO.Unity.SystemProcess.Logging;
using Thread = ZALRAZO.Utils.Threading.Thread;
using Vector3 = UnityEngine.Vector3;

namespace ZALRAZO.CAD.TDXML.Implementation.ModelRep
{
    internal sealed class Shell
    {
        /// <summary>
        /// Stays null until ProcessShell reaches its output stage, then holds exactly one MeshData.
        /// </summary>
        public MeshData[] meshes;
        private Thread thread;
        private int id;
        private bool weldVertices;
        private Int64 startTime;
        /// <summary>
        /// Written by the worker thread as it goes (0 at the start, 1 at the end) and read from
        /// outside for progress display.
        /// </summary>
        internal Single progress;
        private Color[] subMeshColors;

        public Shell(List<Triangle> triangles, int materialId, Color[] colors, ReferenceRep referenceRep)
        {
            this.subMeshColors = colors;
            // The thread is created here but not started, so Start must be called before any
            // processing happens.
            thread = new Thread();
            thread.terminateWaitDelay = 5;
            ThreadStart start = () =>
                                                       {
                                                           try { ProcessShell(triangles, materialId, referenceRep); }
                                                           catch (Exception e) { Logging.Error("Exception {0} while processing shell {1}", e.Message, id); }
                                                       };
            thread.Create(start, ThreadPriority.Normal);
        }

        public Int64 elapsedTime
        {
            // Milliseconds since Start. For example, a startTime of 1000 read at 1250 ms gives
            // 250.
            get { return (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - startTime; }
        }

        public void Start(int id, Boolean weldVertices)
        {
            this.id = id;
            this.weldVertices = weldVertices;
            // startTime is stored in milliseconds, the same unit elapsedTime subtracts it from.
            startTime = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            thread.Start();
        }

        public Boolean isAlive
        {
            get { return thread != null && thread.threadIsAlive; }
        }

        /// <summary>
        /// Progress is reported once per triangle through Logging.Progress and closed with
        /// ProgressDone before the mesh is built.
        /// </summary>
        public void ProcessShell(List<Triangle> triangles, Int32 materialId, ReferenceRep referenceRep)
        {
            progress = 0f;

            // The channel count is the largest UV1 length over all triangles; UV2 and UV3 are
            // never measured. For example, UV1 lengths 1, 2 and null give 2 channels.
            var nbUVs = 0;
            for (var j = 0; j < triangles.Count; j++)
            {
                if (triangles[j].UV1 != null && triangles[j].UV1.Length > nbUVs)
                {
                    nbUVs = triangles[j].UV1.Length;
                }
            }

            Int32 subMeshesCount = subMeshColors.Length;

            // One index list per color, created only when that color first appears, so colors with
            // no triangles leave a null entry.
            List<Int32>[] subMeshTriangles = new List<Int32>[subMeshesCount];
            Int32 subMeshId = 0;

            HashList<TrianglePoint> points = new HashList<TrianglePoint>();
            List<Vector2>[] uvs = null;
            // Each created sub-mesh list is pre-sized for the whole shell, three indices per
            // triangle.
            var meshPointsExpectedCount = triangles.Count*3;

            Int32 reductionCount = 0;

            if (nbUVs > 0)
            {
                uvs = new List<Vector2>[nbUVs];
                for (int i = 0; i < nbUVs; i++)
                {
                    uvs[i] = new List<Vector2>();
                }
            }

            var jobName = String.Format("Processing shell {0}", id);
            for (int i = 0; i < triangles.Count; i++)
            {
                subMeshId = FindColorIndex(triangles[i].color);

                if (subMeshTriangles[subMeshId] == null)
                {
                    subMeshTriangles[subMeshId] = new List<int>(meshPointsExpectedCount);
                }

                // Corners go in V1, V2, V3 order so the winding is kept; each corner that reuses a
                // welded point adds to reductionCount.
                if (!TryAddNewTriangle(subMeshTriangles[subMeshId], points, uvs, triangles[i].V1, triangles[i].N1, triangles[i].UV1, nbUVs))
                {
                    reductionCount++;
                }
                if (!TryAddNewTriangle(subMeshTriangles[subMeshId], points, uvs, triangles[i].V2, triangles[i].N2, triangles[i].UV2, nbUVs))
                {
                    reductionCount++;
                }
                if (!TryAddNewTriangle(subMeshTriangles[subMeshId], points, uvs, triangles[i].V3, triangles[i].N3, triangles[i].UV3, nbUVs))
                {
                    reductionCount++;
                }

                // Example: with 5 triangles, i = 2 gives 2 / 4 = 0.5.
                progress = (Single)i / (Single)(triangles.Count - 1);

                // addedCount sums indices across all sub-meshes (three per triangle), not
                // triangles.
                var addedCount = 0;
                for (var j = 0; j < subMeshTriangles.Length; j++)
                {
                    if (subMeshTriangles[j] == null) continue;
                    addedCount += subMeshTriangles[j].Count;
                }

                // Example: 30 indices and 6 reused corners give 6 / 90 * 100 ≈ 6.67%.
                var reductionPercentage = (Single)reductionCount / (Single)(addedCount * 3) * 100f;
                var subJobName = String.Format("Processing sub-mesh ({0}/{1}) ({2} triangles) ({3} points) (Vertices reduction {4:0.00}%)", subMeshId + 1, subMeshesCount, addedCount, points.count, reductionPercentage);
                Logging.Progress(jobName, subJobName, progress);
            }
            Logging.ProgressDone(jobName);

            meshes = new MeshData[1];
            meshes[0] = new MeshData()
                                    {
                                        repId = referenceRep.id.ToString(),
                                        name = referenceRep.name,
                                        materialId = materialId,
                                        vertices = new List<Vector3>(points.count),
                                        normals = new List<Vector3>(points.count),
                                    };
            // Sub-mesh indices refer to positions in points, so vertices and normals are copied
            // from that collection into parallel lists.
            foreach (var point in points.items)
            {
                meshes[0].vertices.Add(point.vertice);
                meshes[0].normals.Add(point.normal);
            }

            // The sub-mesh count equals the number of colors, including colors that received no
            // triangles.
            meshes[0].SetSubMeshCount(subMeshesCount);
            for (int i = 0; i < subMeshesCount; i++)
            {
                meshes[0].SetIndexes(subMeshTriangles[i], i);
            }

            meshes[0].SetColors(subMeshColors);

            // Each UV list holds one entry per stored point, because AddNewTriangle pads missing
            // channels.
            for (int i = 0; i < nbUVs; i++)
            {
                meshes[0].AddUVs(uvs[i]);
            }

            progress = 1f;
        }

        /// <summary>
        /// Stores p at index points.count, appends that index to the sub-mesh and writes one UV per
        /// channel (Vector2.zero where the corner has fewer UVs), keeping UV lists aligned with
        /// vertices.
        /// </summary>
        private void AddNewTriangle(List<int> triangles, HashList<TrianglePoint> points, List<Vector2>[] uvs, TrianglePoint p, UV[] uv, int maxUvs)
        {
            var index = points.count;
            p.index = index;

            points.Add(p);
            triangles.Add(index);

            if (maxUvs > 0)
            {
                for (int i = 0; i < maxUvs; i++)
                {
                    if (uv == null || i >= uv.Length)
                    {
                        uvs[i].Add(Vector2.zero);
                    }
                    else
                    {
                        uvs[i].Add(uv[i].position);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when a new point was stored and false when an existing one was reused.
        /// Equality covers vertex and normal only, so a reused corner keeps the first stored
        /// point's UVs.
        /// </summary>
        private Boolean TryAddNewTriangle(List<int> triangles, HashList<TrianglePoint> points, List<Vector2>[] uvs, Vector3 v, Vector3 n, UV[] uv, int maxUvs)
        {
            Boolean added = false;
            TrianglePoint p;
            p = new TrianglePoint { vertice = v, normal = n };
            if (weldVertices == false || points.Contains(p) == false)
            {
                AddNewTriangle(triangles, points, uvs, p, uv, maxUvs);
                added = true;
                return added;
            }

            var foundIndex = -1;
            // Scans from the newest point backwards; the index found is the point's position in
            // points.list.
            for (int i = points.count - 1; i >= 0; i--)
            {
                if (points.list[i] == p)
                {
                    foundIndex = i;
                    break;
                }
            }
            if (foundIndex < 0)
            {
                Logging.Text("[ERROR] Point not found");
            }
            else
            {
                triangles.Add(foundIndex);
            }
            return added;
        }

        /// <summary>
        /// Exact color comparison in array order; an unmatched color returns 0, merging it into the
        /// first sub-mesh.
        /// </summary>
        private int FindColorIndex(Color color)
        {
            for (int i = 0; i < subMeshColors.Length; i++)
            {
                if (subMeshColors[i] == color)
                {
                    return i;
                }
            }
            return 0;
        }
    }
}
