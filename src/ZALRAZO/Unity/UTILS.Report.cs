/*
 * Builds a report by running a Python script through the configured interpreter, passing a JSON
 * input path, an HTML template and optional HTML and PDF output paths as command-line flags.
 * Generate fills in temporary JSON and HTML paths when the caller gives none. It then waits a
 * bounded time for the child process and both of its output streams to finish, and deletes those
 * temporary files after a completed run. Exceptions are logged to the Unity console and do not
 * propagate. The logger property and the conditional log methods form a separate, lazily created
 * REPORT channel.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

using ZALRAZO.Utils.IO;
using ZALRAZO.Utils.Log;

namespace ZALRAZO.Unity
{
	using XR;

    public static class Report
	{
		/// <summary>
		/// Cached logger, created on the first read of the logger property; it stays null while no
		/// ILogging service is registered.
		/// </summary>
		private static ILogger _logger = null;

		public static void Generate(string templateFile = "template.html", string pdfFile = null, string htmlFile = null, string jsonFile = null, bool dumpJson = false, bool previewHtml = false, bool tempJsonFile = false)
		{
			try
			{
				// With no JSON path and no temporary flag from the caller, a fresh temporary path
				// ending in .json is used and marked temporary, so it is deleted after a completed
				// run.
				if( !tempJsonFile && String.IsNullOrEmpty(jsonFile) )
				{
					jsonFile = Path.GetTempFileName() + ".json";
					tempJsonFile = true;
				}

				if( !String.IsNullOrEmpty(jsonFile) )
				{
					// A relative JSON path throws here and lands in the catch block, so no process
					// is started.
					if( !Path.IsPathRooted(jsonFile) )
						throw new Exception( String.Format("{0} path must be absolute", jsonFile) );

					string scriptPath = ZALRAZO.Utils.IO.PathEx.Shellify(Path.Combine(UnityEngine.Application.dataPath, "Plugins\\ZALRAZO\\Assets\\Python\\Report\\report.py"));
					string arguments = String.Format("-json {0}", ZALRAZO.Utils.IO.PathEx.Shellify(jsonFile));
					arguments += String.Format(" -tpl {0}", ZALRAZO.Utils.IO.PathEx.Shellify(templateFile));


					bool tempHtmlFile = false;
					// Without an HTML path a temporary .html path is used, so the script receives
					// an -html flag here; that file is deleted after a completed run.
					if( String.IsNullOrEmpty(htmlFile) )
					{
						htmlFile = Path.GetTempFileName() + ".html";
						tempHtmlFile = true;
					}

					if( !String.IsNullOrEmpty(htmlFile) )
					{
						arguments += String.Format(" -html {0}", ZALRAZO.Utils.IO.PathEx.Shellify(htmlFile));
					}

					if( !String.IsNullOrEmpty(pdfFile) )
					{
						arguments += String.Format(" -pdf {0}", ZALRAZO.Utils.IO.PathEx.Shellify(pdfFile));
					}

					if( dumpJson )
					{
						arguments += " --json-dump";
					}

					if( previewHtml )
					{
						arguments += " --preview-html";
					}

					// Output and error are redirected and read asynchronously; each handler
					// signals its event when it receives the null line that marks the end of its
					// stream.
					using( Process process = new Process() )
					{
						// The 10000 ms limit applies separately to the exit wait and to each
						// stream wait, so the total wait can reach 30 seconds.
						int timeout = 10000; // milliseconds
						process.StartInfo.FileName = ZALRAZO.Unity.XR.XREnvironment.pythonExePath;
						process.StartInfo.Arguments = String.Format("{0} {1}", scriptPath, arguments);
						process.StartInfo.UseShellExecute = false;
						process.StartInfo.RedirectStandardError = true;
						process.StartInfo.RedirectStandardOutput = true;
						process.StartInfo.CreateNoWindow = true;
						using( AutoResetEvent outputWaitHandle = new AutoResetEvent(false) )
						{
							using( AutoResetEvent errorWaitHandle = new AutoResetEvent(false) )
							{
								process.OutputDataReceived += (sender, e) => {
									if( e.Data == null )
									{
										outputWaitHandle.Set();
									}
								};
								process.ErrorDataReceived += (sender, e) => {
									if( e.Data == null )
									{
										errorWaitHandle.Set();
									}
								};

								process.Start();
								process.BeginOutputReadLine();
								process.BeginErrorReadLine();

								// The && chain stops at the first wait that times out; the method
								// then returns without deleting the temporary files and without
								// logging anything.
								if( process.WaitForExit(timeout) &&
								    outputWaitHandle.WaitOne(timeout) && 
								    errorWaitHandle.WaitOne(timeout) )
								{
									// Process completed
									if( tempHtmlFile )
									{
										File.Delete(htmlFile);
									}

									if( tempJsonFile )
									{
										File.Delete(jsonFile);
									}
								}
							}
						}
					}
				}
			}
			catch( Exception e )
			{
				// The message is logged first, then the full exception with its stack trace.
				UnityEngine.Debug.LogError( e.Message );

				UnityEngine.Debug.LogException( e );
			}
		}

		public static ILogger logger
		{
			get
			{
				// The service is looked up again on every read until one is found.
				if (_logger == null)
				{
					ILogging service = ZALRAZO.Utils.Implementator.Get<ILogging>();
					if (service != null)
						_logger = service.Get("UnityLogger", "REPORT");
				}
				return _logger;
			}
		}

		/// <summary>
		/// Calls to this and the next two methods are removed at compile time unless DEBUG_REPORT
		/// is defined where they are called; otherwise they forward to the REPORT logger.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG_REPORT")]
		public static void Log( string format, params object[] paramList )
		{
			logger.Info(format, paramList);
		}

		[System.Diagnostics.Conditional("DEBUG_REPORT")]
		public static void LogWarning( string format, params object[] paramList )
		{
			logger.Warn(format, paramList);
		}

		[System.Diagnostics.Conditional("DEBUG_REPORT")]
		public static void LogError( string format, params object[] paramList )
		{
			logger.Error(format, paramList);
		}
	}
}
