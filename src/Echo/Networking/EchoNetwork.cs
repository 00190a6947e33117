using System.Collections.Generic;
using System.Text;
using Echo.Scenario;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Photon.Pun;
using Photon.Realtime;

namespace Echo.Networking
{
    /// <summary>
    /// Sends the session's multiplayer events. Guide events go to the explores, explore events to
    /// the guide (the master client); each payload has the form its receiver casts it to.
    /// </summary>
    public static class EchoNetwork
    {
        /// <summary>
        /// Name of ScenarioSynchronizer's RPC that carries a batch of scenario changes to the explores.
        /// </summary>
        public const string SynchronizeScenarioChangesForExplore = "SynchronizeScenarioChangesForExplore";

        private static readonly RaiseEventOptions _toOthers = new RaiseEventOptions { Receivers = ReceiverGroup.Others };
        private static readonly RaiseEventOptions _toAll = new RaiseEventOptions { Receivers = ReceiverGroup.All };
        private static readonly RaiseEventOptions _toGuide = new RaiseEventOptions { Receivers = ReceiverGroup.MasterClient };

        #region Guide

        /// <summary>
        /// The load info travels as JSON; explores read it back into a ScenarioLoadInfo.
        /// </summary>
        public static void PrepareScenario(ScenarioLoadInfo loadInfo)
        {
            Raise(MultiplayerEvent.PREPARE_SCENARIO, JsonConvert.SerializeObject(loadInfo), _toOthers);
        }

        public static void StartScenarioSceneLoad() => Raise(MultiplayerEvent.START_SCENARIO_SCENE_LOAD, null, _toOthers);

        /// <summary>
        /// Reaches the guide too: its scenario network player tears down the synchronizer.
        /// </summary>
        public static void ReturnToLobby() => Raise(MultiplayerEvent.RETURN_TO_LOBBY, null, _toAll);

        public static void StartScenario() => Raise(MultiplayerEvent.STARTED_SCENARIO, null, _toOthers);

        public static void PauseScenario() => Raise(MultiplayerEvent.PAUSED_SCENARIO, null, _toOthers);

        public static void ContinueScenario() => Raise(MultiplayerEvent.CONTINUED_SCENARIO, null, _toOthers);

        public static void StopScenario() => Raise(MultiplayerEvent.STOPPED_SCENARIO, null, _toOthers);

        public static void RaiseReloadedScenario() => Raise(MultiplayerEvent.RELOADED_SCENARIO, null, _toOthers);

        /// <summary>
        /// The user simulated relations go as UTF-8 JSON, so explores can evaluate their own changes.
        /// </summary>
        public static void RaiseScenarioInitializing(RelationData[] userSimulatedRelations)
        {
            byte[] relations = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(userSimulatedRelations));
            Raise(MultiplayerEvent.GUIDE_INITIALIZING_SCENARIO_SCENE, relations, _toOthers);
        }

        /// <summary>
        /// Every explore shares scenario instance 0.
        /// </summary>
        public static void RaiseInitializationEventForGroupPlayMode(string[] scenarioInteractableIdentifiers)
        {
            Raise(MultiplayerEvent.GUIDE_INITIALIZED_SCENARIO_SCENE, new object[] { scenarioInteractableIdentifiers, 0 }, _toOthers);
        }

        /// <summary>
        /// Each explore gets the index of its own scenario instance (actor number to index).
        /// </summary>
        public static void RaiseInitializationEventForIndividualPlayMode(string[] scenarioInteractableIdentifiers, Dictionary<int, int> instanceIndices)
        {
            foreach (KeyValuePair<int, int> actorIndex in instanceIndices)
            {
                var options = new RaiseEventOptions { TargetActors = new[] { actorIndex.Key } };
                Raise(MultiplayerEvent.GUIDE_INITIALIZED_SCENARIO_SCENE, new object[] { scenarioInteractableIdentifiers, actorIndex.Value }, options);
            }
        }

        #endregion Guide

        #region Explore

        public static void RaiseCompletedScenarioDownloadProcessForExplore() => Raise(MultiplayerEvent.EXPLORE_COMPLETED_SCENARIO_DOWNLOAD_PROCESS, null, _toGuide);

        public static void RaiseScenarioLoadedForExplore() => Raise(MultiplayerEvent.EXPLORE_LOADED_SCENARIO, null, _toGuide);

        public static void RaiseLobbyLoadedForExplore() => Raise(MultiplayerEvent.EXPLORE_LOADDED_LOBBY, null, _toGuide);

        public static void RaiseScenarioInitialized() => Raise(MultiplayerEvent.EXPLORE_INITIALIZED_SCENARIO_SCENE, null, _toGuide);

        /// <summary>
        /// The change travels as JSON text; the guide reads it back into a ChangeInfo.
        /// </summary>
        public static void RequestParameterUpdate(JObject change)
        {
            Raise(MultiplayerEvent.REQUEST_PARAMETER_UPDATE, change.ToString(Formatting.None), _toGuide);
        }

        public static void RequestParameterUpdateCancel(JObject cancelation)
        {
            Raise(MultiplayerEvent.REQUEST_PARAMETER_UPDATE_CANCEL, cancelation.ToString(Formatting.None), _toGuide);
        }

        public static void RequestScenarioReload(int scenarioInstanceIndex)
        {
            Raise(MultiplayerEvent.REQUEST_SCENARIO_RELOAD, scenarioInstanceIndex, _toGuide);
        }

        #endregion Explore

        #region Every app

        /// <summary>
        /// Also sent by the guide's own synchronizer: the guide counts itself among the ready clients.
        /// </summary>
        public static void RaiseSynchronizationReady() => Raise(MultiplayerEvent.CLIENT_SYNCHRONIZATION_READY, null, _toGuide);

        /// <summary>
        /// Cached in the room, so clients that join later also parent the player proxy; the sender gets it
        /// too, so its player controller takes the proxy as its own.
        /// </summary>
        public static void RaiseInstantiation(int viewId)
        {
            var options = new RaiseEventOptions { Receivers = ReceiverGroup.All, CachingOption = EventCaching.AddToRoomCache };
            Raise(MultiplayerEvent.INSTANTIATION, viewId, options);
        }

        #endregion Every app

        private static void Raise(MultiplayerEvent code, object content, RaiseEventOptions options)
        {
            PhotonNetwork.RaiseEvent((byte)code, content, options, SendOptions.SendReliable);
        }
    }
}
