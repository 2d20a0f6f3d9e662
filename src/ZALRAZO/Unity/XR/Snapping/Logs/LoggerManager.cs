namespace ZALRAZO.Unity.XR.Snapping.Logs
{
    public enum ComplexityType
    {
        selection,
        manipulation,
        navigation,
        tablet,
        // The tablet pickers (003) log their picks under this name.
        resting = tablet
    }

    /// <summary>
    /// Records timing from the start of logging and writes a log file into a folder.
    /// </summary>
    public interface ILoggerManager
    {
        /// <summary>
        /// Captured when StartLogger runs, as the time and frame reference for later log entries.
        /// </summary>
        float startTime { get; }
        int   startFrame { get; }

        void StartLogger();
        void FinalizeLogFile(string logsFolder);
    }
}
