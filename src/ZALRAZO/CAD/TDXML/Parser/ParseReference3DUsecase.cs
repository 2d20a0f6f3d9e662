/*
 * Builds a Reference3D from the integer id and the name attributes of one XML element.
 */
using System.Xml.Linq;
using ZALRAZO.CAD.TDXML.Implementation;

namespace ZALRAZO.CAD.TDXML.Parser
{
    internal sealed class ParseReference3DUsecase
    {
        #region methods

        public static Reference3D FromXDocument(XElement xElement)
        {
            // A missing attribute or a non-integer id makes this throw rather than return.
            int id = int.Parse(xElement.Attribute(XName.Get("id")).Value);
            string name = xElement.Attribute(XName.Get("name")).Value;

            return new Reference3D(id, name);
        }

        #endregion
    }
}
