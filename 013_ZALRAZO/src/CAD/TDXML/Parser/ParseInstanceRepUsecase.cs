using System.Xml.Linq;
using ZALRAZO.CAD.TDXML.Implementation;

namespace ZALRAZO.CAD.TDXML.Parser {
	internal sealed class ParseInstanceRepUsecase {
		/// <summary>
		/// Read an InstanceRep element to create a <see cref="InstanceRep"/>
		/// </summary>
		/// <param name="xElement">The XML file that contain the InstanceRep element.</param>
		public static InstanceRep FromXDocument(XElement xElement) {
			// Both links are read as integer ids; int.Parse throws if a value is not a plain
			// integer.
			return new InstanceRep() {
				aggregatedBy = xElement.ValueOfDescendant("IsAggregatedBy", int.Parse),
				instanceOf = xElement.ValueOfDescendant("IsInstanceOf", int.Parse)
			};
		}
	}
}
