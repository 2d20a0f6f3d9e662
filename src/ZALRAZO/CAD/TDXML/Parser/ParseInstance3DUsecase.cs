using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using ZALRAZO.CAD.TDXML.Implementation;

namespace ZALRAZO.CAD.TDXML.Parser
{
	internal sealed class ParseInstance3DUsecase
	{
		/// <summary>
		/// id and name are required; IsAggregatedBy and IsInstanceOf link the instance to its
		/// parent and to its Reference3D, and RelativeMatrix (12 numbers) places it.
		/// </summary>
		public static Instance3D FromXDocument(XElement xElement)
		{
			var instance = new Instance3D(int.Parse(xElement.Attribute(XName.Get("id")).Value), xElement.Attribute(XName.Get("name")).Value)
			{
				aggregatedBy = ParseUtility.ValueOfDescendant(xElement, "IsAggregatedBy", int.Parse, -1),
				instanceOf = ParseUtility.ValueOfDescendant(xElement, "IsInstanceOf", int.Parse, 0),
			};

			var matrix = ParseUtility.ValueOfDescendant(xElement, "RelativeMatrix",
				v => v.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries).Select(f => float.Parse(f, CultureInfo.InvariantCulture)).ToArray(), null);
			if (matrix != null && matrix.Length == 12)
			{
				instance.SetPosRot(matrix);
			}
			return instance;
		}
	}
}
