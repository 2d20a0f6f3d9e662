/*
 * Turns progress, text and error reports into single lines on standard output. Each public call
 * builds a "#TYPE#|field|…" string and passes it to Message. Message puts "#<running id>|" in
 * front and writes the line while holding a lock. Text remembers the latest title so that later
 * TextMessage calls can reuse it.
 */
using System;

namespace ZALRAZO.Unity.SystemProcess
{
	/// <summary>
	/// Handles logging of progress, text and error messages.
	/// Even if one system - Standalone - is in another project,
	/// we can always pipe the output through this logging.
	/// </summary>
	public static class Logging
	{
		/// <summary>
		/// The tag both wraps the type name and starts every emitted line, so a reader can split
		/// the text on '#' and '|'.
		/// </summary>
		public const char PROGRESS_TAG = '#';
		public const char PROGRESS_SEPARATOR = '|';
		public delegate void OnMessageDelegate (int id, string rawMessage);

		public static event OnMessageDelegate OnMessage;

		public enum Type
		{
			None,
			Progress,
			ProgressEnd,
			Text,
			Error,
			Action,
			Indent
		}
		
		/// <summary>
		/// Upper-cases the enum name between two tags, so Type.ProgressEnd becomes "#PROGRESSEND#".
		/// </summary>
		public static string FormatType (Logging.Type type)
		{
			return string.Format ("{0}{1}{2}", PROGRESS_TAG, type.ToString ().ToUpperInvariant (), PROGRESS_TAG);
		}

		/// <summary>
		/// Example: if this is the first message, Progress("Load", "mesh", 0.5f) prints
		/// "#1|#PROGRESS#|Load|mesh|0.5". The value is formatted with the current culture.
		/// </summary>
		public static void Progress (string title, string message, float value)
		{
			Message ("{0}|{1}|{2}|{3}", FormatType (Type.Progress), title, message, value);
		}

		public static void ProgressDone (string title)
		{
            Message("{0}|{1}", FormatType(Type.ProgressEnd), title);
		}

        private static void Indent()
        {
            Message("{0}|{1}", FormatType(Type.Indent), "++");
        }

        private static void Unindent()
        {
            Message("{0}|{1}", FormatType(Type.Indent), "--");
        }

        /// <summary>
        /// Holds the title from the last Text call. If Text has not been called yet, the title is
        /// null and string.Format writes it as an empty field.
        /// </summary>
        static string textTitle, textMessage;
        public static void Text(string title, string message)
        {
            textTitle = title;
            textMessage = message;
            Message("{0}|{1}|{2}", FormatType(Type.Text), title, message);
        }

        public static void Text(string title)
        {
            textTitle = title;
            textMessage = string.Empty;
            Message("{0}|{1}|{2}", FormatType(Type.Text), title, textMessage);
        }

        /// <summary>
        /// The message goes through string.Format, so literal braces must be doubled and the
        /// arguments must match the placeholders.
        /// </summary>
        public static void TextMessage(string message, params object[] args)
        {
            Message("{0}|{1}|{2}", FormatType(Type.Text), textTitle, string.Format(message, args));
        }

        public static void Error(string message)
        {
            Message("{0}|{1}", FormatType(Type.Error), message);
        }

        /// <summary>
        /// Error(string) with no arguments takes the overload above, which does no format parsing.
        /// </summary>
        public static void Error(string message, params object[] args)
        {
            Message("{0}|{1}", FormatType(Type.Error), string.Format(message, args));
        }
		static readonly object locker = new object ();
		/// <summary>
		/// Counts every line written since the process started, beginning at 1.
		/// </summary>
		static int messageID = 0;

		/// <summary>
		/// The text is written as given, without format parsing; only the params overload below
		/// formats.
		/// </summary>
		public static void Message (string message)
		{
			messageID++;
			string res_ = string.Format ("{0}{1}|{2}", PROGRESS_TAG, messageID, message);
			lock (locker) {
				Console.WriteLine (res_);
			}
		}

		public static void Message (string message, params object[] args)
		{
            Message(string.Format(message, args));
		}
	}

}
