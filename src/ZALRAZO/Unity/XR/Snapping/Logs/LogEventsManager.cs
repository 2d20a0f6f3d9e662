/*
 * Keeps every LogEvents category under its name-and-description hash and records the session's
 * start time and frame, which LogEvents subtracts to get relative times. StartLogger should run
 * before entries arrive. FinalizeLogFile writes a JSON export to a temp file and a CSV export to
 * the given folder, then passes the JSON to Report.Generate to produce the PDF and HTML files.
 * Categories with no entries are left out of both exports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ZALRAZO.Unity;
using ZALRAZO.Unity.Serialization;
using ZALRAZO.Utils.JSON;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Snapping.Logs
{
	public sealed class LogEventsManager : ILoggerManager
    {
        private const int JSON_VERSION = 1;

        /// <summary>
        /// Keyed by LogEvents.GetHashCode, so categories with the same name and description share
        /// one slot.
        /// </summary>
        private Dictionary<int, LogEvents> elements;
        public float startTime { get; private set; }
        public int startFrame { get; private set; }

        public LogEventsManager()
		{
			elements = new Dictionary<int, LogEvents>(20);
		}
		
		public List<LogEvents> GetElements()
		{
			return elements.Values.ToList();
		}

        public void StartLogger()
        {
            startTime = Time.time;
            startFrame = Time.frameCount;
        }

        /// <summary>
        /// Returns the instance already stored when the hash exists. Callers should keep the
        /// returned object rather than their argument.
        /// </summary>
        public LogEvents RegisterElement(LogEvents element)
        {
            int hash = element.GetHashCode();
            if(!elements.ContainsKey(hash))
            {
                elements.Add(hash, element);
                return element;
            }
            else
            {
                return elements[hash];
            }
        }

        /// <summary>
        /// A hash that was never registered is ignored without error.
        /// </summary>
        public void AddElement(int hash, string message)
        {
            if (elements.ContainsKey(hash))
            {
                elements[hash].AddElement(message);
            }
        }

        #region Finalize
        public void FinalizeLogFile(string rootFolder)
        {
            string outputPath = Path.Combine(rootFolder, "CompleteLog.pdf");
            string outputCSVPath = Path.Combine(rootFolder, "CompleteLog.csv");
            string outputHtmlPath = Path.Combine(rootFolder, "CompleteLog.html");
            // GetTempFileName creates an empty temp file. Adding ".json" gives a separate path for
            // the export.
            string tempOutputPath = string.Format("{0}.json", Path.GetTempFileName());
            // Runs before Report.Generate so its input file exists. Its own errors are only
            // logged, so the CSV export and the report still run.
            ExportCompleteLog(tempOutputPath);
            ExportCompleteCSVLog(outputCSVPath);
            Report.Generate(@"completeLog.html", outputPath, outputHtmlPath, tempOutputPath, false, false, true);
        }

        private void ExportCompleteCSVLog(string file)
        {
            // Encoding.Unicode writes UTF-16 little-endian text.
            using (StreamWriter sw = new StreamWriter(File.Create(file), Encoding.Unicode))
            {
                sw.WriteLine("CompleteLog");
                var logElements = GetElements();
                foreach (var logReader in logElements)
                {
                    // Empty categories are skipped so no header is written without rows.
                    if (logReader.count <= 0)
                        continue;

                    StringBuilder sb = new StringBuilder();
                    sb.Append("Category name: ");
                    sb.Append(logReader.name);
                    sb.Append(";Description ");
                    sb.Append(logReader.description);
                    sw.WriteLine(sb.ToString());
                    // Each category gets its own header line and rows, and two blank lines
                    // separate it from the next category.
                    sw.WriteLine(CSVParser.GetObjectHeader(typeof(LogElement)));
                    var elements = logReader.elements;
                    foreach (var element in elements)
                    {
                        sw.WriteLine(CSVParser.ParseObject(element));
                    }

                    sw.WriteLine();
                    sw.WriteLine();
                }
            }
        }

		private void ExportCompleteLog(string file)
		{
			try
			{
				JSONNode root = new JSONClass();
				JSONNode levels = root["logs"].AsArray;

				var logElements = GetElements();
				foreach (var logReader in logElements)
				{
					if(logReader.count <= 0)
						continue;

					// Each non-empty category becomes an object holding its name, its description
					// and an array of its elements.
					JSONNode level = levels["log"].AsObject;
					level["name"] = logReader.name;
					level["description"] = logReader.description;
					JSONNode logElementsNode = level["logElements"].AsArray;

					var elements = logReader.elements;
					foreach (var element in elements)
					{
						JSONNode logElement = logElementsNode["logitem"].AsObject;
						// F3 keeps three decimals. For example, 1.23456 becomes "1.235".
						logElement["time"] = element.time.ToString("F3");
						logElement["frame"].AsInt = element.frame;
						logElement["name"] = element.name;
						logElement["subTime"] = element.subTime.ToString("F3");
					}					
				}

				//Export Data to json file.
				if(!string.IsNullOrEmpty(file))
					File.WriteAllText(file, root.ToString(JSONFormat.PrettyPrint));
			}
			catch(Exception e)
			{
				// Failures are logged and not rethrown, so the caller carries on.
				Debug.LogException(e);
			}
		}        
        #endregion
    }
}
