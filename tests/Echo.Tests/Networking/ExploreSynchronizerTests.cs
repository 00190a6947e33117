using Echo.Networking;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;

namespace Echo.Tests
{
    public class ExploreSynchronizerTests : EngineTests
    {
        // The seed's valve and pump.
        private const string Valve = "a392a43c-1344-4fcd-94c7-3f25c799f184", Pump = "e066c614-d33a-4bdf-bbd0-aec772f1b8d2";

        [Fact]
        public void ANewScenarioUsesOnlyItsOwnInteractables()
        {
            _ = Server;
            StartApp("explore");
            Kit.Interactable(Valve, "Open");
            Kit.Interactable(Pump, "Toerental");
            // The guide's client hosts the session's room; the participant joins it.
            var guide = new LoadBalancingClient();
            guide.ConnectToMasterServer();
            RunUntil(() => guide.State == ClientState.ConnectedToMasterServer);
            guide.OpCreateRoom(new EnterRoomParams { RoomName = GuidePUNSession.ROOM_NAME_PREFIX + "1", RoomOptions = new RoomOptions { MaxPlayers = 7 } });
            RunUntil(() => guide.InRoom);
            EchoExplore.multiplayer.ConnectToCloudServer();
            RunUntil(() => PhotonNetwork.InLobby);
            PhotonNetwork.JoinRoom(GuidePUNSession.ROOM_NAME_PREFIX + "1");
            RunUntil(() => PhotonNetwork.InRoom);
            // The scenario synchronizer the guide instantiates in the room; on a participant it starts the explore side.
            ScenarioSynchronizer synchronizer = Kit.Add<ScenarioSynchronizer>(null);
            Engine.Tick();
            var explore = synchronizer.GetComponent<ExploreScenarioSynchronizer>();

            // Two scenarios in a row, as EchoNetwork.RaiseInitializationEventForGroupPlayMode sends them.
            foreach (string interactable in new[] { Valve, Pump })
            {
                guide.OpRaiseEvent((byte)MultiplayerEvent.GUIDE_INITIALIZED_SCENARIO_SCENE, new object[] { new[] { interactable }, 0 }, new RaiseEventOptions(), SendOptions.SendReliable);
                RunUntil(() => explore.GetParameter(interactable, interactable == Valve ? "Open" : "Toerental") != null);
            }

            Assert.Null(explore.GetParameter(Valve, "Open"));
        }
    }
}
