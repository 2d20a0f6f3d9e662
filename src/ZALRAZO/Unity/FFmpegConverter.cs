/*
 * Runs an external ffmpeg process that re-encodes a media file into a Theora/Vorbis .ogv file and
 * shows a progress dialog. Convert starts the process with stderr redirected. A worker thread
 * parses ffmpeg's stderr report to drive the UIMessage progress bar, while Update polls the
 * process on the main thread until it exits. When ffmpeg finishes or the user cancels, a bool goes
 * to the BoolEvent and the GameObject is destroyed. OnDestroy then stops the thread and, if ffmpeg
 * is still running, kills it and deletes the partial output.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Thread = ZALRAZO.Utils.Threading.Thread;

using UnityEngine;

using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.Validator;

using ThreadPriority = System.Threading.ThreadPriority;


namespace ZALRAZO.Unity
{
    public class FFmpegConverter : MonoBehaviour
    {
        /// <summary>
        /// Quality scales passed straight to -qscale:v and -qscale:a; for example (7, 5) produces
        /// "-qscale:v 7" and "-qscale:a 5" in the argument string.
        /// </summary>
        [Serializable]
        public struct Quality
        {
            public int video;
            public int audio;

            public Quality(int video, int audio)
            {
                this.video = video;
                this.audio = audio;
            }
        }

        private string          _outputFile;

        public Quality          quality;

        public string           path = "myFile.mp4";

        public static string    exePath
        {
            get
            {
                // The executable is given by bare name, so the OS must be able to resolve it when
                // the process starts; Windows uses the .exe name and every other platform uses
                // "ffmpeg".
                return System.Environment.OSVersion.Platform == PlatformID.Win32NT ? "FFmpeg.exe" : "ffmpeg";
            }
        }

        public string outputFile
        {
            get
            {
                return _outputFile;
            }
        }

        private Process     _process;
        private Thread      _thread;
        private bool        _hasStarted = false;

        private BoolEvent   _onExitEvent;

        private StreamReader _reader;

        /// <summary>
        /// Builds a dedicated GameObject for one conversion and starts it at once; the returned
        /// component destroys its own GameObject when ffmpeg exits or the user cancels, so callers
        /// should rely on the callback rather than keep the reference.
        /// </summary>
        public static FFmpegConverter CreateConverter(string path, Quality quality, BoolEvent OnExit = null)
        {
            FFmpegConverter converter = new GameObject("FFmpegConverter", typeof(FFmpegConverter)).GetComponent<FFmpegConverter>();
            converter.Convert(path, quality, OnExit);

            return converter;
        }

        private void Update()
        {
            // Runs on the main thread each frame; _hasStarted stays false until Convert has
            // launched the process and is cleared before Destroy, so the exit callback fires once.
            if (_hasStarted)
            {
                if (_process != null)
                {
                    // The exit callback tells whether ffmpeg made the converted file.
                    if (_process.HasExited)
                    {
                        if (_onExitEvent != null)
                        {
                            _onExitEvent.Invoke(_process.ExitCode == 0 && File.Exists(_outputFile));
                        }
                        _hasStarted = false;
                        Destroy(gameObject);
                    }
                }
            }
        }

        public void Convert(string path, Quality quality, BoolEvent OnExit = null)
        {
            _onExitEvent = OnExit;
            // Only the file name is kept, so the output lands in the current working directory:
            // "C:\clips\a.mp4" becomes "a.ogv". Any earlier file of that name is deleted so that a
            // leftover file cannot satisfy the File.Exists check in Update.
            _outputFile = string.Format("{0}.ogv", Path.GetFileNameWithoutExtension(path));

            if (File.Exists(_outputFile))
            {
                File.Delete(_outputFile);
            }

            // Quotes are removed from both paths before each is wrapped in its own quotes, so a
            // path containing spaces stays a single argument.
            string _arguments = string.Format(@"-i ""{0}"" -codec:v libtheora -qscale:v {1} -codec:a libvorbis -qscale:a {2} ""{3}""",
                                                StripQuotes(path), quality.video, quality.audio, StripQuotes(outputFile));

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = exePath;
            startInfo.Arguments = _arguments;
            // UseShellExecute must be false for redirection to work; stderr is redirected because
            // ffmpeg writes its Duration and frame= report lines there, and ProgressThread reads
            // them.
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardError = true;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;

            _process = Process.Start(startInfo);
            _process.EnableRaisingEvents = true;

            // The progress reader runs off the main thread because ReadLine blocks until ffmpeg
            // emits a line.
            _thread = new Thread();
            _thread.Start(() => { ProgressThread(_thread, _process); }, ThreadPriority.Normal);

            UIMessage.Show("Conversion", string.Empty, true, true);
            // Moving the message to the last sibling index draws it above the other children of
            // its parent.
            UIMessage.instance.transform.SetSiblingIndex(UIMessage.instance.transform.parent.childCount - 1);
            // Cancel stops the reader, reports failure and destroys the GameObject; OnDestroy then
            // kills ffmpeg and removes the partial file.
            UIMessage.OnCancel = () =>
            {
                _thread.Dispose();
                if (_onExitEvent != null)
                {
                    _onExitEvent.Invoke(false);
                }
                Destroy(this.gameObject);
            };

            _hasStarted = true;
        }

        /// <summary>
        /// Returns null unchanged; otherwise removes every double quote.
        /// </summary>
        private static string StripQuotes(string value)
        {
            return value == null ? value : value.Replace("\"", string.Empty);
        }

        /// <summary>
        /// The process is killed and its output deleted only while ffmpeg is still running, so a
        /// finished conversion keeps its file.
        /// </summary>
        private void OnDestroy()
        {
            if (_thread != null)
            {
                if (_thread.threadIsAlive)
                {
                    _thread.Dispose();
                }
            }
            if (_process != null)
            {
                if (!_process.HasExited)
                {
                    _process.Kill();

                    if(File.Exists(_outputFile))
                    {
                        File.Delete(_outputFile);
                    }
                }
            }
        }

        /// <summary>
        /// Parses ffmpeg's stderr line by line. A "Duration:" line sets the total length in ticks,
        /// and the time= value of each "frame=" line divided by that total gives progress from 0 to
        /// 1. For example, Duration 00:01:40.00 is 1,000,000,000 ticks and time=00:00:25.00 is
        /// 250,000,000, giving 0.25 and the message "Conversion en cours 25%". Reading stops once
        /// the process exits. A parse or read exception is logged and ends reading.
        /// </summary>
        private void ProgressThread(Thread thread, Process process)
        {
            try
            {
                UIMessage.SetMessage("Conversion du fichier vidéo");

                float totalTime = 0;
                string pattern = @"Duration: (?<duration>.*), start";
                string reg = @"time=(?<duration>.*) bitrate";

                Regex totalTimeRegex = new Regex(pattern);
                Regex encodingTimeRegex = new Regex(reg);

                using (StreamReader reader = process.StandardError) //Reads text from console
                {
                    while (process != null && !process.HasExited && reader != null)
                    {
                        // ReadLine returns null at end of stream, so such lines are skipped and
                        // the loop rechecks HasExited.
                        string firstLine = reader.ReadLine(); //Reads first line of report
                        if (firstLine != null)
                        {
                            firstLine = firstLine.TrimStart();

                            if (firstLine.StartsWith("Duration:", StringComparison.OrdinalIgnoreCase))
                            {
                                Match m = totalTimeRegex.Match(firstLine);
                                totalTime = (float)TimeSpan.Parse(m.Groups["duration"].Value).Ticks;
                            }
                            if (firstLine.StartsWith("frame=", StringComparison.OrdinalIgnoreCase))
                            {
                                Match m = encodingTimeRegex.Match(firstLine);
                                var progressTime = TimeSpan.Parse(m.Groups["duration"].Value);
                                float progress = progressTime.Ticks / totalTime;
                                UIMessage.SetProgress(progress);
                                UIMessage.SetMessage(string.Format("Conversion en cours {0}%", (int)(progress * 100)));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("{0}\r\n{1}", e.Message, e.StackTrace);
            }

            // Reached both after the loop ends and after a caught exception.
            UIMessage.Hide();
        }
    }
}
