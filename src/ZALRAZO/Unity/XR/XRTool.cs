/*
 * Deletes the current product's Unity shader cache folder under LocalAppData Temp, and returns
 * whether the folder existed and was deleted.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using ZALRAZO.Utils.IO;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
	using Environment = System.Environment;
	[AddComponentMenu("ZALRAZO/XR/Tool (XRTool)")]
	public class XRTool : MonoBehaviour
	{
		/// <summary>
		/// Deletes and cleans current unity shader cache (Temp/CompanyName/ProductName/UnityShaderCache)
		/// </summary>
		public static bool ClearUnityShaderCache()
		{
			bool deleted = false;

			// Dots in the company and product names are replaced with underscores; for example,
			// company "A.B" gives folder "A_B".
			string shaderCachePath = PathEx.CombinePaths(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Temp", Regex.Replace(Application.companyName, @"\.", "_"), Regex.Replace(Application.productName, @"\.", "_"), "UnityShaderCache");
			
			Debug.LogFormat("Deleting {0}", shaderCachePath);

			// A missing folder returns false without error. An existing one is deleted together
			// with everything inside it.
			if (Directory.Exists(shaderCachePath))
			{
				Directory.Delete(shaderCachePath, true);
				deleted = true;
			}
			return deleted;
		}
	}
}
