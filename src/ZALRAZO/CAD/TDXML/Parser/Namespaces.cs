/*
 * Holds two XML namespaces, _3dxml and osm, as static read-only values.
 */
using System.Xml.Linq;

namespace ZALRAZO.CAD.TDXML.Parser
{
	internal static class Namespaces
	{
		public static readonly XNamespace _3dxml = "http://www.3ds.com/xsd/3DXML";
		public static readonly XNamespace osm = "http://www.3ds.com/xsd/osm.xsd";
	}
}
