/*
 * Saves an activity log as JSON and hands that file to the shared report generator in
 * ZALRAZO.Unity; a null log does nothing.
 */
using System.IO;
using UnityEngine;

namespace ZALRAZO.Unity.Activity
{
    public class Report : MonoBehaviour
    {
        /// <summary>
        /// Generate Log Report
        /// </summary>
        public static void Generate(Log activity, string templateFile = "template.html", string pdfFile = null, string htmlFile = null, string jsonFile = null, bool dumpJson = false, bool previewHtml = false, bool tempJsonFile = false)
        {
            if (activity != null)
            {
                // Write Log
                if (string.IsNullOrEmpty(jsonFile))
                {
                    // Without a JSON path, a temporary path is used and flagged as temporary to
                    // the generator.
                    jsonFile = Path.GetTempFileName() + ".json";
                    tempJsonFile = true; // force temp file
                }
                activity.Save(jsonFile);

                // Log may be writable now, generate data
                ZALRAZO.Unity.Report.Generate(templateFile, pdfFile, htmlFile, jsonFile, dumpJson, previewHtml, tempJsonFile);
            }
        }
    }
}
