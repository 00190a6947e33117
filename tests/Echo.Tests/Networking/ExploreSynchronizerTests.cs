using Echo.Networking;
using Echo.Scenario;
using Echo.Tests.Explore;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Echo.Tests
{
    public class ExploreSynchronizerTests : EngineTests
    {
        [Fact]
        public void ANewScenarioUsesOnlyItsOwnInteractables()
        {
            _ = Server;
            StartApp("explore");
            Kit.Interactable<ParameterFillImage>(Kit.Valve, "Open");
            Kit.Interactable<ParameterFillImage>(Kit.Pump, "Toerental");
            // The guide's client hosts the session's room (no properties); the participant joins it.
            GuideStandIn guide = new GuideStandIn().Host(new Hashtable());
            EchoExplore.multiplayer.ConnectToCloudServer();
            RunUntil(() => PhotonNetwork.InLobby);
            PhotonNetwork.JoinRoom(GuideStandIn.ROOM);
            RunUntil(() => PhotonNetwork.InRoom);
            // The scenario synchronizer the guide instantiates in the room; on a participant it starts the explore side.
            ScenarioSynchronizer synchronizer = Kit.Add<ScenarioSynchronizer>(null);
            Engine.Tick();
            var explore = synchronizer.GetComponent<ExploreScenarioSynchronizer>();

            // Two scenarios in a row, as EchoNetwork.RaiseInitializationEventForGroupPlayMode sends them.
            foreach (string interactable in new[] { Kit.Valve, Kit.Pump })
            {
                guide.Raise(MultiplayerEvent.GUIDE_INITIALIZED_SCENARIO_SCENE, new object[] { new[] { interactable }, 0 });
                RunUntil(() => explore.GetParameter(interactable, interactable == Kit.Valve ? "Open" : "Toerental") != null);
            }

            Assert.Null(explore.GetParameter(Kit.Valve, "Open"));
        }
    }
}
