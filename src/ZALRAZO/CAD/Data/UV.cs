/*
 * UVs holds a whole coordinate array for one channel, while UV pairs a single coordinate with its
 * channel number.
 */
using UnityEngine;

namespace ZALRAZO.CAD.Data
{
	internal sealed class UVs
	{
        public int channel = 0;
		public Vector2[] coords;
	}

    internal class UV
    {
        public Vector2 position;
        public int channel = 0;

        public UV(Vector2 p, int c)
        {
            position = p;
            channel = c;
        }
    }
}
