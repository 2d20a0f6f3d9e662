/*
 * Holds one log entry: the time and frame relative to the start of logging, the gap since the
 * previous entry, and every message recorded at that same time. Its NameAttribute titles become
 * the CSV column headers. The private message list produces no column of its own and is exposed
 * only through the joined name property.
 */
using System.Collections.Generic;
using ZALRAZO.Unity;

namespace ZALRAZO.Unity
{
    #region LogElement
    public class LogElement
    {
		private List<string> _messages;

        [NameAttribute("Temps")]
        public float time = 0.0f;

        [NameAttribute("Trame")]
        public int frame = 0;

        [NameAttribute("Temps écoulé depuis la dernière entrée")]
        public float subTime = 0.0f;

        /// <summary>
        /// Seeds the list with the first message. Later messages for the same time arrive through
        /// Add.
        /// </summary>
        public LogElement(float time, string message, float subTime, int frame)
		{
            this.time = time;
            this.frame = frame;
            this.subTime = subTime;
            _messages = new List<string>(10) { message };
        }

        [NameAttribute("Messages de cette étape")]
        public string name
        {
			// Joins the messages with " / ". For example, ["a", "b", "c"] gives "a / b / c".
			get 
			{
				string m = string.Empty;
				for(int i = 0; i < _messages.Count; i++)
				{
					if(i < _messages.Count - 1)
					{
						m = string.Format("{0}{1} / ", m, _messages[i]);
					}
					else
					{
						m = string.Format("{0}{1}", m, _messages[i]);
					}
				}
				return m;
			}
		}
		
		public void Add(string name)
		{
			_messages.Add(name);
		}
	}
	#endregion
}
