/*
 * Binary-serializable file that holds a list of snapping settings data. The serialization
 * constructor and GetObjectData mirror each other: base data first, then a version number, then
 * the list.
 */
namespace ZALRAZO.Unity.XR.Snapping
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
 
    using ZALRAZO.Unity.Serialization;
    using ZALRAZO.Utils.JSON;

    [Serializable]
    public class SnappingDataFile : BaseFile, ISerializable
    {
        public const string __TYPE = "SnappingDataFile";

        public List<SnappingSettingsData>  data;

        const int  __VERSION = 1;

        public SnappingDataFile() {}

        /// <summary>
        /// Reads must follow the order GetObjectData writes in: base data, the version int, then
        /// the list.
        /// </summary>
        public SnappingDataFile(SerializationInfo info, StreamingContext context)
        {
            ZALRAZO.Unity.Serialization.SerializationReader reader = ReadBase(info, context);

            int version = reader.ReadInt32();

            this.data = reader.ReadSnappingSettingsDataList();
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            ZALRAZO.Unity.Serialization.SerializationWriter writer = WriteBase(info, context);

            writer.Write(__VERSION);

            SnappingSettingsDataExtension.Write(writer, this.data);

            // Called last, once the base data, version and list are all in writer.
            writer.AddToInfo(info);
        }
    }
}
