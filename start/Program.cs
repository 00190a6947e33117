// Stands in for Unity's part of an app (loading the app's scene, see AppScene.cs) and for its player, which runs the
// player loop in real time until the app quits. Usage: dotnet run --project start -- guide|explore|create [-vr] [--session <id>]
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Echo;
using UnityEngine;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace EchoStart
{
    public static class Program
    {
        private const double FRAME_TIME = 1.0 / 60.0;

        private static volatile bool _interrupted;

        public static int Main(string[] args)
        {
            string app = args.Length > 0 ? args[0].ToLowerInvariant() : "";
            string sceneName = AppScene.SceneName(app);
            int sessionArgument = Array.IndexOf(args, "--session");
            string sessionId = sessionArgument > 0 && sessionArgument + 1 < args.Length ? args[sessionArgument + 1] : null;
            if (sceneName == null || sessionArgument > 0 && (app != "explore" || sessionId == null))
            {
                Console.Error.WriteLine("Usage: dotnet run --project start -- guide|explore|create [-vr] [--session <id>]");
                Console.Error.WriteLine("  -vr (explore): VR mode. --session <id> (explore): connect and join the guide's session, as the scene's first screens do.");
                Console.Error.WriteLine("  Settings: ECHO_SERVER, PHOTON_SERVER, ECHO_DATA_PATH.");
                return 2;
            }

            // Each app keeps its own data (PlayerPrefs, caches), as each Unity product does.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ECHO_DATA_PATH")))
            {
                Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "echo-persistent-data", app);
            }

            Console.WriteLine($"[Start] {app}: scene {sceneName}, data in {Application.persistentDataPath}, "
                + $"ECHO_SERVER={Environment.GetEnvironmentVariable("ECHO_SERVER")}, PHOTON_SERVER={Environment.GetEnvironmentVariable("PHOTON_SERVER")}");

            Engine.Reset(sceneName);
            Engine.RunStartupMethods(typeof(EchoApp).Assembly);
            AppScene.RegisterPunPrefabs();
            AppScene.Build(app);
            if (sessionId != null)
            {
                EchoApp.Coroutine(JoinSessionRoutine(sessionId));
            }

            using PosixSignalRegistration interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, OnSignal);
            using PosixSignalRegistration terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, OnSignal);
            RunPlayerLoop();
            Console.WriteLine("[Start] quit");
            return 0;
        }

        private static void OnSignal(PosixSignalContext context)
        {
            context.Cancel = true;
            _interrupted = true;
        }

        /// <summary>Ticks about 60 frames a second until the app quits; Ctrl+C quits it (OnApplicationQuit runs).</summary>
        private static void RunPlayerLoop()
        {
            var clock = Stopwatch.StartNew();
            double previous = -FRAME_TIME;
            while (!Engine.IsQuitting)
            {
                if (_interrupted)
                {
                    Application.Quit();
                    break;
                }

                double now = clock.Elapsed.TotalSeconds;
                // As Unity's Time.maximumDeltaTime, a long frame counts as a third of a second at most.
                Engine.Tick((float)Math.Min(now - previous, 1.0 / 3.0));
                previous = now;
                double rest = FRAME_TIME - (clock.Elapsed.TotalSeconds - now);
                if (rest > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(rest));
                }
            }
        }

        /// <summary>
        /// What Explore's first screens do when the participant enters a session id: the connection check, the cloud
        /// connection (or, offline, the local server of the session id) and SessionIdInput.Connect once the lobby is joined.
        /// </summary>
        private static IEnumerator JoinSessionRoutine(string sessionId)
        {
            EchoExplore.multiplayer.GuideConnectionStatusChanged += result => Console.WriteLine($"[Start] session {sessionId}: {result}");
            EchoExplore.connection.CheckConnection();
            yield return new WaitUntil(() => EchoExplore.connection.CheckedConnection);
            if (!EchoExplore.connection.HasConnection)
            {
                EchoExplore.multiplayer.ConnectToOfflineServerUsingSessionId(sessionId);
                yield break;
            }

            bool joinedLobby = false;
            EchoExplore.multiplayer.JoinedPhotonLobby += () => joinedLobby = true;
            EchoExplore.multiplayer.ConnectToCloudServer();
            yield return new WaitUntil(() => joinedLobby);
            // CloudUIManager's delay before the session id screen shows.
            yield return new WaitForSeconds(0.5f);
            EchoExplore.multiplayer.ConnectToGuideUsingSessionId(sessionId, false);
        }
    }
}
