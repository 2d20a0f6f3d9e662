namespace ZALRAZO.Unity.XR.Highlight
{
	/// <summary>
	/// Highlight colours. Highlighter has one preset per colour from Clear to deepSkyBlue; the
	/// other names, which devices and targets give as their highlight colour, are aliases of a
	/// preset (with no preset they would highlight in black).
	/// </summary>
	public enum Color
	{
		Clear,
		Red,
		Orange,
		Yellow,
		Green,
		Blue,
		Pink,
		Violet,
		Deepred,
		Deeporange,
		Deepyellow,
		Deepgreen,
		Deepblue,
		Deepindigo,
		Deepviolet,
		Deeppink,
		White,
		cyan,
		magenta,
		deepSkyBlue,

		/// <summary>
		/// Target under a pointing device.
		/// </summary>
		Selected = Yellow,
		Primary = Selected,
		Default = Selected,
		/// <summary>
		/// Target under a handler device (DeviceHandler).
		/// </summary>
		HandlerReady = Orange,
		Highlight = Green,
		Hover = Deepyellow,
		GREEN = Green,
		white = White,
		red = Red,
		yellow = Yellow,
		blue = Blue,
		/// <summary>
		/// Target of the colour picker.
		/// </summary>
		colorPicker = Violet,
	}
}
