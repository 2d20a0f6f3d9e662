using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using ZALRAZO.CAD.IO;
using ZALRAZO.CAD.Data;
using UnityEngine;
using System.Linq;
using ZALRAZO.Unity;
using ZALRAZO.Utils;
using Logging = ZALRAZO.Unity.SystemProcess.Logging;

namespace ZALRAZO.CAD.Implementation.Parser
{
	/// <summary>
	/// This class read a .stl file (ascii or binary mode) and return a Mesh represent the model.
	/// </summary>
	public sealed class STLParser
	{
        internal const int SPLIT_COUNT = 30000;
        internal const int TASKS_PER_CPU = 32;
        internal const int ALLOWED_RUNNING_SPLITS = 2;

		public enum Type {ASCII, Binary}

		/// <summary>
		/// Constrution of node in DOM
		/// </summary>
		private const int SOLID = 1; 
		private const int FACET = 2; 
		private const int OUTER = 3; 
		private const int VERTEX = 4; 
		private const int ENDLOOP = 5; 
		private const int ENDFACET = 6; 
		private const int ENDSOLID = 7; 
		private const int EMPTY = 0;

        MeshData[] meshes = null;

		/// <summary>
		/// Parse the specified .st file.
		/// </summary>
		/// <returns>The parse.</returns>
		/// <param name="stream">Stream where the file is reading.</param>
		/// <param name="path">Path of the file, used to read an ascii file.</param>
        public AssemblyFile Parse(Stream stream, string path) {
            AssemblyFile assembly = new AssemblyFile();
            assembly.fileType = AssemblyFile.Type.STL;

            DateTime startTime = DateTime.Now;

            Logging.Text("Check file type");
			if (GetFileType (stream) == Type.ASCII) {
				Logging.TextMessage ("Ascii file");
				// The ASCII path rereads the whole file by its path, so this stream is not used
				// again.
				stream.Close ();
				ImportAscii (path);
                assembly.meshDatas = this.meshes;
			} else {
				Logging.TextMessage ("Binary file");
				ImportBinary (stream);
                assembly.meshDatas = this.meshes;
			}
			Logging.Message ("... done!");
            
            return assembly;
		}

		/// <summary>
		/// Get the file type.
		/// </summary>
		/// <returns>The file type.</returns>
		/// <param name="stream">Stream where the file is reading.</param>
		private Type GetFileType(Stream stream){
            BufferedStream bs = new BufferedStream(stream);
			// A binary header is 80 bytes, and a zero byte in it cannot occur in STL text, so this
			// check runs before the "solid " test. A binary header may also begin with "solid".
			for(int i = 0; i < 80; i++){
				int nb = bs.ReadByte ();
				if (nb == '\0') {
					stream.Seek (0, SeekOrigin.Begin); //Go back to the begining of the stream
					return Type.Binary;
				}
			}

            bs.Seek (0, SeekOrigin.Begin);
            byte[] bytes = new byte[6];
            for(int i = 0; i < 6; i++)
			{
                bytes[i] = (byte)bs.ReadByte ();
			}
			string s = Encoding.UTF8.GetString(bytes);
			// A binary file holds exactly 84 bytes plus 50 bytes per facet in its stored count.
			if (bs.Length >= 84) {
				bs.Seek (80, SeekOrigin.Begin);
				long facets = 0;
				for (int i = 0; i < 4; i++) {
					facets |= (long)bs.ReadByte () << (8 * i);
				}
				if (84 + facets * 50 == bs.Length) {
					stream.Seek (0, SeekOrigin.Begin);
					return Type.Binary;
				}
			}
			stream.Position = 0;
			// The match is case-sensitive and needs the trailing space. Anything else, including a
			// file shorter than six bytes, is treated as binary.
			if (s != "solid ") {
				stream.Seek (0, SeekOrigin.Begin);
				return Type.Binary;
			}

			stream.Seek (0, SeekOrigin.Begin);
			return Type.ASCII;
		}



		/// <summary>
		/// Import a ascii stl file and parse in mesh object
		/// </summary>
		/// <param name="file">File path</param>
		private void ImportAscii(string file){
			List<int> triangles = new List<int>();
			List<Vector3> verices= new List<Vector3>();
			List<Vector3> normals = new List<Vector3>();
			Vector3 normal = Vector3.zero; 
			Vector3 v1 = Vector3.zero; 
			Vector3 v2 = Vector3.zero; 
			Vector3 v3 = Vector3.zero; 
			Vector3 v; 
			String line;
			int vertex = 0;
			bool newNormalCalculate = false;

            Logging.Message("Reading file...", true);

            string[] lines = File.ReadAllLines(file, Encoding.ASCII);

            Logging.Message("...done [{0} lines]", lines.Length);

            Logging.Message("Processing lines...", true);

            for (int l = 0; l < lines.Length; l++)
 			{
				line = lines[l].Trim ();
				switch (ReadState (line)) 
				{
				case SOLID:
					break;
				case STLParser.FACET:
					// A normal written as "nan" is not parsed. It is rebuilt from the three
					// vertices when the facet ends.
					if (!line.Contains ("nan")) {
						normal = AsciiNormalParse (line);
						newNormalCalculate = false;
					}else{
						newNormalCalculate = true;
					}
					break;
				case OUTER:
					vertex = 0;
					break;
				case VERTEX:
					v = AsciiVertexParse (line);
					// Only the first three vertices of a loop are kept. Any further ones are
					// counted and then ignored.
					if (vertex == 0) {
						v1 = v;
					}else if(vertex == 1){
						v2 = v;
					}else if(vertex == 2){
						v3 = v;
					}

					vertex += 1;
					break;
				case ENDLOOP:

					break;
				case ENDFACET:
					if (newNormalCalculate) {
						normal = CalculateNormal (v1, v2, v3);
					}
					verices.Add (v1);
					verices.Add (v2);
					verices.Add (v3);
					normals.Add (normal);
					normals.Add (normal);
					normals.Add (normal);

					// Each facet adds three vertices and three indexes, so the index count before
					// this facet is also its first vertex. For the second facet that gives 3, 4
					// and 5.
					int idx = triangles.Count;
					triangles.Add (idx);
					triangles.Add (idx+1);
					triangles.Add (idx+2);
					break;
				case ENDSOLID:
				
					break;
				case EMPTY:
					break;
				}
			}
            Logging.Message("...done");

            ProcessData(triangles, verices, normals);
		}

        /// <summary>
        /// Import a binary stl file and parse in mesh object
        /// </summary>
        /// <param name="stream">Stream.</param>
        public void ImportBinary(Stream stream) {
            List<int> triangles = null;
            List<Vector3> vertices = null;
            List<Vector3> normals = null;

            // Disposing the reader also closes the stream.
            using (BinaryReader br = new BinaryReader(stream, new ASCIIEncoding())) {
                byte[] header = br.ReadBytes(80);
                uint count = br.ReadUInt32();

                // Each facet takes 50 bytes, so the stored count cannot exceed what the stream holds.
                long available = stream.CanSeek ? Math.Max(0L, (stream.Length - stream.Position) / 50) : 0L;
                // This is only a starting capacity. The loop still runs for the stored count, so a
                // short stream makes the reader throw EndOfStreamException.
                int capacity = (int)Math.Min((long)count, Math.Min(available, (long)int.MaxValue));

                triangles = new List<int>(capacity);
                vertices = new List<Vector3>(capacity);
                normals = new List<Vector3>(capacity);
                Vector3 n = Vector3.zero;
                Vector3 v1 = Vector3.zero;
                Vector3 v2 = Vector3.zero;
                Vector3 v3 = Vector3.zero;

                for (uint i = 0; i < count; i++) {
                    n = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                    normals.Add(n);
                    normals.Add(n);
                    normals.Add(n);
                    v1 = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                    vertices.Add(v1);
                    v2 = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                    vertices.Add(v2);
                    v3 = new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
                    vertices.Add(v3);

                    int idx = triangles.Count;
                    triangles.Add(idx);
                    triangles.Add(idx + 1);
                    triangles.Add(idx + 2);

                    // The 2-byte attribute field is read only to move the reader to the next
                    // 50-byte record.
                    ushort attributeByteCount = br.ReadUInt16();
                }
            } //Using Binary reader


            ProcessData(triangles, vertices, normals);
        }

        /// <summary>
        /// After the parse of stl file, we have to sub split the data in order to create more meshes if this mesh is too big.
        /// If the count of triangle indexes is 30k or more, we start N threads to give us some speed.
        /// </summary>
        /// <param name="triangles">Triangles.</param>
        /// <param name="vertices">Vertices.</param>
        /// <param name="normals">Normals.</param>
        void ProcessData(List<int> triangles, List<Vector3> vertices, List<Vector3> normals) {

            // SPLIT_COUNT counts indexes, not facets, so 30000 indexes means 10000 facets. Because
            // it is a multiple of 3, no part ever cuts a triangle in two.
            if (triangles.Count < STLParser.SPLIT_COUNT) { 
                Logging.Message("Processing data with [{0}] facets and [{1}] vertices", triangles.Count/3, vertices.Count);
                
                meshes = new MeshData[1];
                SubSplit(triangles, 0, vertices, normals);

                Logging.Message("Processing done. Now the model have [{0}] vertices", this.meshes[0].vertices.Count);               
            } else {
                Logging.Message("The stl file need to be splitted. It has [{0}] facets and [{1}] vertices", triangles.Count/3, vertices.Count);
                // With 75000 indexes this gives 3 parts of 30000, 30000 and 15000.
                int counter = triangles.Count / STLParser.SPLIT_COUNT + 1;
                Thread[] splitThreads = new Thread[counter];

                meshes = new MeshData[counter];

                for (int i = 0; i < counter; i ++) {
                    int from = 0;
                    int count = 0;

                    if (i < counter - 1) {
                        count = STLParser.SPLIT_COUNT;
                    } else {
                        count = triangles.Count - (counter-1) * STLParser.SPLIT_COUNT;
                    }

                    from = i*STLParser.SPLIT_COUNT;
                    // A for loop shares one variable across iterations, so the delegate needs its
                    // own copy of the slot number.
                    int j = i;
                    System.Threading.ThreadStart ts = delegate ()
                    {                    
                        SubSplit(triangles.GetRange(from, count), j, vertices, normals);
                    };
                    splitThreads[i] = new Thread();
                    splitThreads[i].terminateWaitDelay = 5;
                    splitThreads[i].Create(ts, System.Threading.ThreadPriority.Normal);
                    splitThreads[i].Start();
                }

                bool isFinished = true;
            
                // This polls every 50 ms until no thread is alive. Each thread writes only its own
                // slot in meshes and only reads the shared vertex and normal lists.
                do {            
				    System.Threading.Thread.Sleep(50);
                    isFinished = true;
                    for (int i = 0; i < splitThreads.Length; i++) {
                        if (splitThreads[i].threadIsAlive) {
                            isFinished = false;
                            break;
                        }
                    }
                } while(isFinished != true);

                Logging.Message("Split threads finished");
            }
        }

		/// <summary>
		/// Builds one mesh from a partition of the triangles, merging equal vertices
		/// </summary>
		void SubSplit(List<int> triangles, int index, List<Vector3> vertices, List<Vector3> normals){
            List<Vector3> meshVertices = new List<Vector3> (vertices.Count);
            List<Vector3> meshNormals = new List<Vector3>(vertices.Count);
            List<int> meshIdxs = new List<int>(triangles.Count);
			// Each entry in triangles indexes the parallel vertex and normal lists, one entry per
			// corner.
			for (int i = 0; i < triangles.Count; i ++) {
                TryAddNewTriangle(meshIdxs, meshVertices, meshNormals, vertices[triangles[i]], normals[triangles[i]]);
            }

            meshes[index] = new MeshData();
            meshes[index].name = index.ToString();
            meshes[index].SetSubMeshCount(1);
            meshes[index].SetVertices(meshVertices);
            meshes[index].SetNormals(meshNormals);
            meshes[index].SetIndexes(meshIdxs,0);

            Logging.Message("Created new mesh with {0} triangles and {1} vertices", this.meshes[index].indexes[0].Length, this.meshes[index].vertices.Count);
		}

		/// <summary>
		/// Try add new triangle (and vertex if this is new) to triangle list
		/// </summary>
		/// <param name="triangles">Triangle indexes.</param>
		/// <param name="vertices">Vertices list.</param>
		/// <param name="normals">Normal list.</param>
		/// <param name="v">Vertex.</param>
		/// <param name="n">Normal of vertex.</param>
		private void TryAddNewTriangle(List<int> triangles, List<Vector3> vertices, List<Vector3> normals, Vector3 v, Vector3 n){
			// A vertex is merged only when both its position and its normal match, so facets with
			// different normals keep separate copies. Every lookup scans the whole list, so the
			// cost grows with the square of the part size.
			if (!vertices.Contains (v)) {
				triangles.Add (vertices.Count);
				vertices.Add (v);
				normals.Add (n);
			} else {
				IEnumerable<int> found = Enumerable.Range (0, vertices.Count).Where (x => vertices[x]==v);
				bool adding = true;
				foreach (int x in found) {
					if (normals[x] == n) {
						triangles.Add (x);
						adding = false;
						break;
					}
				}

				if (adding) {
					triangles.Add (vertices.Count);
					vertices.Add (v);
					normals.Add (n);
				}
			}
		}

		#region test


		private static int ReadState(String line)
		{
			// The "end" keywords contain "solid" and "facet", so they must be tested before those
			// words.
			if (line.Contains ("endsolid"))         return ENDSOLID;// endsolid
			else if (line.Contains("solid"))    return SOLID;// solid
			else if (line.Contains("endfacet")) return ENDFACET;// endfacet
			else if (line.Contains("facet"))    return FACET;// facet
			else if (line.Contains("outer"))    return OUTER;// outer
			else if (line.Contains("vertex"))   return VERTEX; // vertex
			else if (line.Contains("endloop"))  return ENDLOOP; // endloop
			else        return EMPTY;
		}


		private static Vector3 AsciiVertexParse(string str){

			// Tokens are separated by runs of spaces or tabs, with the keyword at index 0.
			// InvariantCulture makes '.' the decimal mark whatever the system locale is.
			string[] ss = str.Split (new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			Vector3 v = new Vector3 () {
				x = float.Parse (ss [1], System.Globalization.CultureInfo.InvariantCulture),
				y = float.Parse (ss [2], System.Globalization.CultureInfo.InvariantCulture),
				z = float.Parse (ss [3], System.Globalization.CultureInfo.InvariantCulture)
			};
			return v;
		}
		private static Vector3 AsciiNormalParse(string str){

			// The line has the form "facet normal x y z", so the numbers start at index 2.
			string[] ss = str.Split (new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			Vector3 v = new Vector3 () {
				x = float.Parse (ss [2], System.Globalization.CultureInfo.InvariantCulture),
				y = float.Parse (ss [3], System.Globalization.CultureInfo.InvariantCulture),
				z = float.Parse (ss [4], System.Globalization.CultureInfo.InvariantCulture)
			};
            return v;
		}
        /// <summary>
        /// Calculates the normal for triangle
        /// </summary>
        /// <returns>The normal.</returns>
        /// <param name="a">First vertex.</param>
        /// <param name="b">Second vertex.</param>
        /// <param name="c">Third vertex.</param>
		public Vector3 CalculateNormal(Vector3 a,Vector3 b, Vector3 c){

                    // Negating both edges leaves the cross product unchanged, so the direction
                    // follows the right-hand rule for a, b, c in that order.
                    return Vector3.Cross((a - b).normalized, (a - c).normalized);
		}
        #endregion
    }
}
