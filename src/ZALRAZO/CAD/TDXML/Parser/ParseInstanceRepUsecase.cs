/*
 * Builds an InstanceRep from an XML element, reading its IsAggregatedBy and IsInstanceOf
 * descendants as integers, with 0 passed as the fallback value.
 */
using System.Xml.Linq;
using ZALRAZO.CAD.TDXML.Implementation;
using ZALRAZO.Extensions;
using JetBrains.Annotations;

namespace ZALRAZO.CAD.TDXML.Parser
{
	sealed class ParseInstanceRepUsecase
	{
		public static InstanceRep FromXDocument(XElement xElement)
		{
			var representation = new InstanceRep
			{
				aggregatedBy = ParseUtility.ValueOfDescendant(xElement, "IsAggregatedBy",  int.Parse, 0),
				instanceOf = ParseUtility.ValueOfDescendant(xElement, "IsInstanceOf",  int.Parse, 0),
			};
			return representation;
		}
	}
}
