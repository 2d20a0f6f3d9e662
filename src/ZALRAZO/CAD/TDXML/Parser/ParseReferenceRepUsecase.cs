/*
 * Turns 3DXML ReferenceRep elements of tessellated format into ReferenceRep objects whose Shell
 * holds a flat triangle list. Parse3DRepresentation walks every ReferenceRep and hands tessellated
 * ones to Parse3DTessellatedRepresentation, which reads the id, name and associatedfile attributes
 * and then calls GetShell. GetShell takes the geometry from the archive document named by
 * associatedfile, or from the element's own document when that name is empty. It then walks each
 * leaf Rep, reads its vertex, normal and UV buffers, and expands every Face's triangles, fans and
 * strips attributes into Triangle objects indexed into those buffers. Z is negated on read and
 * each triangle is emitted in reversed index order. Face colours are also added to the static
 * ColorMaterial.colors list shared by all shells.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ZALRAZO.CAD.Data;
using ZALRAZO.CAD.TDXML.Implementation;
using ModelRep = ZALRAZO.CAD.TDXML.Implementation.ModelRep;
using UnityEngine;
using ZALRAZO.Unity.SystemProcess;

namespace ZALRAZO.CAD.TDXML.Parser
{
    internal sealed class ParseReferenceRepUsecase
    {
        /// <summary>
        /// Returns one ReferenceRep per tessellated element, in document order. Elements of any
        /// other format are skipped, except that an empty format string throws ArgumentException.
        /// </summary>
        public static List<ReferenceRep> Parse3DRepresentation(XDocument xml, ThreeDXMLFile archive)
        {
            var reps = new List<ReferenceRep>();
            // The namespace-qualified name matches ReferenceRep elements of the 3DXML namespace at
            // any depth.
            var reps_Tessellated = xml.Root.Descendants("{http://www.3ds.com/xsd/3DXML}ReferenceRep");
            // Held as float so the progress division below is floating point rather than integer
            // division.
            float progressValue = reps_Tessellated.Count();
            int currentProgress = 0;
            foreach (var xElement in reps_Tessellated)
            {
                if (xElement.Attribute("format").Value.ToLower() == "tessellated")
                {
                    // The fraction runs from 0 over count minus one, e.g. with 5 ReferenceReps the
                    // third tessellated one reports 2/4 = 0.5.
                    Logging.Progress("Processing reference reps", "Parsing tesselated data", currentProgress/(progressValue-1));
                    currentProgress++;
                    reps.Add(Parse3DTessellatedRepresentation(xElement, archive));
                }
                else
                {
                    // Reads the format of this ReferenceRep element; the exception is only
                    // reached when the format is empty.
                    var mFormat = xElement.Attribute("format").Value;
                    if (mFormat.Length <= 0)
                    {
                        throw new ArgumentException("The given file does not hold any information about Reference3DReps, please make sure the file archive is valid.");
                    }
                }
            }


            Logging.ProgressDone("Processing reference reps");

            return reps;
        }

        /// <summary>
        /// Attribute names are matched case-insensitively, and id must parse as an int or int.Parse
        /// throws.
        /// </summary>
        private static ReferenceRep Parse3DTessellatedRepresentation(XElement threeDReferenceRepXmlElement, ThreeDXMLFile archive)
        {
            string nameOfExternalRepFileDiscription = string.Empty;
            ReferenceRep referenceRep = new ReferenceRep();

            foreach (XAttribute xAttribute in threeDReferenceRepXmlElement.Attributes())
            {
                switch (xAttribute.Name.LocalName.ToLower())
                {
                    case "id":
                        referenceRep.id = int.Parse(xAttribute.Value);
                        break;
                    case "name":
                        referenceRep.name = xAttribute.Value;
                        break;
                    case "associatedfile":
                        nameOfExternalRepFileDiscription = xAttribute.Value;
                        break;
                }
            }

            // Without a name attribute, the name falls back to the associated file's cleaned name
            // stripped of its extension.
            if (referenceRep.name == null)
            {
                referenceRep.name = Path.GetFileNameWithoutExtension(ParseUtility.CleanUpFileName(nameOfExternalRepFileDiscription));
            }
            // The ReferenceRep is passed in so the Shell can hold a reference back to its owner.
            referenceRep.shell = GetShell(threeDReferenceRepXmlElement, nameOfExternalRepFileDiscription, archive, referenceRep);

            return referenceRep;
        }

        /// <summary>
        /// Returns null when the chosen document has no Face elements at all. Otherwise it gathers
        /// triangles from every leaf Rep and picks a single material id for the whole shell.
        /// </summary>
        private static ModelRep.Shell GetShell(XElement threeDReferenceRepXmlElement, string nameOfExternalRepFileDiscription,  ThreeDXMLFile archive, ReferenceRep referenceRep)
        {
            XDocument xml;
            var triangles = new List<Triangle>();
            // A non-empty associatedfile means the geometry lives in a separate archive document
            // loaded by its cleaned name. Otherwise it is inline in the ReferenceRep's own
            // document.
            if (nameOfExternalRepFileDiscription != null && nameOfExternalRepFileDiscription.Any())
            {
                xml = archive.GetNextDocument(ParseUtility.CleanUpFileName(nameOfExternalRepFileDiscription));
            }
            else
            {
                xml = threeDReferenceRepXmlElement.Document;
            }
            var bagReps = GetBagRepXmlElements(xml);
            if (bagReps == null)
            {
                return null;
            }

            Vector3[] vertices = null;
            Vector3[] normals = null;
            UVs[] uvs = null;
            // Collects the distinct face colours of this shell across all bag reps; the resulting
            // array is handed to the Shell.
            List<Color> colorList = new List<Color>();            
            Color color = Color.white;
            // faces is cleared for each bag rep, while materialApplications keeps accumulating
            // across all of them.
            IList<XElement> faces = new List<XElement>();
            var materialApplications = new List<XElement>();
            foreach (var bagRep in bagReps)
            {
                faces.Clear();
                foreach (var docFaces in bagRep.Descendants("{http://www.3ds.com/xsd/3DXML}Faces"))
                {
                    // Faces nested in a PolygonalLOD element are left out, so only the remaining
                    // Faces are triangulated.
                    if (docFaces.Parent.Name.LocalName.ToLower() != "polygonallod")
                    {
                        foreach (var docFace in docFaces.Elements("{http://www.3ds.com/xsd/3DXML}Face"))
                        {
                            faces.Add(docFace);
                        }
                    }
                }

                materialApplications.AddRange(bagRep.Elements("{http://www.3ds.com/xsd/3DXML}SurfaceAttributes").ToList());
                // The buffers are re-read per bag rep because face indices refer into the
                // VertexBuffer of the same Rep.
                vertices = GetVerticesFromXml(bagRep);
                normals = GetNormalsFromXml(bagRep);
                uvs = GetTextureCoordsFromXml(bagRep);
                for (int i = 0; i < faces.Count; i++)
                {
                    // A Face without a SurfaceAttributes child gets no colour tag and falls back
                    // to white.
                    var colorTag = faces[i].Element("{http://www.3ds.com/xsd/3DXML}SurfaceAttributes")?.Element("{http://www.3ds.com/xsd/3DXML}Color");
                    if (colorTag != null)
                    {
                        color = ColorExtension.Parse(colorTag.Attribute(XName.Get("red")).Value, colorTag.Attribute(XName.Get("green")).Value, colorTag.Attribute(XName.Get("blue")).Value, colorTag.Attribute(XName.Get("alpha")).Value); 
                    } 
                    else
                    {
                        color = Color.white;
                    }
                    // Each colour enters this shell's list once. The static ColorMaterial.colors
                    // list, shared across all shells, gains a colour only if it is not already
                    // there.
                    if (!colorList.Contains(color))
                    {
                        colorList.Add(color);
                        if (!ColorMaterial.colors.Contains(color))
                        {
                            ColorMaterial.colors.Add(color);
                        }
                    }
                    
                    // A face may carry several index attributes; their triangles are appended in
                    // the order triangles, fans, strips.
                    triangles.AddRange(GetTrianglesFromXml(faces[i], vertices, normals, uvs, color));
                    triangles.AddRange(GetFansFromXml(faces[i], vertices, normals, uvs, color));
                    triangles.AddRange(GetStripsFromXml(faces[i], vertices, normals, uvs, color));
                }
            }

            List<MaterialReference> materialReferences = null;

            // Stays null when no bag rep has SurfaceAttributes, which makes the Shell's material
            // id -1.
            if (materialApplications.Count != 0)
            {
                materialReferences = new List<MaterialReference>();
                for (int i = 0; i < materialApplications.Count; i++)
                {
                    int mID;
                    XElement materialId = materialApplications[i].Element("{http://www.3ds.com/xsd/3DXML}MaterialApplication");
                    // Only the first MaterialApplication of each SurfaceAttributes is read. After
                    // CleanUpFileName, the text after the first '#' must parse as an int, e.g. a
                    // cleaned value "lib#12" yields 12.
                    mID = int.Parse(ParseUtility.CleanUpFileName(materialId.Element("{http://www.3ds.com/xsd/3DXML}MaterialId").Attribute(XName.Get("id")).Value).Split('#')[1]);
                    if (!materialReferences.Any(x => x.id == mID))
                    {
                        materialReferences.Add(new MaterialReference(mID, materialId));
                    }
                }
            }

            // Duplicate ids are dropped above, but only the first material id found is given to
            // the Shell.
            return new ModelRep.Shell(triangles, materialReferences == null ? -1 : materialReferences[0].id, colorList.ToArray(), referenceRep);
        }
        /// <summary>
        /// Parses the given face element into triangles that can be used to discribe a mesh
        /// </summary>
        private static IList<Triangle> GetTrianglesFromXml(XElement face, IList<Vector3> vertices, IList<Vector3> normals, UVs[] uvs, Color color)
        {
            var triangleAttribute = face.Attribute("triangles");
            if (triangleAttribute == null)
            {
                return new List<Triangle>();
            }

            // Indices are read in groups of three, so the token count must be a multiple of three.
            // Each group builds a Triangle from the second, first and third index, e.g. "0 1 2"
            // gives (v1, v0, v2), which reverses the winding to match the negated z.
            var tokens = triangleAttribute.Value.Trim().Split(' ');
            IList<Triangle> triangleFaces = new List<Triangle>(tokens.Length);
            for (int i = 0; i < tokens.Length; i += 3)
            {
                int iNext = int.Parse(tokens[i + 1]);
                int iBefore = int.Parse(tokens[i]);
                int iThird = int.Parse(tokens[i + 2]);
                Vector3 vertex1 = vertices[iNext];
                Vector3 vertex2 = vertices[iBefore];
                Vector3 vertex3 = vertices[iThird];
                Vector3 normal1 = normals[iNext];
                Vector3 normal2 = normals[iBefore];
                Vector3 normal3 = normals[iThird];
                UV[] uvsOfVertex1;
                UV[] uvsOfVertex2;
                UV[] uvsOfVertex3;
                // Each vertex gets one UV per channel, in the order the channels appear in uvs;
                // with no texture coordinates all three arrays stay null.
                if (uvs != null)
                {
                    uvsOfVertex1 = new UV[uvs.Length];
                    uvsOfVertex2 = new UV[uvs.Length];
                    uvsOfVertex3 = new UV[uvs.Length];
                    for (int j = 0; j < uvs.Length; j++)
                    {
                        uvsOfVertex1[j] = new UV(uvs[j].coords[iNext], uvs[j].channel);
                        uvsOfVertex2[j] = new UV(uvs[j].coords[iBefore], uvs[j].channel);
                        uvsOfVertex3[j] = new UV(uvs[j].coords[iThird], uvs[j].channel);
                    }
                }
                else
                {
                    uvsOfVertex1 = null;
                    uvsOfVertex2 = null;
                    uvsOfVertex3 = null;
                }
                triangleFaces.Add(new Triangle(vertex1, vertex2, vertex3, normal1, normal2, normal3, uvsOfVertex1, uvsOfVertex2, uvsOfVertex3, color));
            }

            return triangleFaces;
        }

        private static IList<Triangle> GetFansFromXml(XElement face, IList<Vector3> vertices, IList<Vector3> normals, UVs[] uvs, Color color)
        {
            // The fans attribute holds comma-separated fans, each a space-separated index list
            // expanded by FanToTriangles.
            var fan = face.Attribute("fans");
            if (fan == null)
            {
                return new List<Triangle>();
            }

            var strings = fan.Value.Trim().Split(',');
            List<Triangle> fans = new List<Triangle>(strings.Length);
            for (int j = 0; j < strings.Length; j++)
            {
                string[] fanString = strings[j].Split(' ');
                int[] indices = new int[fanString.Length];
                for (int i = 0; i < fanString.Length; i++)
                {
                    indices[i] = int.Parse(fanString[i]);
                }

                fans.AddRange(FanToTriangles(indices, vertices, normals, uvs, color));
            }

            return fans;
        }

        private static IList<Triangle> GetStripsFromXml(XElement face, IList<Vector3> vertices, IList<Vector3> normals,UVs[] uvs, Color color)
        {
            // Same layout as fans: comma-separated strips of space-separated indices, each
            // expanded by StripToTriangles.
            var strip = face.Attribute("strips");
            if (strip == null)
            {
                return new List<Triangle>();
            }

            var strings = strip.Value.Trim().Split(',');
            List<Triangle> strips = new List<Triangle>(strings.Length);
            for (int j = 0; j < strings.Length; j++)
            {
                var stripString = strings[j].Split(' ');
                var indices = new int[stripString.Length];
                for (int i = 0; i < stripString.Length; i++)
                {
                    indices[i] = int.Parse(stripString[i]);
                }

                strips.AddRange(StripToTriangles(indices, vertices, normals, uvs, color));
            }

            return strips;
        }

        /// <summary>
        /// indices[0] is the fan centre, and each neighbouring pair produces (centre, next,
        /// current), e.g. fan 0 1 2 3 gives (0,2,1) and (0,3,2). Fewer than three indices produce
        /// no triangle.
        /// </summary>
        private static IList<Triangle> FanToTriangles(int[] indices, IList<Vector3> vertices, IList<Vector3> normals, UVs[] uvs, Color color)
        {
           
            int beginIndex = indices[0];            
            IList<Triangle> iFaces = new List<Triangle>(indices.Length);
            for (int index = 1; index < indices.Length - 1; index++)
            {
                var secondIndex = indices[index + 1];
                var thirdIndex = indices[index];
                UV[] uvsOfVertex1;
                UV[] uvsOfVertex2;
                UV[] uvsOfVertex3;
                if (uvs != null)
                {
                    uvsOfVertex1 = new UV[uvs.Length];
                    uvsOfVertex2 = new UV[uvs.Length];
                    uvsOfVertex3 = new UV[uvs.Length];
                    for (int j = 0; j < uvs.Length; j++)
                    {
                        uvsOfVertex1[j] = new UV(uvs[j].coords[beginIndex], uvs[j].channel);
                        uvsOfVertex2[j] = new UV(uvs[j].coords[secondIndex], uvs[j].channel);
                        uvsOfVertex3[j] = new UV(uvs[j].coords[thirdIndex], uvs[j].channel);
                    }
                }
                else
                {
                    uvsOfVertex1 = null;
                    uvsOfVertex2 = null;
                    uvsOfVertex3 = null;
                }
                iFaces.Add(new Triangle(vertices[beginIndex], vertices[secondIndex], vertices[thirdIndex],normals[beginIndex], normals[secondIndex], normals[thirdIndex], uvsOfVertex1, uvsOfVertex2, uvsOfVertex3, color));
            }

            return iFaces;
        }

        /// <summary>
        /// Each inner index builds one triangle with its two neighbours, and oddTri swaps which
        /// neighbour comes second so the winding stays consistent along the strip. E.g. strip 0 1 2
        /// 3 gives (1,0,2) then (2,3,1): the reverse of the usual (0,1,2) and (1,3,2), like the
        /// other methods.
        /// </summary>
        private static IList<Triangle> StripToTriangles(int[] indices, IList<Vector3> vertices, IList<Vector3> normals, UVs[] uvs, Color color)
        {
          
            IList<Triangle> iFaces = new List<Triangle>(indices.Length);
            bool oddTri = true;

           
            for (int index = 1; index < indices.Length - 1; index++)
            {
                var first = index - 1;
                var second = index + 1;
                var current = indices[index];
                var after = indices[oddTri ? first : second];
                var before = indices[oddTri ? second : first];
                UV[] uvsOfVertex1;
                UV[] uvsOfVertex2;
                UV[] uvsOfVertex3;
                if (uvs != null)
                {
                    uvsOfVertex1 = new UV[uvs.Length];
                    uvsOfVertex2 = new UV[uvs.Length];
                    uvsOfVertex3 = new UV[uvs.Length];
                    for (int j = 0; j < uvs.Length; j++)
                    {
                        uvsOfVertex1[j] = new UV(uvs[j].coords[current], uvs[j].channel);
                        uvsOfVertex2[j] = new UV(uvs[j].coords[after], uvs[j].channel);
                        uvsOfVertex3[j] = new UV(uvs[j].coords[before], uvs[j].channel);
                    }
                }
                else
                {
                    uvsOfVertex1 = null;
                    uvsOfVertex2 = null;
                    uvsOfVertex3 = null;
                }

                iFaces.Add(new Triangle(vertices[current], vertices[after], vertices[before], normals[current], normals[after], normals[before], uvsOfVertex1, uvsOfVertex2, uvsOfVertex3, color));
                oddTri = !oddTri;
            }

            return iFaces;
        }

        /// <summary>
        /// Returns null if the document holds no Face element anywhere. Otherwise it returns a
        /// deferred query over Rep elements that have no direct Rep child and contain a Faces
        /// outside PolygonalLOD.
        /// </summary>
        private static IEnumerable<XElement> GetBagRepXmlElements(XDocument threeDReferenceRepXmlElement)
        {
            var faces = threeDReferenceRepXmlElement.Descendants("{http://www.3ds.com/xsd/3DXML}Face");
            if (faces.Count() == 0)
            {
                Console.WriteLine("The given xml Document has no face tags, can not find any triangles.");
                return null;
            }

            return threeDReferenceRepXmlElement.Descendants("{http://www.3ds.com/xsd/3DXML}Rep").Where(FlattenBagReps).Where(FacesWithoutPolyLod);
        }

        private static bool FlattenBagReps(XElement arg)
        {
            // Compares local names only, so a nested Rep child of any namespace makes the Rep a
            // container and excludes it.
            return arg.Elements().All(x => x.Name.LocalName != "Rep");
        }

        private static bool FacesWithoutPolyLod(XElement arg)
        {
            // Unlike the case-insensitive check in GetShell, this comparison with PolygonalLOD is
            // case-sensitive.
            return arg.Descendants("{http://www.3ds.com/xsd/3DXML}Faces").Any(x => x.Parent.Name.LocalName != "PolygonalLOD");
        }



        /// <summary>
        /// Uses the first Positions element directly under a VertexBuffer; the bag rep must have
        /// one, otherwise vertices stays null and reading its Value fails. Points are
        /// comma-separated with space-separated coordinates, parsed with InvariantCulture so '.' is
        /// the decimal mark in any locale.
        /// </summary>
        private static Vector3[] GetVerticesFromXml(XElement bagRep)
        {
            XElement vertices = null;
            foreach (var positions in bagRep.Descendants("{http://www.3ds.com/xsd/3DXML}Positions"))
            {
                if (positions.Parent.Name.LocalName == "VertexBuffer" && positions.Name.LocalName == "Positions")
                {
                    vertices = positions;
                    break;
                }
            }

            var tokens = vertices.Value.Split(',');
            var vector3S = new Vector3[tokens.Length];
            for (int i = 0; i < tokens.Length; i++)
            {
                var vertex = tokens[i].Trim().Split(' ');
                var x = float.Parse(vertex[0], CultureInfo.InvariantCulture);
                var y = float.Parse(vertex[1], CultureInfo.InvariantCulture);
                var z = float.Parse(vertex[2], CultureInfo.InvariantCulture);
                // Negating z mirrors the model along z, e.g. "1 2 3" becomes (1, 2, -3); the
                // triangle builders reverse vertex order to keep the winding.
                vector3S[i] = new Vector3(x, y, -z);
            }

            return vector3S;
        }

        /// <summary>
        /// Same format and z negation as the positions. Normals are index-aligned with the
        /// vertices, so the triangle builders read both arrays with the same index.
        /// </summary>
        private static Vector3[] GetNormalsFromXml(XElement bagRep)
        {
            XElement normals = null;
            foreach (var normal in bagRep.Descendants("{http://www.3ds.com/xsd/3DXML}Normals"))
            {
                if (normal.Parent.Name.LocalName == "VertexBuffer" && normal.Name.LocalName == "Normals")
                {
                    normals = normal;
                    break;
                }
            }

            var tokens = normals.Value.Split(',');
            var vector3S = new Vector3[tokens.Length];
            for (int i = 0; i < tokens.Length; i++)
            {
                tokens[i] = tokens[i].Trim();
                var vertex = tokens[i].Split(' ');
                var x = float.Parse(vertex[0], CultureInfo.InvariantCulture);
                var y = float.Parse(vertex[1], CultureInfo.InvariantCulture);
                var z = float.Parse(vertex[2], CultureInfo.InvariantCulture);
                vector3S[i] = new Vector3(x, y, -z);
            }
            
            if (vector3S.Length == 0)
            {
                throw new FormatException("No Positions where found in the given XML document. \r\n                    Please make sure the given document discribes a ReferenceRep in \r\n                     the tessellated format. The docment is holding the following context" + bagRep);
            }
            return vector3S;
        }

        /// <summary>
        /// Builds one UVs entry per TextureCoordinates element under a VertexBuffer, each needing a
        /// channel attribute. Returns null when there are none, which leaves every triangle's UV
        /// arrays null.
        /// </summary>
        private static UVs[] GetTextureCoordsFromXml(XElement bagRep)
        {
            List<XElement> textureCoordinates = new List<XElement>();
            foreach (var value in bagRep.Descendants("{http://www.3ds.com/xsd/3DXML}TextureCoordinates"))
            {
                if (value.Parent.Name.LocalName == "VertexBuffer" && value.Name.LocalName == "TextureCoordinates")
                {
                    textureCoordinates.Add(value);
                }
            }

            if (textureCoordinates.Count == 0)
                return null;

            UVs[] uvs = new UVs[textureCoordinates.Count];
            string[] tokens = null;
            string[] temp = null;
            float x;
            float y;
            for (int i = 0; i < textureCoordinates.Count; i++)
            {
                tokens = textureCoordinates[i].Value.Split(',');
                uvs[i] = new UVs() { channel = int.Parse(textureCoordinates[i].Attribute(XName.Get("channel")).Value), coords = new Vector2[tokens.Length] };
                for (int j = 0; j < tokens.Length; j++)
                {
                    tokens[j] = tokens[j].Trim();
                    temp = tokens[j].Split(' ');
                    //u is to the right and v is upwards
                    x = float.Parse(temp[0], System.Globalization.CultureInfo.InvariantCulture);
                    y = float.Parse(temp[1], System.Globalization.CultureInfo.InvariantCulture);
                    uvs[i].coords[j] = new Vector2(x, y);
                }
            }

            // A channel that differs from its array position is only reported on the console; the
            // array is returned in document order either way.
            bool needsReordering = false;
            for (int i = 0; i < uvs.Length; i++)
            {
                if (uvs[i].channel != i)
                {
                    needsReordering = true;
                    break;
                }
            }

            if (needsReordering)
            {
                Console.WriteLine("Need UV reordering");
            }

            return uvs;
        }
    }
}
