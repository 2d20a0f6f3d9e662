/*
 * Adds a lazy Chunk extension that splits any sequence into consecutive groups of up to chunksize
 * elements, e.g. five items with size 2 give [1,2], [3,4], [5].
 */
using System.Collections.Generic;
using System.Linq;
using ZALRAZO.CAD.Data;
using ZALRAZO.CAD.TDXML.Implementation;
using UnityEngine;

namespace ZALRAZO.CAD.TDXML.Parser
{
    public static class Extension
    {
        public static IEnumerable<IEnumerable<T>> Chunk<T>(this IEnumerable<T> source, int chunksize)
        {
            while (source.Any())
            {
                yield return source.Take(chunksize);
                source = source.Skip(chunksize);
            }
        }
    }
}
