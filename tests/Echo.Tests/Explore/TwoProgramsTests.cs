using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Echo.Networking;
using EchoServer;
using Photon.Pun;
using Xunit;

namespace Echo.Tests.Explore
{
    public class TwoProgramsTests : EngineTests
    {
        /// <summary>
        /// The Guide runs here and hosts behind its licence check (which the stand-in always refuses); the Explore is started as
        /// a program of its own, joins by the session id, and the two meet in the Guide's room through the relay. Offline,
        /// neither finds the backend: the Guide hosts on its local server, which the Explore finds by the session id.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AGuideAndAnExploreStartedAsTwoProgramsMeetInOneRoom(bool online)
        {
            var relay = new PhotonRelay();
            relay.Start(0);
            Environment.SetEnvironmentVariable("PHOTON_SERVER", $"127.0.0.1:{relay.Port}");
            _ = Server;
            StartApp("guide");
            EchoGuide.authentication.AuthenticateUser("guide.demo", "guide-demo-1");
            RunUntil(() => EchoGuide.authentication.HasAuthenticatedUser);
            // As SessionServerUIManager connects once the licence is accepted.
            if (online)
            {
                EchoGuide.multiplayer.ConnectToCloudServer();
            }
            else
            {
                Kit.Set(EchoGuide.connection, "_forceOffline", true);
                EchoGuide.connection.CheckConnection();
                RunUntil(() => EchoGuide.connection.CheckedConnection);
                EchoGuide.multiplayer.ConnectToOfflineServer();
            }

            RunUntil(() => online ? GuidePUNSession.GetRoomProperty<bool>("VoiceChatReady") : PhotonNetwork.InRoom, 20);

            var output = new StringBuilder();
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string argument in new[] { Path.Combine(AppContext.BaseDirectory, "Start.dll"), "explore", "--session", EchoGuide.multiplayer.SessionId })
            {
                start.ArgumentList.Add(argument);
            }

            start.Environment["ECHO_SERVER"] = online ? Server.Url : "http://127.0.0.1:1";
            start.Environment["PHOTON_SERVER"] = $"127.0.0.1:{relay.Port}";
            start.Environment["ECHO_DATA_PATH"] = Path.Combine(DataPath, "explore");
            using Process explore = Process.Start(start);
            explore.OutputDataReceived += (_, line) => { lock (output) output.AppendLine(line.Data); };
            explore.ErrorDataReceived += (_, line) => { lock (output) output.AppendLine(line.Data); };
            explore.BeginOutputReadLine();
            explore.BeginErrorReadLine();
            try
            {
                UnityEngine.Engine.RunUntil(() => PhotonNetwork.CurrentRoom.PlayerCount == 2 || explore.HasExited, 60);
            }
            finally
            {
                explore.Kill(true);
                relay.Stop();
            }

            lock (output)
            {
                Assert.True(PhotonNetwork.CurrentRoom.PlayerCount == 2, $"The explore did not enter the guide's room. Its output:\n{output}");
            }
        }
    }
}
