/*
 * Holds one tablet mail, plus static helpers that save and load mail lists as JSON in a Mails
 * folder under the activities path. GenerateFile writes a header with the current date and time,
 * then one object per mail. ReadFile rebuilds MailData objects and fills each runtime date from
 * editorDate and useRandomDate. GetFormattedMail turns an address into a display line, deriving a
 * name from the text before the '@'. Equality compares a hash of title, sender, recipient and
 * content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ZALRAZO.Utils.JSON;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ZALRAZO.Unity.XR.Tablet
{
    [Serializable]
    public class MailData
    {
        public const string __SAVE_FOLDER = "Mails";

        #region Static

        public static string saveFolder
        {
            get
            {
                return Path.Combine(XREnvironment.activitiesPath, __SAVE_FOLDER);
            }
        }

        /// <summary>
        /// Text without '@' is returned unchanged. Otherwise the part before the first '@' is
        /// capitalized, and each '.', '_' or '-' becomes a space followed by the next character in
        /// upper case; for "ab.cd@host" this gives "&lt;Ab Cd&gt; ab.cd@host".
        /// </summary>
        public static string GetFormattedMail(string input)
        {
            if (input.Contains("@"))
            {
                //Formatting name
                string[] nameResult = input.Split('@');
                StringBuilder nameBuilder = new StringBuilder();
                bool forceStop = false; //This boolean is here to handle name's cases that contain a "-" or "_" or "."

                for (int i = 0; i < nameResult[0].Length; i++)
                {
                    if (i == 0)
                    {
                        nameBuilder.Append("<");
                        nameBuilder.Append(Char.ToUpper(nameResult[0][0]));
                        continue;
                    }

                    if (nameResult[0][i] == '.' || nameResult[0][i] == '_' || nameResult[0][i] == '-')
                    {
                        nameBuilder.Append(" ");
                        // A separator in the last position adds only the space.
                        if (i + 1 < nameResult[0].Length)
                        {
                            nameBuilder.Append(Char.ToUpper(nameResult[0][i + 1]));
                            forceStop = true;
                        }
                        continue;
                    }

                    // The character after a separator was already appended in upper case, so its
                    // original form is skipped here.
                    if (forceStop)
                    {
                        forceStop = false;
                        continue;
                    }

                    nameBuilder.Append(nameResult[0][i]);
                }

                nameBuilder.Append("> ");
                nameBuilder.Append(input);

                return nameBuilder.ToString();
            }
            else
            {
                return input;
            }
        }

        /// <summary>
        /// Builds the whole JSON document first, but writes nothing when fileName is null or empty;
        /// otherwise the folder is created if missing and any existing file of that name is
        /// replaced.
        /// </summary>
        internal static void GenerateFile(ICollection<MailData> collection, string fileName)
        {
            string date = DateTime.Now.ToString("yyyy/MM/dd");
            string time = DateTime.Now.ToString("HH:mm");

            var root = new JSONClass();
            root["title"] = "Default messages";
            root["date"] = date;
            root["time"] = time;

            var mails = root["mails"].AsArray;

            //Serialize
            foreach (MailData data in collection)
            {
                var mail = mails["mail"].AsObject;

                mail["title"] = data.title;
                mail["sender"] = data.sender;
                mail["to"] = data.to;
                mail["useRandomDate"].AsBool = data.useRandomDate;
                mail["editorDate"] = data.editorDate;
                mail["content"] = data.content;
                mail["opened"].AsBool = data.opened;
            }

            if (!string.IsNullOrEmpty(fileName))
            {
                if (!Directory.Exists(saveFolder))
                {
                    Directory.CreateDirectory(saveFolder);
                }

                string filePath = Path.Combine(saveFolder, fileName);
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                File.WriteAllText(filePath, root.ToString(JSONFormat.PrettyPrint));
            }
        }

        /// <summary>
        /// Returns null when the folder or file is missing; otherwise returns one MailData per
        /// entry in "mails", in file order.
        /// </summary>
        internal static MailData[] ReadFile(string fileName)
        {
            if (Directory.Exists(saveFolder))
            {
                string path = Path.Combine(saveFolder, fileName);
                if (File.Exists(path))
                {
                    string content = File.ReadAllText(path);
                    JSONNode root = JSONNode.Parse(content);
                    var mails = root["mails"].AsArray;

                    MailData[] datas = new MailData[mails.count];

                    for (int i = 0; i < mails.count; i++)
                    {
                        var mail = mails[i].AsObject;

                        MailData data = new MailData()
                        {
                            title = mail["title"],
                            sender = mail["sender"],
                            to = mail["to"],
                            editorDate = mail["editorDate"],
                            useRandomDate = mail["useRandomDate"].AsBool,
                            content = mail["content"],
                            opened = mail["opened"].AsBool
                        };

                        try
                        {
                            // A fixed date comes from editorDate, with "NOW" meaning load time,
                            // and is parsed with French culture to match the default editorDate
                            // format. A random date lies whole hours before now: Unity's integer
                            // Random.Range excludes its upper bound, so "NOW" gives 2 to 9 hours
                            // back and any other value gives 2 to 71.
                            if (!data.useRandomDate)
                            {
                                if (data.editorDate == "NOW")
                                {
                                    data.date = DateTime.Now;
                                }
                                else
                                {
                                    data.date = DateTime.Parse(data.editorDate, new System.Globalization.CultureInfo("fr-FR"));
                                }
                            }
                            else
                            {
                                if (data.editorDate == "NOW")
                                {
                                    data.date = DateTime.Now - TimeSpan.FromHours(Random.Range(2, 10));
                                }
                                else
                                {
                                    data.date = DateTime.Now - TimeSpan.FromHours(Random.Range(2, 72));
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            UnityEngine.Debug.LogErrorFormat("Unable to parse the date from the string: \"{0}\"\r\n{1}\r\n{2}", data.editorDate, e.Message, e.StackTrace);
                        }

                        datas[i] = data;
                    }

                    return datas;
                }
            }

            return null;
        }

        #endregion

        public bool                 opened;
        public string               title;
        public string               sender;

        public string               to;

        /// <summary>
        /// Defaults to the current time in the French full date/time pattern ("F"), which ReadFile
        /// parses back with the same culture.
        /// </summary>
        public string               editorDate = DateTime.Now.ToString("F", new System.Globalization.CultureInfo("fr-FR"));
        public DateTime             date;

        public bool                 useRandomDate;

        [TextArea(5, 10)]
        public string               content;

        public Document             attachedDocument;
        public Document             attachedImage;

        /// <summary>
        /// Only title, sender, to and content feed the hash; opened, the dates and the attachments
        /// do not.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 13;
            hash = hash * 13 + title.GetHashCode();
            hash = hash * 13 + sender.GetHashCode();
            hash = hash * 13 + to.GetHashCode();
            hash = hash * 13 + content.GetHashCode();

            return hash;
        }

        /// <summary>
        /// Two mails are equal when their hashes match, so equality rests on the same four fields
        /// as GetHashCode.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            MailData data = obj as MailData;
            if (data == null)
            {
                return false;
            }

            return GetHashCode() == data.GetHashCode();
        }

        /// <summary>
        /// Checks the left operand against null by reference first so Equals is not called on null;
        /// two nulls compare equal.
        /// </summary>
        public static bool operator == (MailData m1, MailData m2)
        {
            if (ReferenceEquals(m1, null))
            {
                return ReferenceEquals(m2, null);
            }
            return m1.Equals(m2);
        }

        public static bool operator != (MailData m1, MailData m2)
        {
            return !(m1 == m2);
        }
    }
}
