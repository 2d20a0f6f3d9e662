using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using ZALRAZO.CAD.Data;
using ZALRAZO.CAD.TDXML.Implementation;
using ZALRAZO.Unity.SystemProcess;

namespace ZALRAZO.CAD.TDXML.Parser {
	internal sealed class ParseMaterialUsecase {

		#region Parse Material

		/// <summary>
		/// This function read a material reference file to create a List of <see cref="CATMaterialReference"/>.
		/// </summary>
		/// <param name="document">The XML file that contains the Material Reference data </param>
		/// <param name="archive">The archive that contains the files to reads.</param>
		/// <returns>A List of <see cref="CATMaterialReference"/>.</returns>
		/// <exception cref="ArgumentException">The document cannot be read.</exception>
		/// <exception cref="ArgumentNullException">A parameter is null.</exception>
		/// <exception cref="FileNotFoundException">A file that should be in the archive was not found.</exception>
		/// <exception cref="DirectoryNotFoundException">A file that should be in the archive was not found.</exception>
		public static List<CATMaterialReference> ParseMaterials(XDocument document, ThreeDXMLFile archive) {
			//We filter pour ne prendre que les repertoir racines.
			XElement tempRootElement = document.RootDescendants("CATMaterialRef").FirstOrDefault();
			if (tempRootElement == null) Logging.Text("[ERROR] Unable to read the materials rep file");

			// References and domains are paired by position: the i-th CATMatReference takes its
			// rep file from the i-th MaterialDomain.
			IEnumerable<XElement> listOfMaterialReference = tempRootElement.Descendants("{http://www.3ds.com/xsd/3DXML}CATMatReference");
			IEnumerable<XElement> listOfMaterialDomain = tempRootElement.Descendants("{http://www.3ds.com/xsd/3DXML}MaterialDomain");

			// Kept as float so i / (count - 1) divides in floating point: with 5 materials,
			// progress runs 0, 0.25, 0.5, 0.75, 1.
			float count = listOfMaterialReference.Count();
			var catMaterialReferenceList = new List<CATMaterialReference>((int) count);
			CATMaterialReference currentMat = null;
			int i = 0;
			foreach (XElement materialReference in listOfMaterialReference) {

				// A single material would divide by zero here, so it reports 1 directly.
				Logging.Progress("Processing materials", "Reading data", count > 1 ? i / (count - 1) : 1f);

				currentMat = new CATMaterialReference {
					rId = int.Parse(materialReference.Attribute(XName.Get("id")).Value),
					repFile = listOfMaterialDomain.ElementAt(i).Attribute(XName.Get("associatedFile")).Value,
				};

				ParseMaterialRepFile(currentMat, archive);
				catMaterialReferenceList.Add(currentMat);
				i++;
			}

			Logging.ProgressDone("Processing materials");
			return catMaterialReferenceList;
		}

		/// <summary>
		/// This function fill the information of a <see cref="CATMaterialReference"/>
		/// </summary>
		/// <param name="currentMat">An non null <see cref="CATMaterialReference"/> path</param>
		/// <param name="archive">The archive that contains the files to reads.</param>
		/// <exception cref="ArgumentException">The document cannot be read.</exception>
		/// <exception cref="ArgumentNullException">A parameter is null.</exception>
		/// <exception cref="FileNotFoundException">A file that should be in the archive was not found.</exception>
		/// <exception cref="DirectoryNotFoundException">A file that should be in the archive was not found.</exception>
		private static void ParseMaterialRepFile(CATMaterialReference currentMat, ThreeDXMLFile archive) {

			var xDocument = archive.GetNextDocument(currentMat.repFile.CleanUpFileName());
			if (xDocument == null) Logging.Text("[ERROR] Unable to load the file", currentMat.repFile);

			IEnumerable<XElement> xDescendantFeature = xDocument.Root.Descendants("{http://www.3ds.com/xsd/osm.xsd}Feature");

			var descendantsOfFeature = new List<XElement>();
			foreach (XElement element in xDescendantFeature) {
				// Attributes of every Feature are gathered in document order, so a later attribute
				// with the same name overrides an earlier one below.
				descendantsOfFeature.AddRange(element.Descendants("{http://www.3ds.com/xsd/osm.xsd}Attr").ToList());
			}

			for (var i = 0; i < descendantsOfFeature.Count; i++) {
				switch (descendantsOfFeature[i].Attribute(XName.Get("Name")).Value) {
					case "AmbientColor":
						currentMat.ambientColor = descendantsOfFeature[i].Attribute(XName.Get("Value")).Value.Parse();
						break;
					case "Transparency":
						// Transparency is inverted into opacity and parsed with the invariant
						// culture so the decimal point does not depend on locale: 0.25 gives alpha
						// 0.75.
						currentMat.alpha = 1f - float.Parse(descendantsOfFeature[i].Attribute(XName.Get("Value")).Value, CultureInfo.InvariantCulture);
						break;
					case "TextureImage":
						var value = descendantsOfFeature[i].Attribute(XName.Get("Value")).Value;
						value = value.CleanUpFileName();
						// The image id is the integer text between the first and second '#'; for
						// "x#12" it is 12.
						currentMat.imageId = int.Parse(value.Split('#')[1]);
						break;
				}
			}
			// Set after the loop so the alpha holds whatever order AmbientColor and Transparency
			// appear in.
			currentMat.ambientColor.a = currentMat.alpha;

		}

		#endregion
	}
}
