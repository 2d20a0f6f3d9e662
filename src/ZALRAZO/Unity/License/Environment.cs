/*
 * Locates the external license tool through a per-user registry value and provides the logger that
 * reports when the tool cannot be found.
 */
using ZALRAZO.Unity;
using Environment = System.Environment;
using SpecialFolder = System.Environment.SpecialFolder;
using Directory = System.IO.Directory;
using Path = System.IO.Path;
using ZALRAZO.Utils.Log;

namespace ZALRAZO.Unity.License
{
    public static class Environment
    {
        static string _licenseExePath   = null;
        /// <summary>
        /// The path is read from the registry once and cached; if the key or value is missing it
        /// stays null and is looked up again on the next access. An error is logged on every access
        /// where the path is null or the file is absent, and the value is still returned, so
        /// callers check File.Exists themselves.
        /// </summary>
        public static string licenseExePath
        {
            get
            {
                if(_licenseExePath == null)
                {
                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\ZALRAZO\Tools");
                    if(key != null)
                    {
                        if(key.GetValue("license") != null)
                        {
                            _licenseExePath    = key.GetValue("license") as string;
                        }
                        key.Close();
                    }
                }
                
                if(_licenseExePath == null || System.IO.File.Exists(_licenseExePath) == false)
                {
                    logger.Error("License path not found at {0}, did you run TOOLS_License_Setup_*.exe ?", _licenseExePath);
                }
                
                return _licenseExePath;
            }
        }
        
        private static ILogger _logger = null;
        /// <summary>
        /// Obtained lazily and looked up again on each access until an ILogging implementation is
        /// registered.
        /// </summary>
        public static ILogger logger
        {
            get
            {
                if(_logger == null)
                {
                    var loggingInterface = ZALRAZO.Utils.Implementator.Get<ILogging>();
                    if(loggingInterface != null)
                    {
                        _logger = loggingInterface.Get("UnityLogger","LICENSE");
                    }
                }
                return _logger;
            }
        }
    }
}
