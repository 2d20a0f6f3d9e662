/*
 * Keeps activity score records in memory and in a JSON file. The first read of instance loads the
 * file. Each RecordActivity call appends a record stamped with the local time and rewrites the
 * whole file. GetLast and GetBestScore scan the list in order, so the position of a record stands
 * for when it was added.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ZALRAZO.Unity.XR;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.Activity
{
    /// <summary>
    /// The scores obtained at the activities, kept across runs in activityData.json of the
    /// activities folder: every result is recorded with its date, the launcher reads the last one
    /// and the best one of an activity.
    /// </summary>
    public class ActivityData
    {
        public const string FILE_NAME = "activityData.json";
        /// <summary>
        /// Save writes this as "version"; Load does not read it.
        /// </summary>
        public const int VERSION = 1;

        public class Record
        {
            public ID id;
            public float score;
            public DateTime date;
        }

        /// <summary>
        /// Created and loaded on first access only, so later changes to the file on disk are not
        /// picked up.
        /// </summary>
        private static ActivityData _instance;

        private List<Record> _records = new List<Record>();

        public static ActivityData instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ActivityData();
                    _instance.Load();
                }
                return _instance;
            }
        }

        public static string filePath
        {
            // The path is rebuilt on every call from XREnvironment.activitiesPath.
            get { return Path.Combine(XREnvironment.activitiesPath, FILE_NAME); }
        }

        /// <summary>
        /// The last result recorded for the activity, or null.
        /// </summary>
        public Record GetLast(ID id)
        {
            // Scans from the end, so the most recently appended match wins.
            for (int i = _records.Count - 1; i >= 0; i--)
            {
                if (_records[i].id == id)
                {
                    return _records[i];
                }
            }
            return null;
        }

        /// <summary>
        /// The highest result recorded for the activity (the first one on a tie), or null.
        /// </summary>
        public Record GetBestScore(ID id)
        {
            Record best = null;
            for (int i = 0; i < _records.Count; i++)
            {
                // The comparison is strict, so on equal scores the earlier record stays; with
                // scores 8, 10, 10, the first 10 is returned.
                if (_records[i].id == id && (best == null || _records[i].score > best.score))
                {
                    best = _records[i];
                }
            }
            return best;
        }

        public void RecordActivity(ID id, int score)
        {
            // The int score is stored as a float. The date is local time.
            _records.Add(new Record() { id = id, score = score, date = DateTime.Now });
            Save();
        }

        private void Load()
        {
            _records.Clear();
            string path = filePath;
            // With no file, the list stays empty and every lookup returns null.
            if (!File.Exists(path))
            {
                return;
            }

            JSONNode root = JSONNode.Parse(File.ReadAllText(path));
            if (root == null)
            {
                return;
            }

            JSONNode records = root["records"];
            for (int i = 0; i < records.count; i++)
            {
                JSONNode node = records[i];
                ID id;
                // Entries whose id does not parse as an ID are dropped and not kept on the next
                // Save.
                if (!Enum.TryParse((string)node["id"], out id))
                {
                    continue;
                }

                DateTime date;
                // The result is ignored: on failure date stays DateTime.MinValue. RoundtripKind
                // keeps the kind written by the "o" format in Save.
                DateTime.TryParse((string)node["date"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out date);
                _records.Add(new Record() { id = id, score = node["score"].AsFloat, date = date });
            }
        }

        private void Save()
        {
            JSONNode root = new JSONClass();
            root["version"].AsInt = VERSION;
            JSONNode records = root["records"].AsArray;
            for (int i = 0; i < _records.Count; i++)
            {
                JSONNode node = records["record"].AsObject;
                node["id"] = _records[i].id.ToString();
                node["score"].AsFloat = _records[i].score;
                node["date"] = _records[i].date.ToString("o", CultureInfo.InvariantCulture);
            }
            // Replaces the file content with all records each time.
            File.WriteAllText(filePath, root.ToString(JSONFormat.PrettyPrint));
        }
    }
}
