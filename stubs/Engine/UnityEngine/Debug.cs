// Stand-in for UnityEngine.Debug, ILogger and LogType: writes to the console and to Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public interface ILogger
    {
        LogType filterLogType { get; set; }
        void Log(LogType logType, object message);
    }

    public class Logger : ILogger
    {
        public LogType filterLogType { get; set; } = LogType.Log;

        private bool IsLogTypeAllowed(LogType logType)
        {
            if (filterLogType == LogType.Exception || logType == LogType.Exception)
            {
                return true;
            }

            return logType <= filterLogType;
        }

        public void Log(LogType logType, object message)
        {
            if (!IsLogTypeAllowed(logType))
            {
                return;
            }

            string text = message?.ToString() ?? "Null";
            if (Engine.LogToConsole)
            {
                Console.WriteLine(logType == LogType.Log ? text : $"{logType}: {text}");
            }

            Application.RaiseLogMessage(text, logType == LogType.Exception && message is Exception e ? e.StackTrace ?? "" : "", logType);
        }
    }

    public static class Debug
    {
        public static ILogger unityLogger { get; internal set; } = new Logger();

        public static void Log(object message) => unityLogger.Log(LogType.Log, message);
        public static void LogWarning(object message) => unityLogger.Log(LogType.Warning, message);
        public static void LogError(object message) => unityLogger.Log(LogType.Error, message);
        /// <summary>
        /// The context is ignored here. Unity passes it to the logger along with the message.
        /// </summary>
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => unityLogger.Log(LogType.Exception, exception);
    }
}
