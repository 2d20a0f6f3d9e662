using System;

namespace ZALRAZO.Unity.Serialization
{
	/// <summary>
	/// version lets a reader detect files written in an older layout.
	/// </summary>
	[Serializable]
	public struct SerializationHeader
	{
		public		string	headerType;
		public		int		version;
	}
}
