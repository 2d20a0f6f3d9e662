using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ZALRAZO.Unity.SystemProcess
{
    /// <summary>
    /// Runs a command-line program and reads the tagged lines it prints with
    /// <see cref="Logging"/> ("#id|#TYPE#|value|value..."): each one raises <see cref="OnMessage"/>
    /// with the id, the type and the values; <see cref="OnExit"/> follows once the program has ended
    /// and all its output has been read. Other lines are ignored.
    /// </summary>
    public class ExternalProcess
    {
        public delegate void OnMessageDelegate(string messageID, Logging.Type type, string[] values);
        public delegate void OnExitDelegate();

        public event OnMessageDelegate OnMessage;
        public event OnExitDelegate OnExit;

        readonly bool _waitForExit;
        Process _process;

        /// <param name="waitForExit">true: Execute returns once the program has ended; false: it
        /// returns at once and the events come from worker threads.</param>
        public ExternalProcess(bool waitForExit)
        {
            _waitForExit = waitForExit;
        }

        /// <summary>
        /// Starts <paramref name="exePath"/> with the arguments (each already quoted as needed) in
        /// <paramref name="workingDirectory"/> (null: the current one).
        /// </summary>
        public void Execute(string exePath, List<string> arguments, string workingDirectory)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(exePath);
            startInfo.Arguments = (arguments != null) ? string.Join(" ", arguments) : string.Empty;
            if (!string.IsNullOrEmpty(workingDirectory))
                startInfo.WorkingDirectory = workingDirectory;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = false;

            _process = new Process();
            _process.StartInfo = startInfo;
            _process.OutputDataReceived += (sender, e) => ParseLine(e.Data);
            _process.Start();
            _process.BeginOutputReadLine();

            if (_waitForExit)
            {
                WaitForExit(_process);
            }
            else
            {
                Process process = _process;
                System.Threading.Thread watcher = new System.Threading.Thread(() => WaitForExit(process));
                watcher.IsBackground = true;
                watcher.Start();
            }
        }

        void WaitForExit(Process process)
        {
            // Without a timeout, WaitForExit also waits for the redirected output to be read.
            process.WaitForExit();
            process.Close();
            OnExitDelegate onExit = OnExit;
            if (onExit != null)
                onExit();
        }

        void ParseLine(string line)
        {
            if (string.IsNullOrEmpty(line) || line[0] != Logging.PROGRESS_TAG)
                return;

            string[] fields = line.Split(Logging.PROGRESS_SEPARATOR);
            if (fields.Length < 2)
                return;

            string typeName = fields[1].Trim(Logging.PROGRESS_TAG);
            Logging.Type type;
            if (typeName.Length == 0 || !Enum.TryParse(typeName, true, out type))
                return;

            string[] values = new string[fields.Length - 2];
            Array.Copy(fields, 2, values, 0, values.Length);

            OnMessageDelegate onMessage = OnMessage;
            if (onMessage != null)
                onMessage(fields[0].TrimStart(Logging.PROGRESS_TAG), type, values);
        }
    }
}
