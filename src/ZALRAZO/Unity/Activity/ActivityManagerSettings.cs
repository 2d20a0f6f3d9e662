/*
 * Defines the base activity settings record and its two persistence paths, a binary stream and a
 * JSON document, plus binary helpers for lists of color settings. SetDefaultBaseData fills a fresh
 * object. After the base header, ReadBase must consume fields in exactly the order WriteBase
 * writes them. The serialization constructor and GetObjectData both route through that pair, and
 * ReadJSON and WriteJSON mirror the same fields under a "settings" object. NewsColorData records
 * are stored as a version, a flag and a color list, and lists of them are prefixed by their count.
 */
using System;
using ZALRAZO.Unity.Activity.Users;
using ZALRAZO.Unity.Serialization;
using ZALRAZO.Unity.XR;
using ZALRAZO.Utils.JSON;
using UnityEngine;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace ZALRAZO.Unity.Activity
{
    [Serializable]
    public class ActivitySettingsBase : BaseFile, IActivitySettings
    {
        /// <summary>
        /// Format number written ahead of the settings fields by WriteBase and as baseVersion by
        /// WriteJSON. ReadBase uses the stored number to decide which fields are present, so
        /// raising it means keeping the read branches for older numbers.
        /// </summary>
        const int ACTIVITY_VERSION = 3;
        /// <summary>
        /// Not persisted; ReadBase sets it from whether settingsDirections names an existing file.
        /// </summary>
        public bool isVideoDirections;

        /// <summary>
        /// Leaves every property at its default; SetDefaultBaseData is what fills them.
        /// </summary>
        public ActivitySettingsBase() { }

        /// <summary>
        /// Deserialization constructor: restores the fields from the binary buffer held in info
        /// through ReadBase.
        /// </summary>
        public ActivitySettingsBase(SerializationInfo info, StreamingContext context)
        {
            ReadBase(info, context);
        }

        //------------------------------------------------------- IActivitySettings IMPLEMENTATION

        public int activityFileVersion { get; set; }

        /// <summary>
        /// WriteBase and WriteJSON call Serialize on this, so it must be non-null before writing;
        /// SetDefaultBaseData assigns a new one.
        /// </summary>
        public ActivitySettingsTime settingsTime { get; set; }

        public virtual string settingsDirections { get; set; }

        public bool isDefault { get; set; }

        public int userLevel { get; set; }

        public bool useTutorial { get; set; }

        //------------------------------------------------------------- PUBLIC METHODS

        public void SetDefaultBaseData(string type)
        {
            active = true;
            this.type = type;
            typeOfClass = GetType().FullName;
            fileName = ActivityConfiguration.settings.settingsFileName;
            // Both authors come from the current user when one exists, otherwise from
            // ActivityManager.RetrieveUserName.
            header = new SerializationHeader
            {
                firstCreation = true,
                version = 1,
                creationAuthor = ActivityUsersManager.currentUser != null ? ActivityUsersManager.currentUser.formattedName : ActivityManager.RetrieveUserName(),
                lastAuthor = ActivityUsersManager.currentUser != null ? ActivityUsersManager.currentUser.formattedName : ActivityManager.RetrieveUserName()
            };

            activityFileVersion = ACTIVITY_VERSION;
            settingsTime = new ActivitySettingsTime();
            settingsDirections = string.Empty;
            // Settings created in the editor are marked as default unless standalone is being
            // simulated; builds and simulated standalone runs create non-default settings.
            if (Application.isEditor && !XREnvironment.simulateStandalone)
            {
                isDefault = true;
            }
            else
            {
                isDefault = false;
            }
            userLevel = 1;
            useTutorial = false;
        }

        /// <summary>
        /// Reads the base header, then activityFileVersion. The remaining fields are read only when
        /// the header version is 1 to 3; for other versions they keep their current values. A read
        /// error is logged and the partly consumed reader is still returned.
        /// </summary>
        public override SerializationReader ReadBase(SerializationInfo info, StreamingContext context)
        {
            SerializationReader sr = SerializationReader.GetReader(info);
            base.ReadBase(ref sr);
            try
            {
                activityFileVersion = sr.ReadInt32();
                if (header.version > 0)
                {
                    if (header.version <= 3)
                    {
                        // After isDefault, a format 1 stream carries an extra string that is read
                        // and discarded so that userLevel lines up.
                        isDefault = sr.ReadBoolean();

                        //start v2 compatibility
                        if (activityFileVersion == 1)
                        {
                            //removed 
                            sr.ReadString();
                        }
                        userLevel = sr.ReadInt32();
                        // useTutorial exists only from format 3; for formats 1 and 2 it keeps its
                        // current value.
                        if (activityFileVersion > 2)
                        {
                            useTutorial = sr.ReadBoolean();
                        }
                        settingsDirections = sr.ReadString();
                        // A directions string that is the path of an existing file sets
                        // isVideoDirections; anything else clears it.
                        if (System.IO.File.Exists(settingsDirections))
                        {
                            isVideoDirections = true;
                        }
                        else
                        {
                            isVideoDirections = false;
                        }
                        settingsTime = ActivitySettingsTime.Deserialize(ref sr);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return sr;
        }

        /// <summary>
        /// Reads the common fields through ReadJSONBase, then the settings values from
        /// root["settings"]. A null directions value is replaced with an empty string, so the
        /// property never holds null after this read.
        /// </summary>
        public override JSONNode ReadJSON(string fileName)
        {
            JSONNode root = ReadJSONBase(fileName);
            JSONNode settingsNode = root["settings"].AsObject;

            isDefault = settingsNode["isDefaultSettings"].AsBool;
            userLevel = settingsNode["userLevel"].AsInt;
            useTutorial = settingsNode["useTutorial"].AsBool;

            settingsDirections = (string)settingsNode["settingsDirections"];
            if (settingsDirections == null)
                settingsDirections = string.Empty;

            settingsTime = ActivitySettingsTime.Deserialize(settingsNode);

            return root;
        }

        /// <summary>
        /// This order is the binary layout: base header, ACTIVITY_VERSION, isDefault, userLevel,
        /// useTutorial, directions, time settings. Because ACTIVITY_VERSION is 3, newly written
        /// data always includes useTutorial.
        /// </summary>
        public override SerializationWriter WriteBase(SerializationInfo info, StreamingContext context)
        {
            SerializationWriter sw = SerializationWriter.GetWriter();
            base.WriteBase(ref sw);
            sw.Write(ACTIVITY_VERSION);

            sw.Write(isDefault);
            sw.Write(userLevel);
            sw.Write(useTutorial);
            sw.Write(settingsDirections);

            settingsTime.Serialize(ref sw);

            return sw;
        }

        /// <summary>
        /// Same fields as WriteBase, stored by name under root["settings"] together with
        /// baseVersion.
        /// </summary>
        public override JSONNode WriteJSON(string fileName)
        {
            JSONNode root = WriteJSONBase(fileName);
            JSONNode settingsNode = root["settings"].AsObject;
            settingsNode["baseVersion"].AsInt = ACTIVITY_VERSION;

            settingsNode["isDefaultSettings"].AsBool = isDefault;
            settingsNode["userLevel"].AsInt = userLevel;
            settingsNode["useTutorial"].AsBool = useTutorial;

            settingsNode["settingsDirections"] = (JSONNode)settingsDirections;
            settingsTime.Serialize(settingsNode);

            return root;
        }

        /// <summary>
        /// Writes the binary form with WriteBase and stores the buffer in info, where the (info,
        /// context) constructor reads it back.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            SerializationWriter sw = WriteBase(info, context);
            sw.AddToInfo(info);
        }
    }

    [Serializable]
    public class NewsColorData
    {
        /// <summary>
        /// Written before each record's fields; ReadNewsColorData reads it back first.
        /// </summary>
        internal const int __VERSION = 1;

        public bool                  useColors;
        public List<MonoColorStruct> colors;
    }

    public static class NewsColorDataExtension
    {
        /// <summary>
        /// Reads a count, then that many records; a negative count yields null rather than an empty
        /// list. For example, a count of 2 reads two records, each as a version, a flag and a color
        /// list.
        /// </summary>
        public static List<NewsColorData> ReadNewsColorDataList(this SerializationReader sr)
        {
            int count = sr.ReadInt32();
            if (count < 0)
                return null;

            var result = new List<NewsColorData>(count);
            for (int i = 0; i < count; i++)
            {
                result.Add(sr.ReadNewsColorData());
            }

            return result;
        }

        public static NewsColorData ReadNewsColorData(this SerializationReader sr)
        {
            NewsColorData obj = new NewsColorData();
            var version = sr.ReadInt32();
            obj.useColors = sr.ReadBoolean();
            obj.colors = sr.ReadMonoColorStructList();
            return obj;
        }

        /// <summary>
        /// Layout matches ReadNewsColorDataList: the count, then each record in list order.
        /// </summary>
        public static void Write(this SerializationWriter sw, List<NewsColorData> newsColorDatas)
        {
            sw.Write(newsColorDatas.Count);
            for (int i = 0; i < newsColorDatas.Count; i++)
            {
                Write(sw, newsColorDatas[i]);
            }
        }

        /// <summary>
        /// Layout: version, useColors, then the colors list via MonoColorStructExtension, in the
        /// order ReadNewsColorData reads them.
        /// </summary>
        public static void Write(this SerializationWriter sw, NewsColorData newsColorData)
        {
            sw.Write(NewsColorData.__VERSION);
            sw.Write(newsColorData.useColors);
            MonoColorStructExtension.Write(sw, newsColorData.colors);
        }
    }
}
