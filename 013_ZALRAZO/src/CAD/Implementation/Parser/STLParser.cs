/*
 * Turns an STL model, ASCII or binary, into one or more MeshData objects wrapped in an
 * AssemblyFile. Parse first works out the format from the stream. It then either re-reads the file
 * by path as text or reads binary facets from the stream; both readers build flat per-corner
 * vertex, normal and index lists. ProcessData hands those lists, whole or in chunks of SPLIT_COUNT
 * indices on separate threads, to SubSplit, which merges corners sharing position and normal into
 * a compact mesh. Results pass through the meshes field: ProcessData allocates it, each SubSplit
 * fills its own slot, and Parse then copies it out.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;
using ZALRAZO.CAD.IO;
using ZALRAZO.CAD.Data;
using ZALRAZO.Utils.Threading;
using System.Text;
using ZALRAZO.Unity.SystemProcess;

namespace ZALRAZO.CAD.Implementation.Parser
{
    public sealed class STLParser 
    {
        /// <summary>
        /// Indices per chunk when splitting; 30000 indices are 10000 facets.
        /// </summary>
        internal const int SPLIT_COUNT = 30000;
        internal const int TASKS_PER_CPU = 32;
        internal const int ALLOWED_RUNNING_SPLITS = 2;

        /// <summary>
        /// Line kinds returned by ReadState and dispatched on in ImportAscii.
        /// </summary>
        private const int SOLID = 1;
        private const int FACET = 2;
        private const int OUTER = 3;
        private const int VERTEX = 4;
        private const int ENDLOOP = 5;
        private const int ENDFACET = 6;
        private const int ENDSOLID = 7;
        private const int EMPTY = 0;

        public enum Type { ASCII, Binary }

        /// <summary>
        /// Output of the last ProcessData call; it is reallocated on each import and read back by
        /// Parse right after the import returns.
        /// </summary>
        private MeshData[] meshes;

        public STLParser() { }

        public AssemblyFile Parse(Stream stream,string path)
        {
            AssemblyFile o = new AssemblyFile();
            o.fileType = AssemblyFile.Type.STL;
            System.DateTime now = System.DateTime.Now;

            Logging.Text("Check file type");

            // GetFileType leaves the stream rewound to its start, so the binary reader begins at
            // the header.
            if (GetFileType(stream) == STLParser.Type.ASCII)
            {
                Logging.TextMessage("Ascii file");
                stream.Close(); // Close original Stream (need to open the path.)
                // ASCII text is read again in full from the path, not from the stream.
                ImportAscii(path);
                o.meshDatas = meshes;
            }
            else
            {
                Logging.TextMessage("Binary file");
                ImportBinary(stream);
                o.meshDatas = meshes;
            }
            Logging.Message("... done!");

            return o;
        }

        #region Data Processing

        /// <summary>
        /// A zero byte in the 80-byte header, or a length that matches the stored facet count,
        /// means binary. Otherwise the file is treated as ASCII only when it starts with the exact
        /// text "solid " (including the space).
        /// </summary>
        private Type GetFileType(Stream stream)
        {
            BufferedStream bf = new BufferedStream(stream);

            // If the first 80 bytes (header) of the file contain a value of 0, then assume binary STL
            int i;
            // In a stream shorter than 80 bytes, reads past the end return -1, which is not 0, so
            // this test alone does not mark such a stream binary.
            for (i = 0; i < 80; i++)
            {
                int b = bf.ReadByte();
                if (b == 0)
                {
                    stream.Seek(0, SeekOrigin.Begin);
                    return Type.Binary;
                }
            }

            // Otherwise read the first 6 bytes from the start of the file to see if they read "solid ", indicating an ASCII file
            bf.Seek(0, SeekOrigin.Begin);
            byte[] bArray = new byte[6];
            for (i = 0; i < 6; i++)
            {
                bArray[i] = (byte)bf.ReadByte();
            }
            string startString = Encoding.UTF8.GetString(bArray);

            // A binary file holds exactly 84 bytes plus 50 bytes per facet in its stored count.
            if (bf.Length >= 84)
            {
                bf.Seek(80, SeekOrigin.Begin);
                long facets = 0;
                for (i = 0; i < 4; i++)
                {
                    // Assembles the little-endian 32-bit facet count stored at offset 80; e.g. a
                    // count of 2 matches only an exact length of 84 + 2 * 50 = 184 bytes.
                    facets |= (long)bf.ReadByte() << (8 * i);
                }
                if (84 + facets * 50 == bf.Length)
                {
                    stream.Seek(0, SeekOrigin.Begin);
                    return Type.Binary;
                }
            }

            // Important, reset the overall file stream to prevent parse error
            stream.Position = 0;

            if (startString != "solid ")
            {
                stream.Seek(0, SeekOrigin.Begin);
                return Type.Binary;
            }

            stream.Seek(0, SeekOrigin.Begin);
            return Type.ASCII;
        }

        private void ImportAscii(string file)
        {

            List<int> triangles = new List<int>();
            List<Vector3> vertices = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();

            Vector3 normal = Vector3.zero;
            Vector3 v1 = Vector3.zero;
            Vector3 v2 = Vector3.zero;
            Vector3 v3 = Vector3.zero;
            Vector3 currentVertex;

            int currentIndex = 0;
            // Set when a facet line carries a "nan" normal; the normal is then rebuilt from the
            // three vertices at endfacet.
            bool reCalculateNormal = false;

            Logging.Message("Reading file...", true);
            string[] lines = File.ReadAllLines(file, Encoding.ASCII);
            Logging.Message("...done [{0} lines]", lines.Length);
            Logging.Message("Processing lines...", true);

            for (int i = 0; i < lines.Length; i++)
            {
                string l = lines[i].Trim();

                // ReadState matches substrings, so whichever keyword the trimmed line contains
                // decides the case.
                switch (ReadState(l))
                {
                    case SOLID:
                        {
                        } break;

                    case FACET:
                        {
                            if (!l.Contains("nan"))
                            {
                                normal = AsciiNormalParse(l);
                                reCalculateNormal = false;
                            }
                            else
                            {
                                reCalculateNormal = true;
                            }
                        } break;

                    case OUTER:
                        {
                            // Resets the corner counter so the next three vertex lines fill v1, v2
                            // and v3 in order; vertex lines beyond the third are counted but not
                            // stored.
                            currentIndex = 0;
                        } break;

                    case VERTEX:
                        {
                            currentVertex = AsciiVertexParse(l);

                            if (currentIndex == 0) { v1 = currentVertex; }
                            else if (currentIndex == 1) { v2 = currentVertex; }
                            else if (currentIndex == 2) { v3 = currentVertex; }

                            currentIndex++;
                        } break;

                    case ENDLOOP: { } break;

                    case ENDFACET:
                        {
                            if (reCalculateNormal) { normal = CalculateNormal(v1, v2, v3); }

                            vertices.Add(v1);
                            vertices.Add(v2);
                            vertices.Add(v3);

                            normals.Add(normal);
                            normals.Add(normal);
                            normals.Add(normal);

                            // Appends the running count, giving indices 0,1,2 for the first facet
                            // and 3,4,5 for the second, so each index equals its own position in
                            // vertices and normals.
                            triangles.Add(triangles.Count);
                            triangles.Add(triangles.Count);
                            triangles.Add(triangles.Count);

                        } break;

                    case ENDSOLID: { } break;

                    case EMPTY: { } break;
                }
            }

            Logging.Message("...done");

            // we process gathered data into mesh
            ProcessData(triangles, vertices, normals);
        }

        /// <summary>
        /// Reads the binary layout: an 80-byte header, a uint32 facet count, then for each facet
        /// twelve little-endian floats (the normal, then three vertices) and a two-byte attribute,
        /// 50 bytes in all.
        /// </summary>
        public void ImportBinary(Stream stream)
        {
            List<int> triangles = null;
            List<Vector3> vertices = null;
            List<Vector3> normals = null;

            // Disposing the BinaryReader also closes the stream it wraps.
            using (var reader = new BinaryReader(stream, new System.Text.ASCIIEncoding()))
            {
                reader.ReadBytes(80);
                var facetCount = reader.ReadUInt32();

                // Each facet takes 50 bytes; never reserve more than the stream can hold.
                int capacity = 0;
                if (stream.CanSeek)
                {
                    // Example: a 184-byte stream with 84 bytes already read leaves 100 / 50 = 2
                    // facets, so a header claiming a million facets reserves only 2; non-seekable
                    // streams start at zero capacity.
                    long available = System.Math.Max(0L, (stream.Length - stream.Position) / 50L);
                    capacity = (int)System.Math.Min(System.Math.Min((long)facetCount, available), (long)int.MaxValue);
                }

                triangles = new List<int>(capacity);
                vertices = new List<Vector3>(capacity);
                normals = new List<Vector3>(capacity);

                var normal = Vector3.zero;
                var v1 = Vector3.zero;
                var v2 = Vector3.zero;
                var v3 = Vector3.zero;

                for (uint i = 0; i < facetCount; i++)
                {
                    normal = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                    normals.Add(normal);
                    normals.Add(normal);
                    normals.Add(normal);

                    v1 = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                    vertices.Add(v1);
                    v2 = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                    vertices.Add(v2);
                    v3 = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                    vertices.Add(v3);

                    triangles.Add(triangles.Count);
                    triangles.Add(triangles.Count);
                    triangles.Add(triangles.Count);

                    // Skips the attribute byte count that ends every facet record.
                    reader.ReadUInt16();
                }
            }

            ProcessData(triangles, vertices, normals);
        }

        /// <summary>
        /// Up to 29999 indices are merged on the calling thread into one mesh. From SPLIT_COUNT up,
        /// the index list is cut into chunks, and each chunk is merged on its own thread into its
        /// own meshes slot while vertices and normals are only read.
        /// </summary>
        private void ProcessData(List<int> triangles, List<Vector3> vertices, List<Vector3> normals)
        {
            if (triangles.Count >= SPLIT_COUNT)
            {
                Logging.Message("The stl file need to be splitted. It has [{0}] facets and [{1}] vertices", triangles.Count / 3, vertices.Count);

                // Example: 75000 indices give 3 tasks of 30000, 30000 and 15000; an exact multiple
                // such as 60000 also gives 3, the last with length 0 and so an empty mesh.
                int tasksCount = (triangles.Count / SPLIT_COUNT) + 1;

                Thread[] t = new Thread[tasksCount];
                this.meshes = new MeshData[tasksCount];

                for (int i = 0; i < tasksCount; i++)
                {
                    int length = 0;
                    int tFrom = 0;

                    if (i < tasksCount - 1) // we still have bedroom for tasks
                    {
                        length = SPLIT_COUNT;
                    }
                    else // it's the last task, compute the rest.
                    {
                        length = triangles.Count - ((tasksCount - 1) * SPLIT_COUNT);
                    }
                    // Chunk starts are multiples of three, so no facet straddles two meshes.
                    tFrom = i * SPLIT_COUNT;


                    int index = i;
                    // DON'T REMOVE THE {}, it is a closure with the variable capture.
                    System.Threading.ThreadStart ts = (delegate { SubSplit(triangles.GetRange(tFrom, length), index, vertices, normals); });
                    t[i] = new Thread(){ terminateWaitDelay = 5 };
                    t[i].Create(ts, System.Threading.ThreadPriority.Normal);

                    // Start the task
                    t[i].Start();
                }

                bool allfinished = true;
                // Polls every 50 ms and blocks the caller until no thread reports alive, so meshes
                // is complete before Parse reads it.
                do
                {
                    System.Threading.Thread.Sleep(50);
                    allfinished = true;

                    for (int t2 = 0; t2 < t.Length; t2++)
                    {
                        if (t[t2].threadIsAlive) // task is stil running
                        {
                            allfinished = false;
                            break;
                        }
                    }
                } while (allfinished == false);

                Logging.Message("Split threads finished");
            }
            else
            {// Non-big files
                Logging.Message("Processing data with [{0}] facets and [{1}] vertices", triangles.Count / 3, vertices.Count);

                this.meshes = new MeshData[1];

                SubSplit(triangles, 0, vertices, normals);
                Logging.Message("Processing done. Now the model have [{0}] vertices", meshes[0].vertices.Count);
            }
        }

        /// <summary>
        /// Builds one MeshData from a slice of the shared index list by looking up each corner and
        /// passing it to TryAddNewTriangle, which may reuse an earlier corner. The new indices
        /// therefore count from 0 in this mesh's own vertex list, not the shared one.
        /// </summary>
        private void SubSplit(List<int> triangles, int index, List<Vector3> vertices, List<Vector3> normals)
        {
            List<Vector3> vert = new List<Vector3>(vertices.Count);
            List<Vector3> norm = new List<Vector3>(vertices.Count);
            List<int> tris = new List<int>(triangles.Count);

            for (int i = 0; i < triangles.Count; i++)
            {
                TryAddNewTriangle(tris, vert, norm, vertices[triangles[i]], normals[triangles[i]]);
            }

            meshes[index] = new MeshData();
            meshes[index].name = index.ToString();
            meshes[index].SetSubMeshCount(1);
            meshes[index].SetVertices(vert);
            meshes[index].SetNormals(norm);
            meshes[index].SetIndexes(tris, 0);

            Logging.Message("Created new mesh with {0} triangles and {1} vertices", meshes[index].indexes[0].Length, meshes[index].vertices.Count);
        }

        /// <summary>
        /// A corner is reused only when an earlier entry has both the same position and the same
        /// normal; otherwise it is appended and its new index recorded. Each lookup scans the whole
        /// list, so the work per mesh grows with the square of its corner count. Example: two
        /// facets sharing an edge with equal normals yield 4 vertices instead of 6.
        /// </summary>
        private void TryAddNewTriangle(List<int> triangles, List<Vector3> vertices, List<Vector3> normals, Vector3 v, Vector3 n)
        {
            if (!vertices.Contains(v))
            {
                triangles.Add(vertices.Count);
                vertices.Add(v);
                normals.Add(n);
            }
            else
            {
                // Contains uses exact equality, while this search uses Unity's == for Vector3,
                // which accepts positions within a small tolerance.
                IEnumerable<int> indexes = Enumerable.Range(0, vertices.Count).Where(x => vertices[x] == v);

                bool foundNewTriangle = true;
                foreach (int i in indexes)
                {
                    if (normals[i] == n) // Check the normals
                    {
                        triangles.Add(i);
                        foundNewTriangle = false;
                        break;
                    }
                }

                if (foundNewTriangle)
                {
                    triangles.Add(vertices.Count);
                    vertices.Add(v);
                    normals.Add(n);
                }
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Order matters: "endsolid" and "endfacet" are tested before "solid" and "facet", which
        /// they contain; lines matching no keyword, including blank ones, give EMPTY.
        /// </summary>
        private static int ReadState(string line)
        {
            if (line.Contains("endsolid")) { return ENDSOLID; }
            if (line.Contains("solid")) { return SOLID; }
            if (line.Contains("endfacet")) { return ENDFACET; }
            if (line.Contains("facet")) { return FACET; }
            if (line.Contains("outer")) { return OUTER; }
            if (line.Contains("vertex")) { return VERTEX; }
            if (line.Contains("endloop")) { return ENDLOOP; }

            return EMPTY;
        }

        private static Vector3 AsciiVertexParse(string str)
        {
            // Splits on runs of spaces or tabs: "vertex x y z" takes
            // the values from pieces 1 to 3.
            string[] pieces = str.Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);

            Vector3 o = new Vector3
            {
                x = float.Parse(pieces[1], CultureInfo.InvariantCulture),
                y = float.Parse(pieces[2], CultureInfo.InvariantCulture),
                z = float.Parse(pieces[3], CultureInfo.InvariantCulture)
            };

            return o;
        }

        /// <summary>
        /// Takes pieces 2 to 4 of "facet normal nx ny nz".
        /// </summary>
        private static Vector3 AsciiNormalParse(string str)
        {
            string[] pieces = str.Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);

            Vector3 o = new Vector3
            {
                x = float.Parse(pieces[2], CultureInfo.InvariantCulture),
                y = float.Parse(pieces[3], CultureInfo.InvariantCulture),
                z = float.Parse(pieces[4], CultureInfo.InvariantCulture)
            };

            return o;
        }

        /// <summary>
        /// Cross product of the unit edges a-b and a-c; the result is not renormalized, so its
        /// length is the sine of the angle at a, and swapping b and c flips its direction.
        /// </summary>
        public Vector3 CalculateNormal(Vector3 a, Vector3 b, Vector3 c)
        {
            var side1 = a - b;
            return Vector3.Cross(side1.normalized, (a - c).normalized);
        }

        #endregion

    }
}
