using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Echo;
using EchoServer;
using EchoStart;
using UnityEngine;

namespace Echo.Tests
{
    /// <summary>
    /// Base of the tests: a fresh engine and data folder per test, and the stand-in server in-process on demand.
    /// </summary>
    public abstract class EngineTests : IDisposable
    {
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "echo-tests", Guid.NewGuid().ToString("N"));
        private EchoStandInServer _server;

        protected EngineTests()
        {
            Environment.SetEnvironmentVariable("ECHO_SERVER", null);
            Environment.SetEnvironmentVariable("PHOTON_SERVER", null);
            Application.persistentDataPath = DataPath;
            EchoGuide.IsGuideApplication = false;
            ClearGuideStatics();
            EchoExplore.IsExploreApplication = false;
            EchoCreate.IsCreateApplication = false;
            Engine.LogToConsole = false;
            Engine.Reset("Test");
        }

        /// <summary>The stand-in server on a free loopback port, seeded afresh; ECHO_SERVER points at it.</summary>
        protected EchoStandInServer Server
        {
            get
            {
                if (_server == null)
                {
                    _server = new EchoStandInServer();
                    _server.Start(0, Path.Combine(DataPath, "server"));
                    Environment.SetEnvironmentVariable("ECHO_SERVER", _server.Url);
                }

                return _server;
            }
        }

        /// <summary>Starts an app as the start program does (guide, explore or create), up to its first frame.</summary>
        protected static EchoApp StartApp(string app)
        {
            Engine.Reset(AppScene.SceneName(app));
            Engine.RunStartupMethods(typeof(EchoApp).Assembly);
            AppScene.RegisterPunPrefabs();
            EchoApp echoApp = AppScene.Build(app);
            Engine.Tick();
            return echoApp;
        }

        /// <summary>EchoGuide's events and flags are static: drop what the apps of other tests leave on them.</summary>
        private static void ClearGuideStatics()
        {
            const BindingFlags statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (FieldInfo field in typeof(EchoGuide).GetFields(statics).Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
            {
                field.SetValue(null, null);
            }

            foreach (PropertyInfo flag in typeof(EchoGuide).GetProperties(statics).Where(p => p.PropertyType == typeof(bool)))
            {
                flag.SetValue(null, false);
            }
        }

        /// <summary>Ticks until the condition holds; throws when it does not in time.</summary>
        public static void RunUntil(Func<bool> condition, float maxSeconds = 10f)
        {
            if (!Engine.RunUntil(condition, maxSeconds))
            {
                throw new TimeoutException("The condition did not hold in time.");
            }
        }

        public virtual void Dispose()
        {
            Engine.Reset("Test");
            ClearGuideStatics();
            _server?.Dispose();
            Environment.SetEnvironmentVariable("ECHO_SERVER", null);
            try
            {
                Directory.Delete(DataPath, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
