/*
 * Wraps any Stream the same way; Close closes the caller's stream too.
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
