/*
 * Holds a stream for later reading and closes it on request; the stream is exposed through a
 * read-only property.
 */
using System.IO;

namespace ZALRAZO.CAD.Implementation.Loader
{
    public sealed class StreamLoader 
    {
        private Stream _stream;
        public Stream stream { get { return _stream; } }

        public StreamLoader(Stream stream)
        {
            _stream = stream;
        }


        public void Close()
        {
            _stream.Close();
        }

    }
}
