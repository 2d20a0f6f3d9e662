/*
 * Each test writes a CAD file into a fresh temporary folder, runs Import.CreateAssemblyFromCAD on
 * it, and reads back the .assembly written beside it to check meshes, vertices, indexes, normals,
 * colors and materials. STL inputs cover ASCII and binary forms. The 3DXML inputs are zip archives
 * built in memory from a manifest, a product structure and rep files. Two tests cover failure: an
 * input that cannot be converted leaves no .assembly, and the CAD.exe command line, run through
 * ToolProcess, reports a refused or a missing serial.
 */
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;
using UnityEngine;
using Xunit;
using ZALRAZO.CAD;
using ZALRAZO.CAD.IO;
using ZALRAZO.Utils;

namespace ZALRAZO.Tests.Tools
{
	/// <summary>
	/// The CAD converter: STL or 3DXML in, .assembly beside it.
	/// </summary>
	public class CadConverterTests
	{
		/// <summary>
		/// Two triangles share the edge from (1,0,0) to (0,1,0), so the six vertex lines hold only
		/// four distinct positions.
		/// </summary>
		private const string ASCII_STL = "solid tri\nfacet normal 0 0 1\nouter loop\nvertex 0 0 0\nvertex 1 0 0\nvertex 0 1 0\nendloop\nendfacet\n" +
			"facet normal 0 0 1\nouter loop\nvertex 1 0 0\nvertex 1 1 0\nvertex 0 1 0\nendloop\nendfacet\nendsolid tri\n";

		/// <summary>
		/// Writes content to folder/name, converts it, then reads the sibling .assembly. If the
		/// conversion wrote nothing, File.OpenRead throws and the test fails there.
		/// </summary>
		private static AssemblyFile Convert(string folder, string name, byte[] content, bool weld = false)
		{
			var file = Path.Combine(folder, name);
			File.WriteAllBytes(file, content);
			Import.CreateAssemblyFromCAD(file, weld, 1);
			// The output keeps the input's base name, so folder/tri.stl gives folder/tri.assembly.
			using (var stream = File.OpenRead(Path.ChangeExtension(file, ".assembly")))
			{
				// The cast assumes the stream's root object is an AssemblyFile. Any other type
				// throws InvalidCastException.
				return (AssemblyFile)LazyBinaryFormatter.Create().Deserialize(stream);
			}
		}

		[Fact]
		public void AsciiStlBecomesOneMeshWithSharedVertices()
		{
			// Even with weld left false, the four shared positions are expected to come back as
			// four vertices. Two triangles give 2 × 3 = 6 indexes. The expected fileName "tri" is
			// both the file's base name and the solid's name, so this test does not tell which one
			// is used.
			var assembly = Convert(ToolProcess.TempFolder(), "tri.stl", Encoding.ASCII.GetBytes(ASCII_STL));

			Assert.Equal(AssemblyFile.Type.STL, assembly.fileType);
			Assert.Equal("tri", assembly.fileName);
			var mesh = Assert.Single(assembly.meshDatas);
			Assert.Equal(4, mesh.vertices.Count);
			Assert.Equal(6, mesh.indexes[0].Length);
			Assert.All(mesh.normals, n => Assert.Equal(new Vector3(0, 0, 1), n));
		}

		[Fact]
		public void BinaryStlIsReadFromItsFacets()
		{
			var data = new MemoryStream();
			using (var writer = new BinaryWriter(data))
			{
				// Binary STL layout: an 80-byte header, a uint32 facet count, then per facet 12
				// floats (the normal, then three vertices) and a uint16 attribute count. That is
				// 50 bytes per facet, 134 bytes in all here.
				writer.Write(new byte[80]);
				writer.Write(1u);
				// The normal is (0,0,1); the vertices are (0,0,0), (2,0,0) and (0,2,0).
				foreach (var f in new float[] { 0, 0, 1, 0, 0, 0, 2, 0, 0, 0, 2, 0 })
				{
					writer.Write(f);
				}
				writer.Write((ushort)0);
			}
			// MemoryStream.ToArray still works after the writer has closed the stream.
			var mesh = Assert.Single(Convert(ToolProcess.TempFolder(), "bin.stl", data.ToArray()).meshDatas);

			Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(0, 2, 0) }, mesh.vertices.ToArray());
		}

		[Fact]
		public void ThreeDXmlGivesTheAssemblyTreeAndItsMeshes()
		{
			const string ns = "xmlns=\"http://www.3ds.com/xsd/3DXML\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"";
			var zip = new ZipFile();
			// The manifest names Product.3dxml as the root document.
			zip.AddEntry("Manifest.xml", "<Manifest><Root>Product.3dxml</Root></Manifest>");
			// Reference3D 2 ("Part") is placed under Reference3D 1 ("Root") by Instance3D 3. Its
			// matrix is nine identity rotation values, then the translation 10 20 30. InstanceRep
			// 5 attaches rep 4, stored in Part.3DRep, to the Part.
			zip.AddEntry("Product.3dxml", $"<Model_3dxml {ns}><Header><Title>Demo</Title><Author>me</Author></Header><ProductStructure>" +
				"<Reference3D id=\"1\" name=\"Root\"/><Reference3D id=\"2\" name=\"Part\"/>" +
				"<Instance3D id=\"3\" name=\"Part.1\"><IsAggregatedBy>1</IsAggregatedBy><IsInstanceOf>2</IsInstanceOf><RelativeMatrix>1 0 0 0 1 0 0 0 1 10 20 30</RelativeMatrix></Instance3D>" +
				"<ReferenceRep id=\"4\" name=\"PartRep\" format=\"TESSELLATED\" associatedFile=\"urn:3DXML:Part.3DRep\"/>" +
				"<InstanceRep id=\"5\"><IsAggregatedBy>2</IsAggregatedBy><IsInstanceOf>4</IsInstanceOf></InstanceRep></ProductStructure></Model_3dxml>");
			// One red face indexes a vertex buffer of four positions and four normals, given as
			// comma-separated triples.
			zip.AddEntry("Part.3DRep", $"<XMLRepresentation {ns}><Root xsi:type=\"BagRepType\"><Rep xsi:type=\"PolygonalRepType\"><Faces>" +
				"<Face triangles=\"0 1 2 1 3 2\"><SurfaceAttributes><Color red=\"1\" green=\"0\" blue=\"0\" alpha=\"1\"/></SurfaceAttributes></Face></Faces>" +
				"<VertexBuffer><Positions>0 0 0,1 0 0,0 1 0,1 1 0</Positions><Normals>0 0 1,0 0 1,0 0 1,0 0 1</Normals></VertexBuffer></Rep></Root></XMLRepresentation>");
			var data = new MemoryStream();
			zip.Save(data);

			var assembly = Convert(ToolProcess.TempFolder(), "demo.3dxml", data.ToArray(), weld: true);

			Assert.Equal(AssemblyFile.Type._3DXML, assembly.fileType);
			// The expected name is the root Reference3D's name ("Root"), not the file's base name
			// ("demo") nor the Title ("Demo").
			Assert.Equal("Root", assembly.fileName);
			var part = Assert.Single(assembly.mainAssembly.assemblies);
			// The translation 10 20 30 is expected as (10, 20, -30): z is negated.
			Assert.Equal(new Vector3(10, 20, -30), part.Key.position);
			Assert.Equal("Part", part.Value.name);
			var meshObject = Assert.Single(part.Value.childObjects);
			Assert.Equal(new[] { "4" }, meshObject.repIds);
			var mesh = Assert.Single(assembly.meshDatas);
			Assert.Equal("4", mesh.repId);
			Assert.Equal(4, mesh.vertices.Count);
			Assert.Equal(new[] { 0, 1, 2, 3, 0, 2 }, mesh.indexes[0]);
			// The red comes from the face's SurfaceAttributes Color.
			Assert.Contains(new Color(1, 0, 0, 1), assembly.colors);
		}

		[Fact]
		public void ATransparentMaterialKeepsItsAlphaInTheAssembly()
		{
			const string ns = "xmlns=\"http://www.3ds.com/xsd/3DXML\"";
			var zip = new ZipFile();
			zip.AddEntry("Manifest.xml", "<Manifest><Root>Product.3dxml</Root></Manifest>");
			zip.AddEntry("Product.3dxml", $"<Model_3dxml {ns}><Header><Title>Demo</Title></Header><ProductStructure><Reference3D id=\"1\" name=\"Root\"/></ProductStructure></Model_3dxml>");
			// CATMatReference 8 ("Glass") is paired with MaterialDomain 9, whose file Glass.3DRep
			// holds the ambient color and the transparency.
			zip.AddEntry("CATMaterialRef.3dxml", $"<Model_3dxml {ns}><CATMaterialRef><CATMatReference id=\"8\" name=\"Glass\"/>" +
				"<MaterialDomain id=\"9\" associatedFile=\"urn:3DXML:Glass.3DRep\"/></CATMaterialRef></Model_3dxml>");
			zip.AddEntry("Glass.3DRep", "<Osm xmlns=\"http://www.3ds.com/xsd/osm.xsd\"><Feature><Attr Name=\"AmbientColor\" Value=\"[0.2,0.4,0.6]\"/>" +
				"<Attr Name=\"Transparency\" Value=\"0.25\"/></Feature></Osm>");
			var data = new MemoryStream();
			zip.Save(data);

			var material = Assert.Single(Convert(ToolProcess.TempFolder(), "glass.3dxml", data.ToArray()).materials);

			// rId is expected to be the CATMatReference id (8), not the MaterialDomain id (9).
			Assert.Equal(8, material.rId);
			// Alpha is 1 minus the transparency: 1 − 0.25 = 0.75. The ambient color on the next
			// line carries the same alpha.
			Assert.Equal(0.75f, material.alpha);
			Assert.Equal(new Color(0.2f, 0.4f, 0.6f, 0.75f), material.ambientColor);
		}

		[Fact]
		public void FilesItCannotConvertLeaveNoAssembly()
		{
			var folder = ToolProcess.TempFolder();
			var other = Path.Combine(folder, "model.obj");
			File.WriteAllText(other, "v 0 0 0");

			// Neither call may throw: missing.stl does not exist, and model.obj exists but is not
			// STL or 3DXML.
			Import.CreateAssemblyFromCAD(Path.Combine(folder, "missing.stl"), false, 1);
			Import.CreateAssemblyFromCAD(other, false, 1);

			Assert.Empty(Directory.GetFiles(folder, "*.assembly"));
		}

		[Fact]
		public void TheCommandLineRefusesEverySerialAndAsksForMissingOptions()
		{
			var folder = ToolProcess.TempFolder();
			var file = Path.Combine(folder, "tri.stl");
			File.WriteAllText(file, ASCII_STL);

			// The tool's output lines carry "|#ERROR#|" and "|#TEXT#|" tags. The first run gives a
			// serial; the second gives none and is expected to mention the --serial= option.
			var refused = ToolProcess.Run("CAD.exe", "--cadFilename=" + file, "--serial=ABCD-EFGH-IJKL-MNOP");
			var missing = ToolProcess.Run("CAD.exe", "--cadFilename=" + file);

			Assert.Contains(refused, l => l.EndsWith("|#ERROR#|Invalid serial ABCD-EFGH-IJKL-MNOP"));
			Assert.Contains(refused, l => l.Contains("|#TEXT#|Hint|"));
			Assert.False(File.Exists(Path.ChangeExtension(file, ".assembly")));
			Assert.Contains(missing, l => l.Contains("--serial="));
			Assert.Contains(missing, l => l.EndsWith("|#ERROR#|Missing serial"));
		}

		[Fact]
		public void BinaryStlWhoseHeaderBeginsWithSolidIsReadAsBinary()
		{
			var data = new MemoryStream();
			using (var writer = new BinaryWriter(data))
			{
				// The header's first word is "solid", as in ASCII STL, yet the file must still be
				// parsed as binary. So the leading word alone cannot decide the format.
				writer.Write(Encoding.ASCII.GetBytes("solid part".PadRight(80)));
				writer.Write(1u);
				foreach (var f in new float[] { 0, 0, 1, 0, 0, 0, 2, 0, 0, 0, 2, 0 })
				{
					writer.Write(f);
				}
				writer.Write((ushort)0);
			}
			var mesh = Assert.Single(Convert(ToolProcess.TempFolder(), "solid.stl", data.ToArray()).meshDatas);

			Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(0, 2, 0) }, mesh.vertices.ToArray());
		}

		[Fact]
		public void AsciiStlValuesMaySitSeveralSpacesOrATabApart()
		{
			// The values are separated by double spaces, triple spaces and tabs; the parse is
			// expected to give the same vertices as single spaces.
			const string spaced = "solid tri\nfacet normal  0 0\t1\nouter loop\nvertex  0  0  0\nvertex\t1 0 0\nvertex 0   1 0\nendloop\nendfacet\nendsolid tri\n";
			var mesh = Assert.Single(Convert(ToolProcess.TempFolder(), "spaced.stl", Encoding.ASCII.GetBytes(spaced)).meshDatas);

			Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0) }, mesh.vertices.ToArray());
			Assert.All(mesh.normals, n => Assert.Equal(new Vector3(0, 0, 1), n));
		}

		[Fact]
		public void ThreeDXmlWithAnExactRepAndAFaceWithoutAttributesGivesAWhiteMesh()
		{
			const string ns = "xmlns=\"http://www.3ds.com/xsd/3DXML\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"";
			var zip = new ZipFile();
			zip.AddEntry("Manifest.xml", "<Manifest><Root>Product.3dxml</Root></Manifest>");
			// Reps 4 (TESSELLATED) and 6 (UVR) both point at Part.3DRep, but only rep 4 has an
			// InstanceRep, placed directly under the root.
			zip.AddEntry("Product.3dxml", $"<Model_3dxml {ns}><Header><Title>Demo</Title></Header><ProductStructure>" +
				"<Reference3D id=\"1\" name=\"Root\"/><ReferenceRep id=\"4\" name=\"PartRep\" format=\"TESSELLATED\" associatedFile=\"urn:3DXML:Part.3DRep\"/>" +
				"<ReferenceRep id=\"6\" name=\"PartExact\" format=\"UVR\" associatedFile=\"urn:3DXML:Part.3DRep\"/>" +
				"<InstanceRep id=\"5\"><IsAggregatedBy>1</IsAggregatedBy><IsInstanceOf>4</IsInstanceOf></InstanceRep></ProductStructure></Model_3dxml>");
			// This face has no SurfaceAttributes.
			zip.AddEntry("Part.3DRep", $"<XMLRepresentation {ns}><Root xsi:type=\"BagRepType\"><Rep xsi:type=\"PolygonalRepType\"><Faces><Face triangles=\"0 1 2\"/></Faces>" +
				"<VertexBuffer><Positions>0 0 0,1 0 0,0 1 0</Positions><Normals>0 0 1,0 0 1,0 0 1</Normals></VertexBuffer></Rep></Root></XMLRepresentation>");
			var data = new MemoryStream();
			zip.Save(data);

			var assembly = Convert(ToolProcess.TempFolder(), "exact.3dxml", data.ToArray());

			// Only one mesh, from rep 4, is expected. Rep 6 adds none, and the face without
			// attributes is expected to give white.
			Assert.Equal("4", Assert.Single(assembly.meshDatas).repId);
			Assert.Contains(Color.white, assembly.colors);
		}
	}
}
