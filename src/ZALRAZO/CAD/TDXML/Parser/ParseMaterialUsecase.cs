/*
 * Builds the list of material references for a 3DXML archive. Each CATMatReference under the first
 * CATMaterialRef element is paired by position with a MaterialDomain, and that domain's associated
 * file is then loaded from the archive. ParseMaterials drives the loop and reports progress, while
 * ParseMaterialRepFile fills each material in place with colour, transparency and texture data
 * before it is added to the list.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using ZALRAZO.CAD.Data;
using ZALRAZO.CAD.TDXML.Implementation;
using ZALRAZO.Unity.SystemProcess;

namespace ZALRAZO.CAD.TDXML.Parser
{
    internal sealed class ParseMaterialUsecase
    {

        #region methods

        /// <summary>
        /// Returns an empty list when no CATMaterialRef element exists; otherwise it returns one
        /// entry per CATMatReference, even when that entry's rep file fails to load.
        /// </summary>
        public static List<CATMaterialReference> ParseMaterials(XDocument document, ThreeDXMLFile archive)
        {
            // prepare
            var matRep = document.RootDescendants("CATMaterialRef").FirstOrDefault();
            if (matRep == null) { Logging.Text("[ERROR] Unable to read the materials rep file"); return new List<CATMaterialReference>(); }

            var matReferences = matRep.Descendants(Namespaces._3dxml + "CATMatReference");
            var domainMatReferences = matRep.Descendants(Namespaces._3dxml + "MaterialDomain");
            // Count is held as a float so the progress ratio divides in floating point; with 5
            // references, progress runs 0, 0.25, 0.5, 0.75, 1.
            var count = (float) matReferences.Count();
            var materialRefList = new List<CATMaterialReference>((int) count);

            CATMaterialReference currentMat = null;
            var idx = 0;

            foreach (var xe in matReferences)
            {
                Logging.Progress("Processing materials", "Reading data", idx / (count - 1));

                currentMat = new CATMaterialReference();
                currentMat.rId = int.Parse(xe.Attribute(XName.Get("id")).Value);
                // Relies on the idx-th MaterialDomain describing the idx-th CATMatReference, since
                // the two sequences are matched only by position.
                currentMat.repFile = domainMatReferences.ElementAt(idx).Attribute(XName.Get("associatedFile")).Value;

                ParseMaterialRepFile(currentMat, archive);

                materialRefList.Add(currentMat);
                idx++;
            }

            Logging.ProgressDone("Processing materials");
            return materialRefList;
        }

        private static void ParseMaterialRepFile(CATMaterialReference currentMat, ThreeDXMLFile archive)
        {
            var materialDoc = archive.GetNextDocument(ParseUtility.CleanUpFileName(currentMat.repFile));
            if (materialDoc == null) { Logging.Text("[ERROR] Unable to load the file", currentMat.repFile); return; }

            // filter
            var featureElements = materialDoc.Root.Descendants(Namespaces.osm + "Feature");
            var attributeNodes = new List<XElement>();
            // Attributes from every Feature are flattened into one list, so a later Attr with the
            // same Name overwrites an earlier one.
            foreach (var featureElement in featureElements) attributeNodes.AddRange(featureElement.Descendants(Namespaces.osm + "Attr").ToList());

            for (int i = 0; i < attributeNodes.Count; i++)
            {
                string name = attributeNodes[i].Attribute(XName.Get("Name")).Value;

                switch (name)
                {
                    case "AmbientColor":
                        currentMat.ambientColor = ColorExtension.Parse(attributeNodes[i].Attribute(XName.Get("Value")).Value);
                        break;
                    case "Transparency":
                        // Transparency is inverted into opacity and parsed with the invariant
                        // culture, so a dot decimal works in any locale; 0.25 gives alpha 0.75.
                        currentMat.alpha = 1 - float.Parse(attributeNodes[i].Attribute(XName.Get("Value")).Value, CultureInfo.InvariantCulture);
                        break;
                    case "TextureImage":
                        string text = attributeNodes[i].Attribute(XName.Get("Value")).Value;
                        text = ParseUtility.CleanUpFileName(text);
                        // Keeps the integer after the first '#', so a cleaned value of the form
                        // name#12 yields image id 12.
                        currentMat.imageId = int.Parse(text.Split('#')[1]);
                        break;
                }
            }

            // Done after the loop so the alpha holds whether AmbientColor appeared before or after
            // Transparency.
            currentMat.ambientColor.a = currentMat.alpha;
        }

        #endregion
    }
}
