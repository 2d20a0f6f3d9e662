/*
 * Serializable exception that passes its message straight to System.Exception.
 */
using System;
namespace ZALRAZO.TDXML.Exception
{
	[Serializable]
	internal sealed class FormatNotSupportedException : System.Exception
	{
		public FormatNotSupportedException(string msg)
		    : base(msg)
		{
		}
	}
}
