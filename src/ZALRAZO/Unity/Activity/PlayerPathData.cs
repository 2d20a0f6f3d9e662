using System;
using System.Text;
using UnityEngine;
using System.IO;

using ZALRAZO.Unity.Serialization;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Unity.Activity
{
    /// <summary>
    /// Contains data of player's location and orientation during XR activity VR-mode
    /// </summary>
    [Serializable]
    public class PlayerPathData
    {
        /// <summary>
        /// The player's location
        /// </summary>
        public Vector3 position;
        /// <summary>
        /// Player's head location
        /// </summary>
        public Vector3 headPosition;
        /// <summary>
        /// Player's foot location
        /// </summary>
        public Vector3 footPosition;
        /// <summary>
        /// The player's rotation
        /// </summary>
        public Quaternion rotation;
        /// <summary>
        /// Player's head rotation
        /// </summary>
        public Quaternion headRotation;
        /// <summary>
        /// Indicates whether player has teleported in this step
        /// </summary>
        public bool isTeleport;
        /// <summary>
        /// Current XR activity time in seconds
        /// </summary>
        public float time;
        /// <summary>
        /// Complete XR activity time in seconds
        /// </summary>
        public float totalTime;

        /// <summary>
        /// Static file size of this struct, needed for binary file writing.
        /// </summary>
        private static int _serializedSize = 77;

        /// <summary>
        /// Constructor that takes a user and teleport state.
        /// </summary>
        /// <param name="user">The current user.</param>
        /// <param name="isTeleport">If set to <c>true</c> the user is in teleport state.</param>
        /// <param name="time">Current XR activity time.</param>
        /// <param name="totalTime">Complete XR activity time.</param>
        public PlayerPathData(IUser user, bool isTeleport, float time, float totalTime)
        {
            this.position = user.transform.position;
            // The foot position is lifted 0.05 units up only here, at capture. The other
            // constructor and GetSerializedData store footPosition unchanged, so reloaded samples
            // are not lifted a second time.
            this.footPosition = user.footPosition + Vector3.up * 0.05f;
            this.rotation = user.transform.rotation;
            this.headPosition = user.head.transform.position;
            this.headRotation = user.head.transform.rotation;
            this.isTeleport = isTeleport;
            this.time = time;
            this.totalTime = totalTime;
        }

        /// <summary>
        /// Constructor that takes a player's several transform data, teleport state.
        /// </summary>
        /// <param name="userPosition">User position.</param>
        /// <param name="footPosition">User foot position.</param>
        /// <param name="userRotation">User rotation.</param>
        /// <param name="headPosition">Users head's position.</param>
        /// <param name="headRotation">Users head's rotation.</param>
        /// <param name="isTeleport">If set to <c>true</c> the player is in teleport state.</param>
        /// <param name="time">Current XR activity time.</param>
        /// <param name="totalTime">Complete XR activity time.</param>
        public PlayerPathData(Vector3 userPosition, Vector3 footPosition, Quaternion userRotation, Vector3 headPosition, Quaternion headRotation, bool isTeleport,
                        float time, float totalTime)
        {
            this.position = userPosition;
            this.footPosition = footPosition;
            this.rotation = userRotation;
            this.headPosition = headPosition;
            this.headRotation = headRotation;
            this.isTeleport = isTeleport;
            this.time = time;
            this.totalTime = totalTime;

        }

        /// <summary>
        /// Static file size of this struct, needed for binary file writing.
        /// </summary>
        /// <value>The file size.</value>
        public static int serializedSize
        {
            get
            {
                // Must equal the bytes AppendToWriter writes. If each float takes 4 bytes and the
                // bool takes 1, that is 77 bytes: three Vector3 of 12 bytes (36), two Quaternion
                // of 16 bytes (32), one bool (1) and two floats (8).
                return _serializedSize;
            }
        }

        /// <summary>
        /// Gets the CSV header of exported data for CSV files. 
        /// </summary>
        /// <returns>The CSV header.</returns>
        public static string GetCSVHeader()
        {
            // Column order must stay in step with AppendToCSV.
            return "position;footPosition;rotation;headPosition;headRotation;isTeleport;time;totalTime";
        }

        /// <summary>
        /// Determines whether the current object changed because if was a copy form the last added.
        /// </summary>
        /// <returns><c>true</c> if its changed; otherwise, <c>false</c>.</returns>
        /// <param name="user">The given user</param>
        /// <param name="positionOffset">The offset between the last player position and new one</param>
        /// <param name="rotationOffset">The offset between the last player rotation and new one</param>
        public bool IsChanged(IUser user, float positionOffset, float rotationOffset)
        {
            // Any one of the four checks exceeding its limit is enough, and later checks are
            // skipped once one has passed. The comparisons are strict, so a distance or angle
            // exactly equal to the offset counts as unchanged. With zero offsets, any difference
            // counts. Foot position and teleport state are not compared.
            bool changed = false;
            if (Vector3.Distance(user.transform.position, this.position) > positionOffset)
            {
                changed = true;
            }
            if (!changed && Vector3.Distance(user.head.transform.position, this.headPosition) > positionOffset)
            {
                changed = true;
            }
            // Quaternion.Angle returns degrees, so rotationOffset is in degrees.
            if (!changed && Quaternion.Angle(user.transform.rotation, this.rotation) > rotationOffset)
            {
                changed = true;
            }
            if (!changed && Quaternion.Angle(user.head.transform.rotation, this.headRotation) > rotationOffset)
            {
                changed = true;
            }
            return changed;
        }

        /// <summary>
        /// Converts this struct to binary data and appends it to the given stream.
        /// </summary>
        /// <param name="sw">A Serialization Writer object initialized on a FileStream object.</param>
        public void AppendToWriter(SerializationWriter sw)
        {
            // This write order must match the read order in GetSerializedData and the size in
            // serializedSize, or every record after the first is read misaligned.
            sw.Write(position);
            sw.Write(footPosition);
            sw.Write(rotation);
            sw.Write(headPosition);
            sw.Write(headRotation);
            sw.Write(isTeleport);
            sw.Write(time);
            sw.Write(totalTime);
        }

        /// <summary>
        /// Converts this object into a CSV string.
        /// </summary>
        /// <returns>The CSV string.</returns>
        public string AppendToCSV()
        {
            StringBuilder csv = new StringBuilder();
            //format is position, footPosition, rotation, headPosition, headRotation, isTeleport, time, totalTime
            csv.Append(this.position.ToString("F4"));
            // Semicolons separate columns because the vector strings themselves contain commas,
            // for example "(1.0000, 2.0000, 3.0000)".
            csv.Append(";");
            csv.Append(this.footPosition.ToString("F4"));
            csv.Append(";");
            // Rotations are exported as Euler angles in degrees with four decimals. The binary
            // stream keeps the full quaternion instead.
            csv.Append(this.rotation.eulerAngles.ToString("F4"));
            csv.Append(";");
            csv.Append(this.headPosition.ToString("F4"));
            csv.Append(";");
            csv.Append(this.headRotation.eulerAngles.ToString("F4"));
            csv.Append(";");
            // The bool and float values are appended without an explicit format.
            csv.Append(this.isTeleport);
            csv.Append(";");
            csv.Append(this.time);
            csv.Append(";");
            csv.Append(this.totalTime);
            return csv.ToString();
        }

        /// <summary>
        /// Converts a binary data of a player's data into a struct.
        /// </summary>
        /// <returns>The serialized data.</returns>
        /// <param name="sr">A Serialization Reader object initialized on a FileStream.</param>
        public static PlayerPathData GetSerializedData(SerializationReader sr)
        {
            // C# evaluates arguments left to right, so the reads happen in the order
            // AppendToWriter wrote them. The constructor parameter order matches that order.
            return new PlayerPathData(sr.ReadVector3(), sr.ReadVector3(), sr.ReadQuaternion(), sr.ReadVector3(), sr.ReadQuaternion(), sr.ReadBoolean(), sr.ReadSingle(), sr.ReadSingle());
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to the current <see cref="PlayerPathData"/>.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with the current <see cref="PlayerPathData"/>.</param>
        /// <returns><c>true</c> if the specified <see cref="System.Object"/> is equal to the current
        /// <see cref="PlayerPathData"/>; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            return (obj is PlayerPathData) && (this == (PlayerPathData)obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance that is suitable for use in hashing algorithms and data structures such as a hash table.</returns>
        public override int GetHashCode()
        {
            // Only position, footPosition, rotation and isTeleport feed the hash. Head data and
            // times do not affect it.
            int hash = 13;
            hash = hash * 7 + position.GetHashCode();
            hash = hash * 7 + footPosition.GetHashCode();
            hash = hash * 7 + rotation.GetHashCode();
            hash = hash * 7 + isTeleport.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Determines whether one PlayerPathData is equal to another PlayerPathData.
        /// </summary>
        /// <param name="ppd1">The player path data 1.</param>
        /// <param name="ppd2">The player path data 2.</param>
        public static bool operator ==(PlayerPathData ppd1, PlayerPathData ppd2)
        {
            if (object.ReferenceEquals(ppd1, ppd2))
            {
                return true;
            }
            // Casting to object keeps these null checks from calling this operator again.
            if (((object)ppd1 == null) || ((object)ppd2 == null))
            {
                return false;
            }
            return ppd1.position.Equals(ppd2.position) && ppd1.footPosition.Equals(ppd2.footPosition)
                && ppd1.rotation.Equals(ppd2.rotation) && ppd1.headPosition.Equals(ppd2.headPosition)
                && ppd1.headRotation.Equals(ppd2.headRotation) && ppd1.isTeleport == ppd2.isTeleport
                && ppd1.time.Equals(ppd2.time) && ppd1.totalTime.Equals(ppd2.totalTime);
        }

        /// <summary>
        /// Determines whether one PlayerPathData is not equal to another PlayerPathData.
        /// </summary>
        /// <param name="ppd1">The player path data 1.</param>
        /// <param name="ppd2">The player path data 2.</param>
        public static bool operator !=(PlayerPathData ppd1, PlayerPathData ppd2)
        {
            // Defined through == so that the two operators always give opposite results.
            return !(ppd1 == ppd2);
        }
    }
}
