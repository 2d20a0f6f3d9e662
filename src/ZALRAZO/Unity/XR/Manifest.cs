/*
 * A Unity component that holds the settings of an application manifest, saves them to and loads
 * them from a versioned JSON file, and keeps a line-based define file in step with the product
 * name, application name, output path and GUID. The nested Data class holds the state and performs
 * the JSON round-trip. The outer component creates Data on Reset, derives the output path and a
 * GUID from the product name, and imports or exports the define file. Static helpers build dotted
 * identifiers from the same product name.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;


using UnityEngine;

using MiscUtil.IO;
using ZALRAZO.Utils;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/XR/Manifest")]
    public class Manifest : MonoBehaviour
    {
        /// <summary>
        /// Serializable so Unity shows and stores these fields in the inspector and in the scene
        /// along with the component.
        /// </summary>
        [Serializable]
        public class Data
        {
            /// <summary>
            /// Saved by member name through ToString and read back with Enum.Parse, so renaming a
            /// member makes older files that use the old name fail to load their type.
            /// </summary>
            public enum Type
            {
                Application,
                Tool,
                Hidden
            }

            /// <summary>
            /// Remembered by Load and used by Save when no path is passed, so a loaded manifest
            /// saves back to the file it came from.
            /// </summary>
            [HideInInspector]
            public string manifestFile;

            /// <summary>
            /// Only Load fills date and time; the JSON getter writes the current clock instead, so
            /// these fields show when the file was last written.
            /// </summary>
            [ReadOnly]
            public string date;

            [ReadOnly]
            public string time;

            public Type type;
            public string authorCompany = "ZALRAZO";
            public string applicationName = "My application";
            public string applicationPath = "APPRUNTIMV1.exe";
            public string applicationParams = string.Empty;
            public string mainWindowName = string.Empty;
            public int windowX = -1;
            public int windowY = -1;
            public int windowWidth = 0;
            public int windowHeight = 0;
            public string executeBefore;
            public string executeAfter;

            [Tooltip("The launcher will wait for the application to terminate")]
            public bool wait = true;
            public string imagePath = "manifest.jpg";
            /// <summary>
            /// outPath and GUID are not part of the JSON; ResetSetup or ImportFromDistFile sets
            /// them, and only ExportToDistFile writes them.
            /// </summary>
            public string outPath;
            public string GUID;

            /// <summary>
            /// Written as "version"; Load accepts versions 1 to 2 and reads the type only for
            /// version 2, so changing this value needs a matching change in Load.
            /// </summary>
            private const int JSON_VERSION = 2;

            /// <summary>
            /// Builds a fresh tree on each read; manifestFile, outPath and GUID are left out, and
            /// date and time come from the clock rather than from the fields.
            /// </summary>
            public JSONNode asJSON
            {
                get
                {
                    JSONNode node = new JSONClass();
                    node["version"].AsInt = JSON_VERSION;

                    // In .NET custom formats, "/" and ":" are replaced by the current culture's
                    // date and time separators, so the stored text can differ between machines.
                    node["date"] = DateTime.Now.ToString("yyyy/MM/dd");
                    node["time"] = DateTime.Now.ToString("HH:mm");

                    node["author"]["company"] = authorCompany;

                    node["manifest"]["type"] = type.ToString();

                    node["manifest"]["application"]["name"] = applicationName;
                    node["manifest"]["application"]["path"] = applicationPath;
                    node["manifest"]["application"]["params"] = applicationParams;

                    node["manifest"]["window"]["name"] = mainWindowName;
                    node["manifest"]["window"]["x"].AsInt = windowX;
                    node["manifest"]["window"]["y"].AsInt = windowY;
                    node["manifest"]["window"]["width"].AsInt = windowWidth;
                    node["manifest"]["window"]["height"].AsInt = windowHeight;

                    node["manifest"]["execute"]["before"] = executeBefore;
                    node["manifest"]["execute"]["after"] = executeAfter;

                    node["manifest"]["image"] = imagePath;
                    node["manifest"]["wait"].AsBool = wait;

                    return node;
                }
            }


            /// <summary>
            /// Returns true only when the target file did not exist before this call, which lets
            /// the caller tell a first write from an overwrite; a null path falls back to
            /// manifestFile, an empty path writes nothing and returns false, and exceptions are
            /// logged instead of thrown.
            /// </summary>
            public bool Save(string file = null)
            {
                bool firstSave = false;
                try
                {
                    if (file == null)
                    { file = manifestFile; }

                    if (file != string.Empty)
                    {
                        if (!File.Exists(file))
                        { firstSave = true; }

                        Debug.LogFormat("Saving manifest to {0}", file);
                        // Creates any missing parent folders and does nothing when they already
                        // exist.
                        Directory.CreateDirectory(Path.GetDirectoryName(file));
                        File.WriteAllText(file, asJSON.ToString(JSONFormat.PrettyPrint));
                    }

                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                return firstSave;
            }

            /// <summary>
            /// Sets manifestFile before reading, so a later Save targets this path even if the read
            /// fails; a version outside 1 to 2 leaves every field unchanged, and version 1 keeps
            /// the current type.
            /// </summary>
            public void Load(string file)
            {
                try
                {
                    manifestFile = file;
                    string text = File.ReadAllText(file);
                    JSONNode node = JSONNode.Parse(text);
                    if (node != null)
                    {
                        int version = node["version"].GetInt(0);
                        if (version > 0 && version <= 2)
                        {
                            date = node["date"];
                            time = node["time"];

                            authorCompany = node["author"]["company"];

                            applicationName = node["manifest"]["application"]["name"];
                            applicationPath = node["manifest"]["application"]["path"];
                            applicationParams = node["manifest"]["application"]["params"];

                            mainWindowName = node["manifest"]["window"]["name"];
                            windowX = node["manifest"]["window"]["x"].AsInt;
                            windowY = node["manifest"]["window"]["y"].AsInt;
                            windowWidth = node["manifest"]["window"]["width"].AsInt;
                            windowHeight = node["manifest"]["window"]["height"].AsInt;

                            executeBefore = node["manifest"]["execute"]["before"];
                            executeAfter = node["manifest"]["execute"]["after"];

                            imagePath = node["manifest"]["image"];
                            wait = node["manifest"]["wait"].AsBool;
                        }

                        if (version == 2)
                        {
                            // Enum.Parse is case-sensitive by default and throws on an unknown
                            // name; the catch logs it, and the fields assigned above keep their
                            // new values.
                            type = (Type)Enum.Parse(typeof(Type), node["manifest"]["type"]);
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            /// <summary>
            /// Upper-cases applicationPath and strips folder and extension, e.g. the default
            /// "APPRUNTIMV1.exe" gives "APPRUNTIMV1".
            /// </summary>
            public string productName
            {
                get { return Path.GetFileNameWithoutExtension(applicationPath.ToUpper()); }
            }
        }

        public Manifest.Data data;
        public bool showImage = false;
        public bool advancedSettings = false;

        /// <summary>
        /// Markers matched by substring against each line of the define file, so any line that
        /// contains one is treated as that define and rewritten whole.
        /// </summary>
        private const string DIST_DEFINE_NAME = "#define Name";
        private const string DIST_DEFINE_REF = "#define Ref";
        private const string DIST_DEFINE_OUT = "#define Out";
        private const string DIST_DEFINE_GUID = "#define GUID";

        /// <summary>
        /// Unity calls this when the component is added or reset in the inspector; it replaces all
        /// settings with defaults, then derives the output path and GUID.
        /// </summary>
        private void Reset()
        {
            data = new Manifest.Data();

            ResetSetup();
        }

        /// <summary>
        /// Regenerates outPath and GUID from the current productName; a new GUID is made on every
        /// call, so calling this again changes the identity written by ExportToDistFile.
        /// </summary>
        public void ResetSetup()
        {
            string productName = string.Empty;
            for(int n=0; n<data.productName.Length; n++)
            {
                // Inserts a space before characters 3 and 9, e.g. "APPRUNTIMV1" becomes "APP" + "
                // " + "RUNTIM" + " " + "V1" = "APP RUNTIM V1", which matches the fallback below;
                // shorter names get only the spaces their length reaches.
                if(n==3 || n==9)
                {
                    productName += " ";
                }
                productName += data.productName[n];
            }
            productName = productName.Trim();
            if(productName == string.Empty)
            {
                productName = "APP RUNTIM V1";
            }
            
            // One output folder per spaced product name, under a fixed shared path.
            data.outPath = string.Format("\\\\192.168.1.2\\Developpement\\{0}\\Logiciels\\", productName.Trim());

            // Create GUID
            string UUID = Guid.NewGuid().ToString().ToUpper();
            // In the hyphenated "D" format, characters 14 to 17 are the whole third group, so the
            // result looks like "1A2B3C4D-5E6F-XXXX-…" before the braces are added.
            char[] chars = UUID.ToCharArray();
            for(int n=14; n<18; n++)
            {
                chars[n] = 'X';
            }
            data.GUID = new string(chars);
            data.GUID = "{" + data.GUID + "}";
        }

        /// <summary>
        /// Returns the text inside the first pair of double quotes, matched non-greedily, e.g.
        /// `#define Out "D:\Build\"` gives `D:\Build\`; returns null when the line has no quoted
        /// pair.
        /// </summary>
        private string GetValueBetweenQuote(string line)
        {
            string value = null;
            Match m = Regex.Match(line, "\"(.*?)\"", RegexOptions.IgnoreCase);
            if (m.Success == true)
            {
                value = m.Groups[1].Value;
            }
            return value;
        }

        /// <summary>
        /// Reads only the Out and GUID defines; a matching line without quotes sets that field to
        /// null, and any read error is logged without changing the remaining fields.
        /// </summary>
        public void ImportFromDistFile(string file = null)
        {
            try
            {
                string distData = File.ReadAllText(file);

                foreach (string line in new LineReader(() => new StringReader(distData)))
                {
                    if (line.Contains(DIST_DEFINE_OUT))
                    {
                        data.outPath = GetValueBetweenQuote(line);
                    }
                    else if (line.Contains(DIST_DEFINE_GUID))
                    {
                        data.GUID = GetValueBetweenQuote(line);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Rewrites the file keeping every other line in order, replaces each line that contains a
        /// define with its current value, and appends any define that was not found in the order
        /// Ref, Name, Out, GUID; a missing or empty file yields just those four lines.
        /// </summary>
        public void ExportToDistFile(string file = null)
        {
            try
            {
                string distData = null;
                string productData = string.Empty;

                bool isDefined_Ref = false;
                bool isDefined_Name = false;
                bool isDefined_Out = false;
                bool isDefined_GUID = false;

                if (File.Exists(file))
                {
                    distData = File.ReadAllText(file);
                }

                if (!string.IsNullOrEmpty(distData))
                {
                    foreach (string line in new LineReader(() => new StringReader(distData)))
                    {
                        // Each line matches at most one define, checked in the order Ref, Name,
                        // Out, GUID; a define that appears twice is rewritten twice.
                        if (line.Contains(DIST_DEFINE_REF))
                        {
                            // Ref carries the upper-case productName, while Name carries the
                            // readable applicationName.
                            productData += string.Format("{0} \"{1}\"\n", DIST_DEFINE_REF, data.productName);
                            isDefined_Ref = true;
                        }
                        else if (line.Contains(DIST_DEFINE_NAME))
                        {
                            productData += string.Format("{0} \"{1}\"\n", DIST_DEFINE_NAME, data.applicationName);
                            isDefined_Name = true;
                        }
                        else if (line.Contains(DIST_DEFINE_OUT))
                        {
                            productData += string.Format("{0} \"{1}\"\n", DIST_DEFINE_OUT, data.outPath);
                            isDefined_Out = true;
                        }
                        else if (line.Contains(DIST_DEFINE_GUID))
                        {
                            productData += string.Format("{0} \"{1}\"\n", DIST_DEFINE_GUID, data.GUID);
                            isDefined_GUID = true;
                        }
                        else
                        {
                            productData += string.Format("{0}\n", line);
                        }
                    }
                }

                if (!isDefined_Ref)
                {
                    productData += string.Format("{0} \"{1}\"\n", DIST_DEFINE_REF, data.productName);
                }
                if (!isDefined_Name)
                {
                    productData += string.Format("{0} \"{1}\"\n", DIST_DEFINE_NAME, data.applicationName);
                }
				if(!isDefined_Out)
                {
					productData += string.Format("{0} \"{1}\"\n", DIST_DEFINE_OUT, data.outPath);
				}
                if (!isDefined_GUID)
                {
                    productData += string.Format("{0} \"{1}\"\n", DIST_DEFINE_GUID, data.GUID);
                }

                // The file may be new, so its folder is created first.
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, productData);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Path.Combine returns imagePath alone when imagePath is rooted, which ignores the
        /// environment's relative folder.
        /// </summary>
        public string image
        {
            get
            {
                return Path.Combine(XREnvironment.manifestRelativePath, data.imagePath);
            }
        }

        /// <summary>
        /// When productName is empty the name falls back to "APP", e.g. "ZALRAZO.Unity.APP".
        /// </summary>
        public static string GetCommonProductName(Manifest.Data manifestData)
        {
            string productName = "APP";
            if (!string.IsNullOrEmpty(manifestData.productName))
            {
                productName = manifestData.productName;
            }

            // e.g. productName "APPRUNTIMV1" gives "ZALRAZO.Unity.APPRUNTIMV1".
            string name = string.Format("ZALRAZO.Unity.{0}", productName);

            return name;
        }

        /// <summary>
        /// Same as GetCommonProductName, with the user's text upper-cased as a last segment, so
        /// each user gets a separate identifier.
        /// </summary>
        public static string GetProductName(XRUser user, Manifest.Data manifestData)
        {
            string productName = "APP";
            if (!string.IsNullOrEmpty(manifestData.productName))
            {
                productName = manifestData.productName;
            }

            string name = string.Format("ZALRAZO.Unity.{0}.{1}", productName, user.ToString().ToUpper());

            return name;
        }
    }
}
