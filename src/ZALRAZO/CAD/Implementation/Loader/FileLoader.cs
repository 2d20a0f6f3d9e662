/*
 * Wraps an open FileStream, exposes it through a read-only property and closes it on Close.
 */
using System.IO;
namespace ZALRAZO.CAD.Implementation.Loader
{
	public sealed class FileLoader
	{
		private FileStream _fileStream;

		public FileStream fileStream { get { return _fileStream; } }

		public FileLoader(FileStream stream)
		{
			_fileStream = stream;
		}

		public void Close()
		{
			_fileStream.Close();
		}
	}
}
