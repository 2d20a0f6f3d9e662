using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using ZALRAZO.CAD.Data;
using ZALRAZO.CAD.TDXML.Implementation;
using ZALRAZO.Unity.SystemProcess;
using JetBrains.Annotations;
using ZALRAZO.Extensions;
using System.Xml.Linq;

namespace ZALRAZO.CAD.TDXML.Parser
{
	sealed class ParseImageUsecase
	{
		public static List<CATRepresentationImage> ParseImages(XDocument document, ThreeDXMLFile archive)
		{
			var root = ParseUtility.RootDescendants(document, "CATRepImage").FirstOrDefault();

			if(root == null)
			{
				Logging.Text("[ERROR] Unable to read the images rep file");
				return new List<CATRepresentationImage>();
			}

			var descendants = root.Descendants(XName.Get("CATRepresentationImage", @"http://www.3ds.com/xsd/3DXML"));
			var count = (float)descendants.Count();
			var images = new List<CATRepresentationImage>((int)count);
			CATRepresentationImage currentImage = null;
			int i = 0;
			foreach(var instance in descendants)
			{
				Logging.Progress("Processing images", "Reading data", i / (count - 1));

				currentImage = new CATRepresentationImage();
				currentImage.id = int.Parse(instance.Attribute(XName.Get("id")).Value);
				currentImage.format = instance.Attribute(XName.Get("format")).Value;
				currentImage.repFile = instance.Attribute(XName.Get("associatedFile")).Value;

				foreach(var primaryFileName in instance.Descendants(XName.Get("V_PrimaryFileName", @"http://www.3ds.com/xsd/3DXML")))
				{
					currentImage.name = primaryFileName.Value;
				}

				ParseBuffer(currentImage, archive);

				images.Add(currentImage);
				++i;
			}
#if !UNITY_WEBPLAYER || UNITY_EDITOR
			Logging.ProgressDone("Processing images");
#endif
			return images;
		}

		static void ParseBuffer(CATRepresentationImage currentImage, ThreeDXMLFile archive)
		{
			var stream = archive.GetStream(ParseUtility.CleanUpFileName(currentImage.repFile));
			if(stream==null)
			{
				Logging.Text("[ERROR] Unable to load the stream", currentImage.repFile);
				return;
			}
			currentImage.buffer = ReadAllBytes(stream);
		}

		public static byte[] ReadAllBytes(Stream source)
		{
			var initialPosition = source.Position;
			source.Position = 0;

			try
			{
				byte[] readBuffer = new byte[4096];

				int total = 0;
				int bytesRead;

				while((bytesRead = source.Read(readBuffer, total, readBuffer.Length - total)) > 0)
				{
					total += bytesRead;

					if(total == readBuffer.Length)
					{
						int nextByte = source.ReadByte();
						if(nextByte != -1)
						{
							byte[] temp = new byte[readBuffer.Length * 2];
							Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
							Buffer.SetByte(temp, total, (byte)nextByte);
							readBuffer = temp;
							total++;
						}
					}
				}

				byte[] buffer = readBuffer;
				if(readBuffer.Length != total)
				{
					buffer = new byte[total];
					Buffer.BlockCopy(readBuffer, 0, buffer, 0, total);
				}

				return buffer;
			}
			finally
			{
				source.Position = initialPosition;
			}
		}
	}
}
