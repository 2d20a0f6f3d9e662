/*
 * Reads the image representations of a 3DXML document. It takes the first CATRepImage element and,
 * for each CATRepresentationImage under it, builds a CATRepresentationImage with its id, format,
 * associated file and primary file name. It then loads that file's bytes from the archive.
 * ReadAllBytes copies a whole stream into an exactly sized array while leaving the stream's
 * position unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ZALRAZO.CAD.Data;
using ZALRAZO.CAD.TDXML.Implementation;
using ZALRAZO.Unity.SystemProcess;

namespace ZALRAZO.CAD.TDXML.Parser
{
    internal sealed class ParseImageUsecase
    {
        public static List<CATRepresentationImage> ParseImages(XDocument document, ThreeDXMLFile archive)
        {
            XElement repImage = document.RootDescendants("CATRepImage").FirstOrDefault();
            if (repImage == null)
            {
                Logging.Text("[ERROR] Unable to read the images rep file");
            }

            // Element names carry the 3DXML XML namespace, so the lookup uses the fully qualified
            // form.
            IEnumerable<XElement> nodes = repImage.Descendants("{http://www.3ds.com/xsd/3DXML}CATRepresentationImage");

            var count = nodes.Count();
            var representations = new List<CATRepresentationImage>(count);

            CATRepresentationImage current = null;
            var currentIndex = 0f;
            foreach (var node in nodes)
            {
                // Example: 3 nodes report 0, 0.5 and 1.
                Logging.Progress("Processing images", "Reading data", currentIndex / (count - 1));

                current = new CATRepresentationImage();
                // The id, format and associatedFile attributes are read directly, and id must
                // parse as an integer.
                current.id = Int32.Parse(node.Attribute(XName.Get("id")).Value);
                current.format = node.Attribute(XName.Get("format")).Value;
                current.repFile = node.Attribute(XName.Get("associatedFile")).Value;
                // If several V_PrimaryFileName elements exist, the last one wins; with none, name
                // is left unset.
                foreach (var descendant in node.Descendants("{http://www.3ds.com/xsd/3DXML}V_PrimaryFileName")) { current.name = descendant.Value; }

                ParseBuffer(current, archive);

                representations.Add(current);
                currentIndex++;
            }
            Logging.ProgressDone("Processing images");

            return representations;
        }

        private static void ParseBuffer(CATRepresentationImage currentImage, ThreeDXMLFile archive)
        {
            // The associated file name is passed through CleanUpFileName before the archive
            // lookup.
            MemoryStream memoryStream = archive.GetStream(currentImage.repFile.CleanUpFileName());
            if (memoryStream == null)
            {
                Logging.Text("[ERROR] Unable to load the stream", currentImage.repFile);
            }
            currentImage.buffer = ReadAllBytes(memoryStream);
        }

        /// <summary>
        /// Reads from position 0 regardless of the current position, which the finally block
        /// restores, so the stream must support seeking.
        /// </summary>
        public static byte[] ReadAllBytes(Stream source)
        {
            long originalPosition = source.Position;
            source.Position = 0L;

            try
            {
                byte[] readBuffer = new byte[4096];

                int totalBytesRead = 0;
                int bytesRead;

                while ((bytesRead = source.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;

                    // When the buffer is exactly full, one probe byte tells end-of-stream apart
                    // from more data. If data remains, the buffer doubles and the probe byte is
                    // kept. Example: 5000 bytes fill 4096, the probe grows the buffer to 8192 with
                    // 4097 read, and the rest brings the total to 5000.
                    if (totalBytesRead == readBuffer.Length)
                    {
                        int nextByte = source.ReadByte();
                        if (nextByte != -1)
                        {
                            byte[] temp = new byte[readBuffer.Length * 2];
                            Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                            Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                            readBuffer = temp;
                            totalBytesRead++;
                        }
                    }
                }

                byte[] buffer = readBuffer;
                // Trims the oversized buffer; a stream of exactly 4096 bytes returns the read
                // buffer itself.
                if (readBuffer.Length != totalBytesRead)
                {
                    buffer = new byte[totalBytesRead];
                    Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
                }
                return buffer;
            }
            finally
            {
                source.Position = originalPosition;
            }
        }
    }
}
