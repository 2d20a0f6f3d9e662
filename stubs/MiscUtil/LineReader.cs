// Stand-in for MiscUtil (Jon Skeet's MiscUtil.IO.LineReader): the lines of a text source, read lazily.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace MiscUtil.IO
{
	public sealed class LineReader : IEnumerable<string>
	{
		readonly Func<TextReader> dataSource;

		public LineReader(Func<TextReader> dataSource)
		{
			this.dataSource = dataSource;
		}

		public IEnumerator<string> GetEnumerator()
		{
			using (TextReader reader = dataSource())
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					yield return line;
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
