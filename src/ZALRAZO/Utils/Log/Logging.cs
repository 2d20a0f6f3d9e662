/*
 * Hands out ILogger instances from one static cache keyed by filter name. On a cache miss, a type
 * implementing ILogger is resolved by logger name and constructed with the filter name. The
 * interface methods forward to the static ones.
 */
using System.Collections.Generic;
using ZALRAZO.Utils;

namespace ZALRAZO.Utils.Log
{
    public class Logging : ILogging
    {
        static Dictionary<string, ILogger> _loggers;

        static Dictionary<string, ILogger> loggers
        {
            get
            {
                if (_loggers == null)
                {
                    _loggers = new Dictionary<string, ILogger>();
                }
                return _loggers;
            }
        }

        public static ILogger Get(string loggerName, string filterName)
        {
            ILogger logger = null;
            // The key is filterName alone. A second call with the same filter but a different
            // loggerName returns the first logger. A null filterName makes the dictionary throw.
            if (!loggers.TryGetValue(filterName, out logger))
            {
                var type = Implementator.GetTypeImplementing(typeof(ILogger), loggerName);

                // The resolved type needs a constructor taking the filter name as its only
                // argument.
                logger = System.Activator.CreateInstance(type, new object[] { filterName }) as ILogger;
                loggers.Add(filterName, logger);
            }

            return logger;
        }

        public static ILogger Get(string filterName)
        {
            return Get(null, filterName);
        }

        ILogger ILogging.Get(string filterName)
        {
            return Get(filterName);
        }

        ILogger ILogging.Get(string loggerName, string filterName)
        {
            return Get(loggerName, filterName);
        }
    }
}
