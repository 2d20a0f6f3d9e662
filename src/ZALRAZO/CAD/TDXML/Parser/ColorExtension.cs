/*
 * Turns 3DXML colour text into Unity Colors, either from one bracketed list or from four separate
 * component strings, parsed with the invariant culture.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace ZALRAZO.CAD.TDXML.Parser
{
	internal static class ColorExtension
	{
		/// <summary>
		/// A list of 3 or 4 components such as "[0.2,0.4,0.6]"; alpha is 1 when absent.
		/// </summary>
		public static Color Parse(string value)
		{
			// Brackets, commas, spaces and semicolons all separate numbers, so "[1, 0.5;0]" gives
			// 1, 0.5, 0 and alpha 1; fewer than three numbers throws.
			var components = value.Split(new[] { '[', ']', ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(c => float.Parse(c, CultureInfo.InvariantCulture)).ToArray();
			return new Color(components[0], components[1], components[2], components.Length > 3 ? components[3] : 1f);
		}

		public static Color Parse(string red, string green, string blue, string alpha)
		{
			return new Color(float.Parse(red, CultureInfo.InvariantCulture), float.Parse(green, CultureInfo.InvariantCulture),
				float.Parse(blue, CultureInfo.InvariantCulture), float.Parse(alpha, CultureInfo.InvariantCulture));
		}
	}
}
