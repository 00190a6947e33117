using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Echo.Tests.Apps
{
    public class LogUploadTests : EngineTests
    {
        private string UploadedLog
        {
            get
            {
                string path = Path.Combine(Server.DataFolder, "logs", "UploadSystemLog.log");
                return File.Exists(path) ? File.ReadAllText(path) : "";
            }
        }

        /// <summary>Runs the app until the condition holds, a quarter second of its time a frame (uploads go once a minute).</summary>
        private static void RunMinutes(Func<bool> condition) => Assert.True(Engine.RunUntil(condition, 30f, 0.25f));

        [Fact]
        public void GuideUploadsItsLogsOnceAUserIsLoggedIn()
        {
            _ = Server;
            StartApp("guide");
            EchoGuide.connection.CheckConnection();
            AppTestUtility.LogIn("guide.demo", "guide-demo-1");

            Debug.LogWarning("[Test] The pump stalled.");
            RunMinutes(() => UploadedLog.Contains("The pump stalled."));

            Assert.Contains("\"login\":\"guide.demo\"", UploadedLog);
            Assert.Contains("\"organization\":\"DemoOrganisation\"", UploadedLog);
            Assert.Contains("\"type\":\"Warning\"", UploadedLog);
        }

        /// <summary>Logs the server did not take stay and go with the next upload, and a refusal ends the round.</summary>
        [Fact]
        public void LogsAreKeptUntilTheServerTakesThem()
        {
            _ = Server;
            StartApp("guide");
            EchoGuide.connection.CheckConnection();
            AppTestUtility.LogIn("guide.demo", "guide-demo-1");
            int refusals = 0;
            Application.logMessageReceived += (message, stack, type) => refusals += message == "[LogSystem] Cannot connect to destination host" ? 1 : 0;
            Server.Stop();

            Debug.LogWarning("[Test] Sent while the server was away.");
            RunMinutes(() => refusals > 0);
            // A refusal ends the round, so nothing more is sent until the next one.
            Engine.RunFrames(60);
            Assert.Equal(1, refusals);
            Server.Start(Server.Port, Server.DataFolder);
            RunMinutes(() => UploadedLog.Contains("Sent while the server was away."));
        }
    }
}
