namespace ZALRAZO.Utils.Log
{
    /// <summary>
    /// Hands out loggers by channel (filter) name; obtained through
    /// <c>Implementator.Get&lt;ILogging&gt;()</c>.
    /// </summary>
    public interface ILogging
    {
        ILogger Get(string category);

        ILogger Get(string loggerName, string filterName);
    }
}
