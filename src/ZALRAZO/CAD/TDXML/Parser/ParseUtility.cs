/*
 * Reads 3DXML metadata: the model name and header fields of an XDocument, and the manifest, image
 * and material documents of a ThreeDXMLFile. Each Read method follows a non-empty Root element to
 * the document it names, after CleanUpFileName strips any prefix ending in a colon.
 * RootDescendants and ValueOfDescendant search parsed documents, the first within the 3DXML
 * namespace and the second by local name only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using ZALRAZO.CAD.TDXML.Implementation;

namespace ZALRAZO.CAD.TDXML.Parser
{
	internal static class ParseUtility
	{
		public static string GetName(XDocument data)
		{
			XmlNamespaceManager nsmanger = new XmlNamespaceManager(new NameTable());
			nsmanger.AddNamespace("3dxml", "http://www.3ds.com/xsd/3DXML");
			// Selects the Model_3dxml child of the document node in the 3DXML namespace; if it is
			// absent, xelement is null and reading Value throws.
			XElement xelement = data.XPathSelectElement("3dxml:Model_3dxml", nsmanger);
			return xelement.Value;
		}

		public static Header GetHeader(XDocument xmlDocument)
		{
			XmlNamespaceManager nsmanger = new XmlNamespaceManager(new NameTable());
			nsmanger.AddNamespace("3dxml", "http://www.3ds.com/xsd/3DXML");
			Header result = new Header();
			XElement headerElement = xmlDocument.Root.Element("{http://www.3ds.com/xsd/3DXML}Header");
			if (headerElement == null)
			{
				throw new ArgumentException("The given XML file seems to hold no header information.\r\n                                              Please make sure that you are using the correct XDocument.");
			}
			// Header children with unknown names are skipped; name matching ignores case through
			// ToLower.
			XElement[] array = headerElement.Elements().ToArray<XElement>();
			for (int i = 0; i < array.Length; i++)
			{
				switch (array[i].Name.LocalName.ToLower())
				{
				case "author":
					result.author = array[i].Value;
					break;
				case "created":
					try
					{
						// Although the switch ignores case, the date is parsed only when the
						// element is spelled exactly Created. A bad date is logged and leaves
						// created at its default.
						if (array[i].Name.LocalName == "Created")
						{
							result.created = DateTime.Parse(array[i].Value);
						}
					}
					catch (FormatException ex)
					{
						Console.Error.WriteLine("Was not able to translate the creation date {0} into a valid DateTime. Please check if the creation date is valid.\r\n[EX:{1}]", array[i].Value, ex);
					}
					break;
				case "schema":
					result.schema = array[i].Value;
					break;
				case "schemaversion":
					result.schema = array[i].Value;
					break;
				case "title":
					result.name = array[i].Value;
					break;
				}
			}
			return result;
		}

		public static XDocument ReadManifest(ThreeDXMLFile archive)
		{
			XDocument result = archive.GetManifest();
			// Root is looked up without a namespace; if it is missing or empty, the manifest
			// itself is returned.
			XElement xelement = result.Root.Element("Root");
			if (xelement != null)
			{
				if (!xelement.IsEmpty)
				{
					result = archive.GetNextDocument(ParseUtility.CleanUpFileName(xelement.Value));
				}
			}
			return result;
		}

		public static XDocument ReadImages(ThreeDXMLFile archive)
		{
			XDocument images = archive.GetImages();
			XDocument result;
			// When GetImages returns null, so does this method.
			if (images == null)
			{
				result = null;
			}
			else
			{
				XElement xelement = images.Root.Element("Root");
				if (xelement != null)
				{
					if (!xelement.IsEmpty)
					{
						images = archive.GetNextDocument(ParseUtility.CleanUpFileName(xelement.Value));
					}
				}
				result = images;
			}
			return result;
		}

		public static XDocument ReadMaterials(ThreeDXMLFile archive)
		{
			XDocument materials = archive.GetMaterials();
			XDocument result;
			if (materials == null)
			{
				result = null;
			}
			else
			{
				XElement xelement = materials.Root.Element("Root");
				if (xelement != null)
				{
					if (!xelement.IsEmpty)
					{
						materials = archive.GetNextDocument(ParseUtility.CleanUpFileName(xelement.Value));
					}
				}
				result = materials;
			}
			return result;
		}

		/// <summary>
		/// Keeps only the text after the last colon. "a:b:Part.3drep" gives "Part.3drep", and a
		/// name with no colon is returned unchanged.
		/// </summary>
		public static string CleanUpFileName(string filename)
		{
			return filename.Split(new char[]
			{
				':'
			}).Last<string>();
		}

		public static IEnumerable<XElement> RootDescendants(this XDocument document, string name)
		{
			// Matches the given local name only in the 3DXML namespace, at any depth below the
			// root.
			return document.Root.Descendants(XName.Get(name, "http://www.3ds.com/xsd/3DXML"));
		}

		public static T ValueOfDescendant<T>(XElement xElement, string name, Func<string, T> mapping, T defaultValue)
		{
			// Matches on local name only, so any namespace is accepted, and takes the first match
			// in document order below xElement.
			XElement xelement = xElement.Descendants().FirstOrDefault((XElement x) => x.Name.LocalName == name);
			T result;
			if (xelement == null)
			{
				result = defaultValue;
			}
			else
			{
				// With name "Id", mapping int.Parse and default -1, an element containing 7 gives
				// 7, and no such element gives -1 without calling mapping.
				result = mapping(xelement.Value);
			}
			return result;
		}
	}
}
