using System.Xml.Linq;
using ZALRAZO.CAD.TDXML.Implementation;

namespace ZALRAZO.CAD.TDXML.Parser {

	internal sealed class ParseReference3DUsecase {
		/// <summary>
		/// Read an Representation element to create a <see cref="Reference3D"/>
		/// </summary>
		/// <param name="xElement">The XML file that contain the representation element.</param>
		public static Reference3D FromXDocument(XElement xElement) {

			// Both id and name attributes are required; a missing one gives a null attribute and
			// .Value throws.
			int rId = int.Parse(xElement.Attribute(XName.Get("id")).Value);
			string name = xElement.Attribute(XName.Get("name")).Value;
			return new Reference3D(rId, name);
		}
	}
}
