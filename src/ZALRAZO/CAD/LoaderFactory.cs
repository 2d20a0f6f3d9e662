/*
 * Builds loaders either from a path, opened with FileMode.Open so a missing file throws, or from a
 * stream the caller already holds.
 */
using System.IO;
using ZALRAZO.CAD.Implementation.Loader;
namespace ZALRAZO.CAD
{
	public static class LoaderFactory
	{
		public static FileLoader CreateFileLoader(string fileName)
		{
			return new FileLoader(new FileStream(fileName, FileMode.Open));
		}

		public static StreamLoader CreateStreamLoader(Stream stream)
		{
			return new StreamLoader(stream);
		}
	}
}
