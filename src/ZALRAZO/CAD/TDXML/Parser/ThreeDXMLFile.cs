using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Ionic.Zip;

namespace ZALRAZO.CAD.TDXML.Parser
{
	/// <summary>
	/// The .3dxml archive (a zip of XML documents and images), read whole into memory. Entry names
	/// are matched without case.
	/// </summary>
	internal sealed class ThreeDXMLFile
	{
		private const string MANIFEST = "Manifest.xml";
		private const string IMAGES = "CATRepImage.3dxml";
		private const string MATERIALS = "CATMaterialRef.3dxml";

		private readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();

		public static ThreeDXMLFile Create(Stream stream)
		{
			var file = new ThreeDXMLFile();
			using (var zip = ZipFile.Read(stream))
			{
				foreach (var entry in zip)
				{
					if (entry.IsDirectory)
					{
						continue;
					}
					using (var memory = new MemoryStream())
					{
						entry.Extract(memory);
						file.entries[Path.GetFileName(entry.FileName).ToLowerInvariant()] = memory.ToArray();
					}
				}
			}
			return file;
		}

		/// <summary>
		/// Null when the archive has no such entry.
		/// </summary>
		public MemoryStream GetStream(string name)
		{
			byte[] data;
			return entries.TryGetValue(name.ToLowerInvariant(), out data) ? new MemoryStream(data, false) : null;
		}

		public XDocument GetNextDocument(string name)
		{
			var stream = GetStream(name);
			return stream == null ? null : XDocument.Load(stream);
		}

		public XDocument GetManifest()
		{
			return GetNextDocument(MANIFEST);
		}

		public XDocument GetImages()
		{
			return GetNextDocument(IMAGES);
		}

		public XDocument GetMaterials()
		{
			return GetNextDocument(MATERIALS);
		}
	}
}
