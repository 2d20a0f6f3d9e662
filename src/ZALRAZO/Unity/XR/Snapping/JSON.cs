/*
 * Saved replay state as JSON. A SaveStateFile holds settings metadata and sessions, and each
 * session holds distributor entries, moved snapping objects and the replay ids of destroyed
 * objects. Reading goes down the tree through static ReadJSONNode factories, and writing goes down
 * the same tree through WriteJSONNode. An entry is filled from a live Transform by ApplyHits; when
 * read back, it derives a sort key from its replay id so distributor entries can be reordered.
 */
namespace ZALRAZO.Unity.XR.Snapping
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using UnityEngine;
    using ZALRAZO.Unity.Serialization;
    using ZALRAZO.Utils.JSON;

    /// <summary>
    /// One saved session with its date and user, plus three lists that start empty so a new session
    /// can be filled and written without being read first.
    /// </summary>
    public class SaveStateSession
    {
        public string               date;
        public string               user;
        public List<SaveStateEntry> distributorEntries     = new List<SaveStateEntry>();
        public List<SaveStateEntry> movedSnappingSettings  = new List<SaveStateEntry>();
        public List<string>         destroyedSnappingSettings = new List<string>();

        /// <summary>
        /// Sorts ascending by sortID, so entries whose replay id gave no number (sortID -1) come
        /// first; List.Sort is not stable, so entries with equal ids may swap.
        /// </summary>
        public void SortSpawnedInstance()
        {
           this.distributorEntries.Sort((s1, s2) => s1.sortID.CompareTo(s2.sortID));
        }

        public static SaveStateSession ReadJSONNode(JSONNode parent)
        {
            SaveStateSession session = new SaveStateSession();
            session.ReadSession(parent);
            return session;
        }

        /// <summary>
        /// Replaces each list with a new one sized to its JSON array, so an empty array gives an
        /// empty list.
        /// </summary>
        void ReadSession(JSONNode parent)
        {
            this.date = parent["date"];
            this.user = parent["user"];

            JSONNode distributor = parent["distributor"].AsArray;
            this.distributorEntries = new List<SaveStateEntry>(distributor.count);
            for (int i = 0; i < distributor.count; i++)
                this.distributorEntries.Add(SaveStateEntry.ReadJSONNode(distributor[i]));

            var movedObjects = parent["movedObjects"].AsArray;
            this.movedSnappingSettings = new List<SaveStateEntry>(movedObjects.count);
            for (int i = 0; i < movedObjects.count; i++)
                this.movedSnappingSettings.Add(SaveStateEntry.ReadJSONNode(movedObjects[i]));

            var destroyedObjects = parent["destroyedObjects"].AsArray;
            this.destroyedSnappingSettings = new List<string>(destroyedObjects.count);
            for (int i = 0; i < destroyedObjects.count; i++)
                this.destroyedSnappingSettings.Add(destroyedObjects[i]);
        }

        /// <summary>
        /// Writes date and user, then lets each entry of the two entry lists write itself into its
        /// array, then writes the destroyed replay ids.
        /// </summary>
        public void WriteJSONNode(JSONNode parent)
        {
            parent["date"] = this.date;
            parent["user"] = this.user;

            var distributor = parent["distributor"].AsArray;
            for (int i = 0; i < distributorEntries.Count; i++)
                distributorEntries[i].WriteJSONNode(distributor);

            var movedObjects = parent["movedObjects"].AsArray;
            for (int i = 0; i < movedSnappingSettings.Count; i++)
                movedSnappingSettings[i].WriteJSONNode(movedObjects);

            var destroyedObjects = parent["destroyedObjects"].AsArray;
            for (int i = 0; i < destroyedSnappingSettings.Count; i++)
                destroyedObjects["replayId"] = destroyedSnappingSettings[i];
        }
    }

    /// <summary>
    /// One object's saved placement. sortID, transform, type and lastHitSurface are used only at
    /// runtime and are not written; the fields below them are saved and read back.
    /// </summary>
    public class SaveStateEntry
    {
        public enum Type
        {
            distributorEntry,
            sceneSnappingObject,
            destroyedSceneObject
        };

        /// <summary>
        /// Parsed from the replay id on read, and stays -1 when no bracketed number is found.
        /// </summary>
        public int              sortID = -1;
        public Transform        transform;
        public bool             isParentedToSpawnedInstance;
        public Type             type;
        public SnappingSurface  lastHitSurface;

        //Saves
        public string name;
        public string replayId;
        public string guid;
        public string distributorGuid;
        public string surfaceParentGuid;
        public string surfaceName;
        public bool   isParentedOnSurface;
        public bool   isOnMountPoint;
        public Vector3 localPosition;
        public Vector3 localScale;
        public Vector3 localRotation;
        public Vector3 worldPosition;
        public Vector3 worldRotation;

        public SaveStateEntry() {}

        public SaveStateEntry(Transform transform)
        {
            this.transform = transform;
        }

        /// <summary>
        /// Copies the current state of transform into the saved fields. transform must carry
        /// IReplayable and SnappingSettings components, and lastHitSurface must be set.
        /// distributorGuid and isParentedToSpawnedInstance are not touched here.
        /// </summary>
        public void ApplyHits()
        {
            this.name               = transform.name;
            this.replayId           = transform.GetComponent<IReplayable>().replayId;
            this.guid               = transform.GetComponent<SnappingSettings>().guid;

            // A live surface supplies its guid and name and leaves isOnMountPoint unchanged;
            // otherwise both surface flags are cleared and the surface guid and name keep their
            // previous values.
            if (!this.lastHitSurface.IsDestroyed())
            {
                this.surfaceParentGuid  = this.lastHitSurface.guid;
                this.surfaceName        = this.lastHitSurface.name;
                this.isParentedOnSurface = true;
            }
            else
            {
                this.isParentedOnSurface = false;
                this.isOnMountPoint     = false;
            }

            // Rotations are kept as Euler angles in degrees, both local and world.
            this.localPosition      = transform.localPosition;
            this.localScale         = transform.localScale;
            this.localRotation      = transform.localEulerAngles;
            this.worldPosition      = transform.position;
            this.worldRotation      = transform.eulerAngles;
        }

        public static SaveStateEntry ReadJSONNode(JSONNode parent)
        {
            var entry = new SaveStateEntry
            {
                name                = parent["name"],
                replayId            = parent["replayId"],
                guid                = parent["guid"],
                distributorGuid     = parent["distributorGuid"],
                surfaceParentGuid   = parent["surfaceParentGuid"],
                surfaceName         = parent["surfaceName"],
                isParentedOnSurface = parent["isParentedOnSurface"].AsBool,
                isOnMountPoint      = parent["isOnMountPoint"].AsBool,
                isParentedToSpawnedInstance = parent["isParentedToSpawnedInstance"].AsBool,
                localPosition       = parent["localPosition"].ReadVector3(),
                localScale          = parent["localScale"].ReadVector3(),
                localRotation       = parent["localRotation"].ReadVector3(),
                worldPosition       = parent["worldPosition"].ReadVector3(),
                worldRotation       = parent["worldRotation"].ReadVector3()
            };

            // Finds each "_[...]" group in the replay id. The lazy ".*?" stops at the first
            // closing bracket, so "Crate_[2]_[15]" yields two matches, "2" and "15".
            var    reg = new System.Text.RegularExpressions.Regex(@"_\[(?<ID>.*?)\]");
            var    matches = reg.Matches(entry.replayId);

            if (matches.Count > 0)
            {
                // The last group wins, so the example above gives sortID 15; if that last group is
                // not an integer, such as "_[a]", sortID stays -1.
                var IDstr = matches[matches.Count - 1].Groups["ID"].Value;

                int ID = -1;
                if (Int32.TryParse(IDstr, out ID))
                {
                    entry.sortID = ID;
                }
            }
           
            return entry;
        }

        /// <summary>
        /// Writes the saved fields into an "entry" object under parent, and each vector goes into
        /// its own object through WriteVector3.
        /// </summary>
        public void WriteJSONNode(JSONNode parent)
        {
            var entry = parent["entry"].AsObject;
            entry["name"]                 = name;
            entry["replayId"]             = replayId;
            entry["guid"]                 = guid;
            entry["distributorGuid"]      = distributorGuid;
            entry["surfaceParentGuid"]    = surfaceParentGuid;
            entry["surfaceName"]          = surfaceName;
            entry["isParentedOnSurface"].AsBool  = isParentedOnSurface;
            entry["isOnMountPoint"].AsBool       = isOnMountPoint;
            entry["isParentedToSpawnedInstance"].AsBool = isParentedToSpawnedInstance;
            
            var pos = entry["localPosition"].AsObject;
            pos.WriteVector3(localPosition);
            var scale = entry["localScale"].AsObject;
            scale.WriteVector3(localScale);
            var local = entry["localRotation"].AsObject;
            local.WriteVector3(localRotation);
            var wpos = entry["worldPosition"].AsObject;
            wpos.WriteVector3(worldPosition);
            var wrot = entry["worldRotation"].AsObject;
            wrot.WriteVector3(worldRotation);
        }
    }

    /// <summary>
    /// Top-level save file that stores its metadata and sessions in a "settings" object next to the
    /// base file's own JSON.
    /// </summary>
    [Serializable]
    public class SaveStateFile : BaseFile, ISerializable
    {
        public const string     EXTENSION = ".json";

        public const int        __VERSION = 1;
        public string           activityType;
        public string           settingsName;
        public string           settingsPath;

        public List<SaveStateSession>    sessions = new List<SaveStateSession>();

        /// <summary>
        /// The base class loads the file first; the sessions list is then replaced with one session
        /// per element of the "sessions" array.
        /// </summary>
        public override JSONNode ReadJSON(string fileName)
        {
            var baseNode = base.ReadJSON(fileName);

            var settings        = baseNode["settings"].AsObject;
            var settingsVersion = settings["settingsVersion"].AsInt;
            this.activityType   = settings["activityType"];
            this.settingsName   = settings["settingsName"];
            this.settingsPath   = settings["settingsPath"];
            
            var sessions = settings["sessions"].AsArray;
            this.sessions = new List<SaveStateSession>(sessions.count);
            for (int i = 0; i < sessions.count; i++)
                this.sessions.Add(SaveStateSession.ReadJSONNode(sessions[i]));
            
            return baseNode;
        }

        /// <summary>
        /// The base class builds the node first; the version, metadata and each session are then
        /// added under "settings".
        /// </summary>
        public override JSONNode WriteJSON(string fileName)
        {
            var baseNode = base.WriteJSON(fileName);

            var settings        = baseNode["settings"].AsObject;
            settings["settingsVersion"].AsInt = __VERSION;
            settings["activityType"] = activityType;
            settings["settingsName"] = settingsName;
            settings["settingsPath"] = settingsPath;

            var sessions = settings["sessions"].AsArray;
            for (int i = 0; i < this.sessions.Count; i++)
                this.sessions[i].WriteJSONNode(sessions["session"].AsObject);

            return baseNode;
        }
    }
}
