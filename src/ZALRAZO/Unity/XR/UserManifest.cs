/*
 * Persists a user profile as a versioned JSON file. Save merges into any existing file: it parses
 * that file, keeps its date and time when already set, and overwrites the version, author and user
 * fields and a last-saved stamp. Load records the path and copies fields back only when the stored
 * version is supported, so a later Save with no argument writes back to the same file. Both catch
 * and log every exception instead of throwing.
 */
using System;
using System.IO;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Linq;
using System.Globalization;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Utils;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.XR
{
    // UserManifest stores user information like name, gender, birthdate, etc.
    // It is written to and read from a JSON file and can be overwritten.
    public class UserManifest : MonoBehaviour
    {
        /// <summary>
        /// Serializable, so Unity shows and stores the profile as part of this component.
        /// </summary>
        public Data data;

        [Serializable]
        public class Data
        {
            [HideInInspector]
            public string manifestFile;
            public string authorName = "Sam Example";
            public string authorCompany = "ZALRAZO";
            public string date;
            public string time;
            public string firstname;
            public string lastname;
            public Gender gender;
            public enum Gender
            {
                Male, Female
            }
            public DateTime birthdate;

            /// <summary>
            /// Save always writes this value, and Load accepts only versions from 1 up to it, so a
            /// file whose version is missing (read as 0) or newer is ignored.
            /// </summary>
            const int JSON_VERSION = 1;

            public void Save(string file = null)
            {
                try
                {
                    // A null argument falls back to the path remembered from the last Load.
                    if (file == null)
                    {
                        file = manifestFile;
                    }

                    // An empty path skips writing entirely.
                    if (file != string.Empty)
                    {
                        Debug.LogFormat("Saving user manifest to {0}", file);
                        
                        // Creates any missing parent folders so the write below does not fail;
                        // existing folders are left as they are.
                        Directory.CreateDirectory(Path.GetDirectoryName(file));

                        JSONNode manifestNode = new JSONClass();

                        // Read existing file if any
                        if (File.Exists(file))
                        {
                            string json = File.ReadAllText(file);
                            JSONNode node = JSONNode.Parse(json);
                            if (node != null)
                            {
                                manifestNode = node;
                            }
                        }

                        manifestNode["version"].AsInt = JSON_VERSION;
                        // Date and time keep their first-written values and are stamped with the
                        // current moment only while they compare equal to an empty string; this
                        // object's own date and time fields are never written.
                        if (manifestNode["date"] == string.Empty)
                        {
                            manifestNode["date"] = DateTime.Now.ToString("yyyy/MM/dd");
                        }
                        if (manifestNode["time"] == string.Empty)
                        {
                            manifestNode["time"] = DateTime.Now.ToString("HH:mm");
                        }

                        // Author and user entries are overwritten from this object on every save.
                        manifestNode["author"]["name"] = authorName;
                        manifestNode["author"]["company"] = authorCompany;

                        manifestNode["user"]["firstname"] = firstname;
                        manifestNode["user"]["lastname"] = lastname;
                        manifestNode["user"]["gender"] = gender.ToString();
                        // Always stored empty; no field in this class holds a grade level.
                        manifestNode["user"]["gradelevel"] = string.Empty;
                        manifestNode["user"]["birthdate"] = birthdate.ToString("yyyy/MM/dd");
                        // Records the moment of this save, separately from the creation date and
                        // time above.
                        manifestNode["user"]["last"]["date"] = DateTime.Now.ToString("yyyy/MM/dd"); ;
                        manifestNode["user"]["last"]["time"] = DateTime.Now.ToString("HH:mm"); ;

                        File.WriteAllText(file, manifestNode.ToString(JSONFormat.PrettyPrint));
                    }
                }
                catch (Exception err)
                {
                    Debug.LogException(err);
                }
            }

            public void Load(string file)
            {
                try
                {
                    manifestFile = file;

                    string json = File.ReadAllText(file);
                    JSONNode node = JSONNode.Parse(json);

                    if (node != null)
                    {
                        // A missing or non-numeric version reads as 0 and fails the check below,
                        // leaving every field unchanged.
                        int version = node["version"].GetInt(0);
                        if (version > 0 && version <= JSON_VERSION)
                        {
                            date = node["date"];
                            time = node["time"];
                            authorName = node["author"]["name"];
                            authorCompany = node["author"]["company"];
                            firstname = node["user"]["firstname"];
                            lastname = node["user"]["lastname"];
                            DateTime parsedBirthdate;
                            // Uses the same pattern Save writes; with a null provider both sides
                            // use the current culture, so the '/' separator matches. On failure
                            // the previous birthdate stays.
                            if (DateTime.TryParseExact(node["user"]["birthdate"], "yyyy/MM/dd", null, DateTimeStyles.None, out parsedBirthdate))
                            {
                                birthdate = parsedBirthdate;
                            }

                            // Enum.Parse throws on missing or unknown text; the catch then leaves
                            // gender unchanged while the fields assigned above keep their new
                            // values.
                            gender = (Gender)Enum.Parse(typeof(Gender), node["user"]["gender"]);
                        }
                    }

                }
                catch (Exception err)
                {
                    Debug.LogException(err);
                }
            }
        }

    }
}
