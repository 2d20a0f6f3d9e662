/*
 * Records which object each hand snaps to during a session, writing the data to a binary .shl file
 * and to a CSV file in the logs folder. StartLogger creates both files with their headers. After
 * that, each AddNewEntry for a hand first appends that hand's previous entry to both files and
 * then starts a new one. An entry therefore reaches disk only when it is replaced, and the latest
 * entry for each hand stays in memory. GetObjectData serializes every entry in memory, including
 * these current ones.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using ZALRAZO.Unity.Serialization;
using ZALRAZO.Unity.XR.UI;

namespace ZALRAZO.Unity.XR.Snapping.Logs
{
    public class SnappingHandsLogger : BaseFile, ILoggerManager
	{
		public const string __SAVE_FOLDER = "ZALRAZO/PlayerPath/";
		public const string __EXTENSION = ".shl";
		public const float __EPSILON = 0.05f;
		
		/// <summary>
		/// Every entry created since StartLogger, including the two current ones.
		/// </summary>
		private List<SnappingHandsData> _data;
		/// <summary>
		/// The latest entry for each hand. It is written to the files only when the next entry for
		/// the same hand replaces it.
		/// </summary>
		private SnappingHandsData _currentLeftHand;
		private SnappingHandsData _currentRightHand;
		
		private string _path;
		private string _csvPath;
		public float startTime { get; private set; }
        public int startFrame { get; private set; }

        public SnappingHandsLogger() : base()
		{}
		
		public SnappingHandsLogger(SerializationInfo info, StreamingContext context) : base()
		{
			SerializationReader reader = SerializationReader.GetReader(info);
			base.ReadBase(ref reader);
			int count = reader.ReadInt32();
		}

		/// <summary>
		/// The file name is fixed, and File.Create in StartLogger truncates it, so each session
		/// overwrites the previous file.
		/// </summary>
		private string GetReplayFilename()
		{
			string filename = "snappingHandsData";
            filename = string.Format("{0}{1}", filename, __EXTENSION);
			string path = System.IO.Path.Combine(SnappingOptions.GetLogsFolder(), filename);
			return path;
		}
		
		private string GetReplayCSVFilename()
		{
			string filename = "snappingHandsData";
            filename = string.Format("{0}.csv", filename);
			string path = System.IO.Path.Combine(SnappingOptions.GetLogsFolder(), filename);
			return path;
		}

        public void StartLogger()
        {
            _data = new List<SnappingHandsData>();
            _path = GetReplayFilename();
            // The binary file starts with a header naming the current user, followed by the
            // SnappingHandsData record size.
            using (SerializationWriter writer = new SerializationWriter(File.Create(_path)))
            {
                SerializationHeader header = new SerializationHeader();
                header.creationAuthor = RetrieveUserName();
                header.firstCreation = true;
                header.lastAuthor = header.creationAuthor;
                writer.Write(header);
                writer.Write(SnappingHandsData.__SIZE);
            }
            _csvPath = GetReplayCSVFilename();
            // The CSV file holds the header in CSV form, then a blank line, then the column titles
            // that the appended rows follow.
            using (StreamWriter sw = new StreamWriter(File.Create(_csvPath), Encoding.Unicode))
            {
                SerializationHeader header = new SerializationHeader();
                header.creationAuthor = RetrieveUserName();
                header.firstCreation = true;
                header.lastAuthor = header.creationAuthor;
                sw.WriteLine(header.GetCSVFormat());
                sw.WriteLine();
                sw.WriteLine(CSVParser.GetObjectHeader(typeof(SnappingHandsData)));
            }
            // Set after the files are written. Entry times and frames are measured from here.
            startTime = UnityEngine.Time.time;
            startFrame = UnityEngine.Time.frameCount;
        }

        public void FinalizeLogFile(string logsFolder)
        {
        }
		
		#region Serialization
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            SerializationWriter writer = SerializationWriter.GetWriter();
            base.WriteBase(ref writer);
            // The written order is base data, entry count, record size, then the entries.
            writer.Write(_data.Count);
            // This constant is written after the count, mirroring the one written in StartLogger's
            // file header.
            writer.Write(SnappingHandsData.__SIZE);
            for (int i = 0; i < _data.Count; i++)
            {
                _data[i].Write(ref writer);
            }
            writer.AddToInfo(info);
        }
        #endregion
		
		/// <summary>
		/// StartLogger must have run first, because _data is created there. Any side other than
		/// Left is treated as the right hand.
		/// </summary>
		public void AddNewEntry(Side side, int snappingGUID, string objectName)
		{
            if (side == Side.Left)
            {
                if (_currentLeftHand != null)
                {
                    AppendData(_currentLeftHand);
                }
                // The entry is added to _data at once but written to the files only when replaced.
                _currentLeftHand = new SnappingHandsData(side, NotifyManager.instance.activeUser.GetHand(side), snappingGUID, objectName, (UnityEngine.Time.time - startTime), UnityEngine.Time.frameCount - startFrame);
				_data.Add(_currentLeftHand);
			}
            else
            {
                if (_currentRightHand != null)
                {
                    AppendData(_currentRightHand);
                }
                _currentRightHand = new SnappingHandsData(side, NotifyManager.instance.activeUser.GetHand(side), snappingGUID, objectName, (UnityEngine.Time.time - startTime), UnityEngine.Time.frameCount - startFrame);
				_data.Add(_currentRightHand);
			}
		}

        private void AppendData(SnappingHandsData data)
        {
            // FileMode.Append opens the file and writes after its existing content, creating the
            // file if it doesn't exist.
            using (SerializationWriter writer = new SerializationWriter(new FileStream(_path, FileMode.Append)))
            {
                data.Write(writer);
            }

            using (StreamWriter sw = new StreamWriter(new FileStream(_csvPath, FileMode.Append), Encoding.Unicode))
            {
                sw.WriteLine(data.AppendToCSV());
            }
        }
		
		/// <summary>
		/// An AddNewEntry for the same side must come first, or the current entry is still null.
		/// </summary>
		public void EvaluateHand(Side side)
		{
            if (side == Side.Left)
            {
                _currentLeftHand.Evaluate();
            }
            else
            {
                _currentRightHand.Evaluate();
            }
		}
		
		public static string RetrieveUserName()
		{
			string username = string.Empty;
			// FindObjectsOfTypeAll also finds inactive objects. The first UIUser found supplies
			// the name, and an empty string is returned when there is none.
			UIUser[] users = UnityEngine.Resources.FindObjectsOfTypeAll<UIUser>();
			if(users.Length > 0)
			{
				username = users[0].userName.text;
			}
			return username;
		}
	}
}
