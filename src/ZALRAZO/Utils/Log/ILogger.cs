using System;

namespace ZALRAZO.Utils.Log
{
    /// <summary>
    /// A named logging channel (see <see cref="Logging.Get(string, string)"/>). A disabled logger
    /// writes nothing.
    /// </summary>
    public interface ILogger
    {
        bool enabled { get; set; }

        void Info(string format, params object[] paramList);

        void Warn(string format, params object[] paramList);

        void Error(string format, params object[] paramList);

        void Exception(Exception exception, string format, params object[] paramList);
    }
}
