/*
 * Defines the vocabulary of the notification system: delay codes that choose when a queued message
 * is delivered, and string message names that senders and listeners compare. It also defines a
 * Data record carrying one dispatch with an increasing id, and Combine, which joins parts into a
 * dotted identifier. Zero and the negative codes name frame-based delivery points, while the
 * enum's Time member stands for any positive millisecond delay; NotifyManager maps a delay
 * argument onto these values. Data ids come from a static counter that only the Data constructor
 * advances and Reset puts back to zero, so ids are unique only between resets.
 */
using System;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public static class Message
    {
        #region Notification constants

		/// <summary>
		/// Delay codes for the delayed send: zero delivers at once, and the negatives pick an
		/// update phase; any positive delay is read as milliseconds instead.
		/// </summary>
		public const int IMMEDIATE = 0;
		public const int NEXT_UPDATE = -1;
		public const int LATE_UPDATE = -2;
		public const int NEXT_LATE_UPDATE = -3;

        /// <summary>
        /// The enum reuses the delay codes, so a negative delay maps to the member with the same
        /// value; Time = 1 marks any positive delay, whose due time is held separately in
        /// Data.time.
        /// </summary>
        public enum Type : int {
            Immediate = IMMEDIATE,
            NextUpdate = NEXT_UPDATE,
            LateUpdate = LATE_UPDATE,
            NextLateUpdate = NEXT_LATE_UPDATE,

            Time = 1
        }

        /// <summary>
        /// Signature every listener receives for every message; listeners filter by comparing the
        /// message string, and parameters may be empty.
        /// </summary>
        public delegate void OnMessageDelegate(MonoBehaviour sender, string message, params object[] parameters);

        // No2Engine notifications

        public const string USER_CHANGE = "user_change";

        public const string USER_IN_RANGE = "user_in_range";
        public const string USER_OUT_OF_RANGE = "user_out_of_range";

        public const string ACTIVE_USER_CHANGE = "active_user_change";
        public const string ASSIST_USER_CHANGE = "assist_user_change";

        public const string ASSIST_VIEW_STATE_CHANGE = "assist_view_state_change";

        public const string USER_TELEPORT_CALL = "user_teleport_call";
        public const string USER_TELEPORT = "user_teleport";
        public const string USER_TELEPORT_INIT = "user_teleport_init";
        public const string USER_TELEPORT_PRE = "user_teleport_pre";
        public const string USER_TELEPORT_PERI = "user_teleport_peri";
        public const string USER_TELEPORT_POST = "user_teleport_post";

        public const string UPDATED = "updated";

        public const string ENABLED = "enabled";
        public const string DISABLED = "disabled";

        public const string LOAD = "load";
        public const string SAVE = "save";

        public const string AUDIOCLIP_PLAYED = "audioclip_played";

        public const string CLOSING = "closing";
        public const string CLOSED = "closed";
        public const string OPENING = "opening";
        public const string OPENED = "opened";

        public const string GRAB = "grab";
        public const string RELEASE = "release";
        public const string DROP = "drop";

        public const string ADDED = "added";
        public const string REMOVED = "removed";

        public const string CLICKED = "clicked";

        public const string VALIDATE = "validate";
        public const string CANCEL = "cancel";

        public const string PREVIOUS = "previous";
        public const string REPEAT = "repeat";

        public const string SWITCHEDOFF = "switched_off";
        public const string SWITCHEDON = "switched_on";

        public const string TABLET_LOCK = "tablet_lock";
        public const string TABLET_UNLOCK = "tablet_unlock";

        public const string UIAPPLICATION_CHANGED = "ui_application_changed";

        public const string TRACKER_REQUEST_STEP_BACK = "tracker_back";
        public const string ACTIVITY_STARTED = "activity_started";
        public const string ACTIVITY_FINISHED = "activity_finished";

        public const string ACTIVITY_FOLDERS_READY = "activity_folders_ready";

		public const string PLAYER_AREA_CHANGED = "player_area_changed";

		public const string SNAPPING_RELEASE = "snapping_release_object";
		public const string SNAPPING_PLACE = "snapping_place_object";

        /// <summary>
        /// One dispatch record: sender, name and arguments, plus the scheduling fields that
        /// NotifyManager's pool reads (time for Time, frame for the frame-based types).
        /// </summary>
        public class Data
        {
            /// <summary>
            /// Shared by all Data instances; because the constructor increments before assigning,
            /// no message ever gets id 0, which the dispatcher uses to mean no stop request.
            /// </summary>
            private static ulong counter = 0;
            public static void Reset(){
                counter = 0;
            }

            private UInt64 _id;
            public ulong id {
                get {
                    return _id;
                }
            }

            /// <summary>
            /// Null when there is no sender or its object has been destroyed; the checks rely on
            /// Unity's bool conversion, which is false for destroyed objects.
            /// </summary>
            public GameObject gameObject {
                get {
                    GameObject go = null;
                    if(sender && sender.gameObject) {
                        go = sender.gameObject;
                    }
                    return go;
                }
            }

            public MonoBehaviour sender = null;
            public string message = null;
            public object[] parameters = null;
            public float time = 0.0f;
            public Type type = Type.Immediate;
            public int frame = 0;

            /// <summary>
            /// The first Data gets id 1, the next 2, and so on; after Reset the sequence starts
            /// again at 1.
            /// </summary>
            public Data(){
                counter++;
                _id = counter;
            }

            /// <summary>
            /// Builds a log line; each parameter gets its own line as '  - value (type)', with a
            /// newline before the first and between entries but none after the last.
            /// </summary>
            public override string ToString ()
            {
                string paramString = string.Empty;

                if(parameters != null) {
                    for(int i = 0; i < parameters.Length; ++i) {
                        if(i == 0) {
                            paramString += "\n";
                        }

                        if(parameters[i] == null) {
                            paramString += string.Format("  - null");
                        }
                        // Handle UnityEngine.Object different from System.Object (because of old object references
                        else {
                            string param = parameters[i].ToString();
                            // A destroyed UnityEngine.Object compares equal to null under Unity's
                            // operator, so destroyed objects keep their ToString text and only
                            // live ones are shown by name.
                            if(parameters[i] is UnityEngine.Object) {
                                UnityEngine.Object uParam = parameters[i] as UnityEngine.Object;
                                if(uParam != null) {
                                    param = uParam.name;
                                }
                            }
                            paramString += string.Format("  - {0} ({1})", param, parameters[i].GetType());
                        }

                        if(i < parameters.Length - 1) {
                            paramString += "\n";
                        }
                    }
                    // Placeholders are not in argument order: {2} is the sender and {3} the count,
                    // so two parameters give '[2 parameter(s) sent by ...]'.
                    return string.Format("Message ID:{0} > {1} [{3} parameter(s) sent by {2}] {4} {5}", id, message.ToUpper(), sender, parameters.Length, type, paramString);
                }
                else {
                    return string.Format("Message ID:{0} > {1} [No parameters sent by {2}] {3}", id, message.ToUpper(), sender, type);
                }
            }
        }
        #endregion

        #region Identity functions
        public const string SEPARATOR = ".";

        public class MessageException : Exception
		{
            public MessageException(string message) : base(message) { }
        }

		/// <summary>
		/// Joins trimmed parts with '.', using ToString for non-strings: Combine("door", 3) gives
		/// 'door.3', and an empty array gives an empty string. Throws on a null array, on a part
		/// that trims to empty, or on a part containing the separator, so every dot in a result
		/// marks a part boundary.
		/// </summary>
		public static string Combine(params object[] parts)
		{
			string id = string.Empty;
			if(parts == null) {
				throw new ArgumentNullException("parts");
			}
			for(int i = 0; i < parts.Length; ++i) {
				string part = null;
				if(parts[i] is string) {
					part = (parts[i] as string).Trim();
				}
				else {
					part = parts[i].ToString().Trim();
				}
				if(string.IsNullOrEmpty(part)) {
                    throw new MessageException(string.Format("Invalid part {0}, is null or empty", part));
				}
				if(part.Contains(SEPARATOR)) {
                    throw new MessageException(string.Format("Use of separator identifier '{0}' is forbidden", SEPARATOR));
                }
				// The separator goes between parts only, never after the last.
				id += part;
				if(i < parts.Length - 1) {
					id += SEPARATOR;
				}
			}
			return id;
		}
		#endregion
	}
}
