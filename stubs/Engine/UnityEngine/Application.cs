// Stand-in for UnityEngine.Application and RuntimePlatform: the data folder (ECHO_DATA_PATH), the log event, quitting.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        LinuxPlayer = 13,
        WebGLPlayer = 17
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string _persistentDataPath;

        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static string version => "1.0.0";

        /// <summary>The setting ECHO_DATA_PATH, else a folder of its own in the temp folder; the start and tests may set it.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (_persistentDataPath == null)
                {
                    _persistentDataPath = Environment.GetEnvironmentVariable("ECHO_DATA_PATH") ?? Path.Combine(Path.GetTempPath(), "echo-persistent-data");
                }

                Directory.CreateDirectory(_persistentDataPath);
                return _persistentDataPath;
            }
            set => _persistentDataPath = value;
        }

        public static void Quit()
        {
            if (!Engine.IsQuitting)
            {
                Engine.IsQuitting = true;
                quitting?.Invoke();
                Engine.SendToAll("OnApplicationQuit");
            }
        }

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }
}
