using ExitGames.Client.Photon;
using Photon.Realtime;

namespace Echo.Networking {

    /// <summary>
    /// Byte-backed so each value fits a Photon event code; values run 0 to 18, below Photon's
    /// reserved codes from 200. Every app must declare the same order.
    /// </summary>
    public enum MultiplayerEvent : byte
    {
        GUIDE_INITIALIZING_SCENARIO_SCENE,  //specific event for guide IsLocal check
        GUIDE_INITIALIZED_SCENARIO_SCENE,   //specific event for guide IsLocal check
        EXPLORE_INITIALIZED_SCENARIO_SCENE,
        STARTED_SCENARIO,
        PAUSED_SCENARIO,
        CONTINUED_SCENARIO,
        STOPPED_SCENARIO,
        RELOADED_SCENARIO,

        REQUEST_PARAMETER_UPDATE,   //sent by explore to guide
        REQUEST_PARAMETER_UPDATE_CANCEL,   //sent by explore to guide
        REQUEST_SCENARIO_RELOAD,   //sent by explore to guide

        INSTANTIATION,

        PREPARE_SCENARIO,
        START_SCENARIO_SCENE_LOAD,

        EXPLORE_COMPLETED_SCENARIO_DOWNLOAD_PROCESS,
        EXPLORE_LOADED_SCENARIO,
        EXPLORE_LOADDED_LOBBY,
        CLIENT_SYNCHRONIZATION_READY,
        RETURN_TO_LOBBY
    }
}
