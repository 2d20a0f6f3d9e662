/*
 * Writes tagged, numbered status lines to the console for progress, text, errors, results and
 * indentation. Each helper builds a line from a #TYPE# tag made by FormatType and fields joined by
 * '|', then hands it to Message. Message prefixes '#', a running counter and '|'. Text stores its
 * title so later TextMessage calls reuse it.
 */
namespace ZALRAZO.Unity.SystemProcess
{
    public static class Logging
    {
		public const char		PROGRESS_TAG = '#';
		public const char		PROGRESS_SEPARATOR = '|';
		private static string	textTitle;
		private static string	textMessage;
		private static readonly object	locker = new object();
		public delegate void	OnMessageDelegate(int id, string rawMessage);
		public static event		OnMessageDelegate	OnMessage;

		public enum Type
		{
			None,
			Progress,
			ProgressEnd,
			Text,
			Error,
			Action,
			Indent,
			Result,
			Info,
		}
		private static int		messageID = 0;

		/// <summary>
		/// Wraps the upper-cased enum name in '#', so Type.Result gives "#RESULT#".
		/// </summary>
		public static string FormatType(Type type)
		{
			return string.Format("{0}{1}{2}", PROGRESS_TAG, type.ToString().ToUpperInvariant(), PROGRESS_TAG);
		}

		public static	void Progress(string title, string message, float value)
		{
			// Example: title "Load", message "a" and value 0.5 give "#PROGRESS#|Load|a|0.5", with
			// the value formatted in the current culture, before Message adds its prefix.
			Message("{0}{1}{2}{1}{3}{1}{4}",
				FormatType(Type.Progress),
				PROGRESS_SEPARATOR,
				title,
				message,
				value);
		}
		public static	void ProgressDone(string title)
		{
			Message("{0}{1}{2}",
				FormatType(Type.ProgressEnd),
				PROGRESS_SEPARATOR,
				title
			);
		}

		static	void Indent()
		{
			Message("{0}{1}{2}", FormatType(Type.Indent), PROGRESS_SEPARATOR, "++");
		}
		static	void Unindent()
		{
			Message("{0}{1}{2}", FormatType(Type.Indent), PROGRESS_SEPARATOR, "--");
		}

		public static	void Result(string message)
		{
			Message("{0}{1}{2}",
				FormatType(Type.Result),
				PROGRESS_SEPARATOR,
				message
			);
		}

		public static	void Text(string title, string message)
		{
			textTitle = title;
			textMessage = message;

			Message("{0}{1}{2}{1}{3}",
				FormatType(Type.Text),
				PROGRESS_SEPARATOR,
				title,
				message
			);
		}

		/// <summary>
		/// Clears the stored message so the line ends with an empty fourth field.
		/// </summary>
		public static	void Text(string title)
		{
			textTitle = title;
			textMessage = string.Empty;

			Message("{0}{1}{2}{1}{3}",
				FormatType(Type.Text),
				PROGRESS_SEPARATOR,
				title,
				textMessage
			);
		}

		/// <summary>
		/// Uses the title from the last Text call; before any Text call, the title field is empty.
		/// </summary>
		public static	void TextMessage(string message, params object[] args)
		{
			Message("{0}{1}{2}{1}{3}",
				FormatType(Type.Text),
				PROGRESS_SEPARATOR,
				textTitle,
				string.Format(message, args)
			);
		}

		public static	void Error(string message)
		{
			Message("{0}{1}{2}",
				FormatType(Type.Error),
				PROGRESS_SEPARATOR,
				message
			);
		}
		public static	void Error(string message, params object[] args)
		{
			Message("{0}{1}{2}",
				FormatType(Type.Error),
				PROGRESS_SEPARATOR,
				string.Format(message, args)
				);
		}

		public static void Message(string message)
		{
			messageID ++;
		    // Example: when the counter becomes 3, "#RESULT#|ok" is printed as "#3|#RESULT#|ok".
		    string finalMessage = string.Format("{0}{1}|{2}", PROGRESS_TAG, messageID,message);
		    // The lock keeps console writes from threads that share this class one at a time.
		    lock (locker)
		    {
		        System.Console.WriteLine(finalMessage);
		    }
		        
		}
		public static	void Message(string message, params object[] args)
		{
			Logging.Message(string.Format(message, args));
		}
	}
}
