/*
 * Static path and session helpers for the application. They resolve folders under the executable,
 * the data folder, Roaming AppData and a configurable root, and many getters create their
 * directory as a side effect of being read. The root path is cached after its first read, which
 * reads or writes root.json in the system folder. The session id is built once from sessionTime
 * and the manifest's application name, and is cleared by ResetSessionID or OnApplicationQuit.
 * Logging goes through a lazily fetched ILogger, and its calls are kept only when DEBUG_XR is
 * defined.
 */
using System;
using System.IO;
using UnityEngine;
using ZALRAZO.Utils;
using ZALRAZO.Utils.JSON;
using ZALRAZO.Utils.IO;
using Microsoft.Win32;
using System.Reflection;
using ZALRAZO.Utils.Log;
using ILogger = ZALRAZO.Utils.Log.ILogger;

namespace ZALRAZO.Unity.XR
{
	using Environment = System.Environment;
	// Environment paths and logs utility ZALRAZO/XR
	[AddComponentMenu("ZALRAZO/XR/Environment (XREnvironment)")]
	public class XREnvironment :
	#region Heritage
	Defines
	{

		#endregion Heritage
		//****************************************************************************//

		#region Destroy
		[NonSerialized]
		private static string _rootPath;
		/// <summary>
		/// Cached after the first successful registry read; it stays null until a value is found.
		/// </summary>
		private static string _pythonExePath;

		/// <summary>
		/// File name that manifestFile joins onto manifestPath.
		/// </summary>
		public const string MANIFEST_FILENAME = "manifest.json";

		/// <summary>
		/// Clears every cached static so that a later run in the same loaded process recomputes the
		/// root, Python path, session time and session id instead of reusing them.
		/// </summary>
		private void OnApplicationQuit()
		{
			_rootPath = null;
			_pythonExePath = null;
			_sessionTime = null;
			_sessionID = null;
			_sessionApplicationName = null;

			// With an empty sessionName, sessionPath has no extra folder between the application
			// name and the session id.
			sessionName = string.Empty;
		}

		#endregion
		//****************************************************************************//

		#region Variables


		public static string buildPath
		{
			get
			{
				// Build folder beside the executable (or beside Assets in the editor), created on
				// every read.
				string path = Path.Combine(appExePath, "Build");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static string distPath
		{
			get
			{
				string path = Path.Combine(appExePath, "Dist");
				Directory.CreateDirectory(path);
				return path;
			}
		}


		public static string manifestRelativePath
		{
			get
			{
				// A relative path, so it resolves against the process's current directory; it is
				// created on every read.
				string path = "Assets/Manifest";
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static string manifestPath
		{
			get
			{
				// In the editor the manifest folder is Assets/Manifest and is created if missing.
				// In a player it is the executable's folder, and nothing is created.
				if (PlayMode.isEditor)
				{
					string path = Path.Combine(UnityEngine.Application.dataPath, "Manifest");
					Directory.CreateDirectory(path);
					return path;
				}
				else
				{
					return appExePath;
				}
			}
		}

		public static string systemPath
		{
			get
			{
				// Roaming AppData plus a fixed subfolder, created on every read. root.json,
				// user.json and homography.json live here.
				string systemPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

				systemPath = PathEx.CombinePaths(systemPath, "ZALRAZO/XR");
				Directory.CreateDirectory(systemPath);

				return systemPath;
			}
		}

		public static string rootPath
		{
			get
			{
				// Computed once per run. The default is Documents/ZALRAZO, but an existing
				// root.json in the system folder takes over; if none exists, one is written with
				// the default so later runs read the same root.
				if (string.IsNullOrEmpty(_rootPath))
				{
					string userRootPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
					_rootPath = Path.Combine(userRootPath, "ZALRAZO");

					if (File.Exists(rootFile))
					{
						try
						{
							string content = File.ReadAllText(rootFile);
							JSONNode rootNode = JSONNode.Parse(content);
							if (rootNode != null)
							{
								// If the stored value comes back null or empty, the IsNullOrEmpty
								// check above makes the next read repeat the whole lookup.
								_rootPath = rootNode["root"];
							}
						}
						catch (Exception e)
						{
							// A read or parse failure is only logged, and the Documents default
							// assigned above is kept.
							Debug.LogException(e);
						}
					}
					else
					{
						try
						{
							// Writes the default root with some metadata. A write failure is
							// logged, and the default is still returned for this run.
							JSONNode rootNode = new JSONClass();
							rootNode["version"].AsInt = 1;
							rootNode["date"] = DateTime.Now.ToString("yyyy/MM/dd");
							rootNode["time"] = DateTime.Now.ToString("HH:mm");
							rootNode["author"]["name"] = "Alex Martin";
							rootNode["author"]["company"] = "ZALRAZO";
							rootNode["root"] = _rootPath;

							File.WriteAllText(rootFile, rootNode.ToString(JSONFormat.PrettyPrint));
						}
						catch (Exception e)
						{
							Debug.LogException(e);
						}
					}
				}
				return _rootPath;
			}
		}

		public static string userRootPath
		{
			get
			{
				// These three root subfolders are only combined here and are not created.
				string path = Path.Combine(rootPath, "Utilisateurs");
				return path;
			}
		}

		public static string appRootPath
		{
			get
			{
				string path = Path.Combine(rootPath, "Applications");
				return path;
			}
		}

		public static string toolRootPath
		{
			get
			{
				string path = Path.Combine(rootPath, "Outils");
				return path;
			}
		}

		public static string appExePath
		{
			get
			{
				// Parent of Application.dataPath: the project folder in the editor, and the folder
				// holding the executable in a player.
				string path = Directory.GetParent(UnityEngine.Application.dataPath).FullName;
				return path;
			}
		}

		public static string pythonExePath
		{
			get
			{
				// Looks only under the current user's registry hive. A missing key or value leaves
				// the cache null, so the lookup runs again on the next read.
				if (_pythonExePath == null)
				{
					RegistryKey pythonToolKey = Registry.CurrentUser.OpenSubKey("Software\\ZALRAZO\\Tools");

					if (pythonToolKey != null)
					{
						if (pythonToolKey.GetValue("python") != null)
							_pythonExePath = (pythonToolKey.GetValue("python") as string);
						pythonToolKey.Close();
					}
				}
				// Logs an error on every read while the path is unknown or the file no longer
				// exists, but still returns the value, which may be null.
				if (_pythonExePath == null || !File.Exists(_pythonExePath))
				{
					Debug.LogErrorFormat("Python path not found at {0}, did you run TOOLS_Python_Setup_*.exe ?", _pythonExePath);
				}

				return _pythonExePath;
			}
		}

		public static string systemUserFile
		{
			get
			{
				// Fixed file names appended to systemPath with a forward slash.
				string path = systemPath + "/user.json";
				return path;
			}
		}

		public static string homographyFile
		{
			get
			{
				string path = systemPath + "/homography.json";
				return path;
			}
		}

		public static string rootFile
		{
			get
			{
				string path = systemPath + "/root.json";
				return path;
			}
		}

		public static string manifestFile
		{
			get
			{
				string path = PathEx.CombinePaths(manifestPath, MANIFEST_FILENAME);
				return path;
			}
		}

		public static string GetDistFile(string productName)
		{
			// Produces Dist/<productName>/app.iss. distPath creates Dist, but the product
			// subfolder is not created here.
			string path = PathEx.CombinePaths(distPath, productName, "app.iss");
			return path;
		}

		[NonSerialized]
		private static DateTime? _sessionTime;
		/// <summary>
		/// The first read fixes the timestamp for the session. ResetSessionID or quitting clears
		/// it, so the next read takes the current time.
		/// </summary>
		public static DateTime sessionTime
		{
			get
			{
				if (_sessionTime == null)
				{
					_sessionTime = DateTime.Now;
				}
				return (DateTime)_sessionTime;
			}
		}

		[NonSerialized]
		public static string sessionName = string.Empty;

		[NonSerialized]
		private static string _sessionID;
		[NonSerialized]
		private static string _sessionApplicationName;

		public static string sessionPath
		{
			get
			{

				// The id is built only while none is cached, so repeated reads return the same
				// folder until a reset.
				if (_sessionID == null)
				{
					// The default application name is the last folder name of appExePath. A
					// non-empty applicationName in the manifest file replaces it.
					_sessionApplicationName = Path.GetFileName(appExePath);

					if (File.Exists(manifestFile))
					{
						Manifest.Data data = new Manifest.Data();
						data.Load(manifestFile);

						if (!string.IsNullOrEmpty(data.applicationName))
						{
							_sessionApplicationName = data.applicationName;
						}
					}

					var year = sessionTime.ToString("yyyy");
					// Weekday and month abbreviations use French culture, so the folder name does
					// not depend on the machine's locale.
					var day = sessionTime.ToString("ddd", new System.Globalization.CultureInfo("fr-FR"));
					var daynumber = sessionTime.ToString("dd");
					var month = sessionTime.ToString("MMM", new System.Globalization.CultureInfo("fr-FR"));
					var hours = sessionTime.ToString("HH");
					var minuts = sessionTime.ToString("mm");
					var seconds = sessionTime.ToString("ss");

					// Layout: year, space, month abbreviation immediately followed by the
					// two-digit day and weekday abbreviation, space, hours "h" minutes, space,
					// seconds "s".
					_sessionID = String.Format("{0} {1}{2}{3} {4}h{5} {6}s", year, month, daynumber, day, hours, minuts, seconds);
				}

				// The result is relative: appName/sessionName/sessionId. With an empty
				// sessionName, Path.Combine returns just appName/sessionId.
				string logPath = Path.Combine(sessionName, _sessionID);
				logPath = Path.Combine(_sessionApplicationName, logPath);

				return logPath;
			}
		}

		/// <summary>
		/// Returns true only if an id existed. It clears both the id and the time, so the next
		/// sessionPath read gets a new timestamp.
		/// </summary>
		public static bool ResetSessionID()
		{
			bool reset = false;

			if (_sessionID != null)
			{
				reset = true;
				_sessionID = null;
				_sessionTime = null;
			}

			return reset;
		}

		public static string sessionLogPath
		{
			get
			{
				// Relative path; the Logs folder is not created here.
				string path = Path.Combine(sessionPath, "Logs");
				return path;
			}
		}

		public static string activitiesPath
		{
			get
			{
				// The standalone location is evaluated first even in the editor, so
				// productDataPath and companyDataPath create their folders before the editor path
				// may replace it.
				string path = Path.Combine(productDataPath, "ZALRAZO/Activities");

				if (UnityEngine.Application.isEditor && !simulateStandalone)
				{
					path = Path.Combine(appExePath, "ZALRAZO/Activities");
				}
				// Whichever location is chosen is created if missing.
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}
				return path;
			}
		}


		/// <summary>
		/// PlayerPrefs key under which the editor toggle is persisted, as 1 or 0.
		/// </summary>
		private const string SIMULATE_STANDALONE_REG_KEY = "ZALRAZO.Unity.XR.XREnvironment.simulateStandalone";
		private static bool? _simulateStandalone;
		/// <summary>
		/// Used in Editor to force using standlaone path
		/// </summary>
		public static bool simulateStandalone
		{
			get
			{
				// Outside the editor this is always false. In the editor, PlayerPrefs is read once
				// (default 0 means false) and the result is cached for later reads.
				bool simulate = false;
				if (UnityEngine.Application.isEditor)
				{
					if (_simulateStandalone != null)
					{
						simulate = (bool)_simulateStandalone;
					}
					else
					{
						_simulateStandalone = (UnityEngine.PlayerPrefs.GetInt(SIMULATE_STANDALONE_REG_KEY, 0) == 1);
						simulate = (bool)_simulateStandalone;
					}
				}
				return simulate;
			}
			set
			{
				// The setter updates both the cache and PlayerPrefs, but outside the editor the
				// getter ignores them.
				_simulateStandalone = value;
				UnityEngine.PlayerPrefs.SetInt(SIMULATE_STANDALONE_REG_KEY, value ? 1 : 0);
			}
		}
		public static string commonProductName
		{
			get
			{
				string commonProductName = string.Empty;

				// Looks for a Manifest in the loaded scenes. If there is none, an empty name is
				// returned.
				Manifest manifest = UnityEngine.Object.FindObjectOfType<Manifest>();

				if (manifest)
				{
					commonProductName = Manifest.GetCommonProductName(manifest.data);
				}

				return commonProductName;
			}
		}
		public static string productName
		{
			get
			{
				string productName = UnityEngine.Application.productName;
				return productName;
			}
		}
		public static string productDataPath
		{
			get
			{
				string path = PathEx.CombinePaths(companyDataPath, commonProductName);
				Directory.CreateDirectory(path);
				return path;
			}
		}
		public static string companyDataPath
		{
			get
			{
				// Roaming AppData plus Application.companyName, created on every read.
				string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				path = PathEx.CombinePaths(path, UnityEngine.Application.companyName);
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static string version
		{
			get
			{
				// Version of the assembly that contains this class.
				return Assembly.GetExecutingAssembly().GetName().Version.ToString();
			}
		}

		#endregion
		//****************************************************************************//

		#region Log
		
		private static ILogger _logger;
		public static ILogger logger
		{
			get
			{
				// Fetched lazily from the registered ILogging implementation. If none is
				// registered, it stays null and the lookup is tried again on the next read.
				if (_logger == null)
				{
					ILogging logging = Implementator.Get<ILogging>();
					if (logging!=null)
					{
						_logger = logging.Get("UnityLogger", "XR");
					}
				}

				return _logger;
			}
		}
		
		/// <summary>
		/// Calls to these methods are compiled out unless DEBUG_XR is defined. "new" hides
		/// base-class members of the same name.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG_XR")]
		public new static void Log(string format, params object[] paramList)
		{
			logger.Info(format, paramList);
		}
		
		[System.Diagnostics.Conditional("DEBUG_XR")]
		public new static void LogWarning(string format, params object[] paramList)
		{
			logger.Warn(format, paramList);
		}
		
		[System.Diagnostics.Conditional("DEBUG_XR")]
		public static new void LogError(string format, params object[] paramList)
		{
			logger.Error(format, paramList);
		}
		#endregion

	}
}
