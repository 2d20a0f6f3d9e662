/*
 * Requests a license activation response over HTTP from a fixed host and port and returns it as
 * normalized text. Activate builds the URL path from the dongle ID plus an optional application ID
 * and target, then downloads through a WebClient subclass with a five-second timeout. It decodes
 * escaped non-ASCII characters and strips line breaks from the response. Errors are logged to
 * Unity and produce an empty string.
 */
using System;
using System.Diagnostics;
using System.Net;

namespace ZALRAZO.Unity.License
{
	public class Network
	{
		const string HOSTNAME = "licensing-server.example";
		const int PORT = 7337;
		const string DEFAULT_USER_AGENT = "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.110 Safari/537.36";

		static string _userAgent = null;
		public static string userAgent
		{
			// Null or empty falls back to the default, so assigning an empty string restores it.
			get { return string.IsNullOrEmpty(_userAgent) ? DEFAULT_USER_AGENT : _userAgent; }
			set { _userAgent = value; }
		}

		public static string Activate(string publicDongleID, ushort applicationID = 0, string target = null)
		{
			string json = string.Empty;
			try
			{
				string URL = String.Format("http://{0}:{1}/license/{2}", HOSTNAME, PORT, publicDongleID);
				// Target is appended only after a nonzero applicationID: ID 12 with target "x"
				// ends the path in /12/x, while ID 0 drops both.
				if (applicationID > 0)
				{
					URL += String.Format("/{0}", applicationID);
					if (!string.IsNullOrEmpty(target))
					{
						URL += String.Format("/{0}", target);
					}
				}

				using (RestClient client = new RestClient())
				{
					client.Headers.Add("user-agent", userAgent);
					json = client.DownloadString(URL);
					json = Utils.StringEx.DecodeEncodedNonAsciiCharacters(json);	// Obligatoire pour le retour à la ligne en UTF-8 côté serveur (activation.exe)
					json = Utils.StringEx.RemoveLineBreaks(json);						// Obligatoire pour le format TEXT
				}
			}
			catch (Exception ex)
			{
				UnityEngine.Debug.LogException(ex);
			}
			return json;
		}

		static Utils.Log.ILogger _logger = null;
		public static Utils.Log.ILogger logger
		{
			get
			{
				// Resolved lazily; stays null and is queried again while no ILogging
				// implementation is registered.
				if (_logger == null)
				{
					var logging = Utils.Implementator.Get<Utils.Log.ILogging>();
					if (logging != null)
					{
						_logger = logging.Get("UnityLogger","LICENSE_NETWORK");
					}
				}

				return _logger;
			}
		}

		/// <summary>
		/// Calls are removed unless DEBUG_LICENSE is defined where the caller is compiled.
		/// </summary>
		[Conditional("DEBUG_LICENSE")]
		public static void Log(string format, params object[] paramList)
		{
			logger.Info(format, paramList);
		}

		[Conditional("DEBUG_LICENSE")]
		public static void LogError(string format, params object[] paramList)
		{
			logger.Error(format, paramList);
		}

		private class RestClient : WebClient
		{
			const int TIMEOUT_MS = 5000;

			protected override WebRequest GetWebRequest(Uri uri)
			{
				WebRequest webRequest = base.GetWebRequest(uri);
				webRequest.Timeout = TIMEOUT_MS;;
				return webRequest;
			}
		}
	}
}
