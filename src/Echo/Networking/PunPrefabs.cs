/*
 * Names of networked prefabs held as constants. Each string must match its prefab's name for a
 * lookup by name to find it.
 */
using ExitGames.Client.Photon;
using Photon.Realtime;

namespace Echo.Networking {
    public static class PunPrefabs {
        public const string PLAYER_PROXY = "PlayerProxy";
        public const string SCENARIO_SYNCHRONIZER = "ScenarioSynchronizer";
        public const string SCENARIO_POINTER = "ScenarioPointer";
    }
}
