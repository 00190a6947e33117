/*
 * Kind of Photon server connection; NONE is 0 and so the default.
 */
using UnityEngine;

using ExitGames.Client.Photon;

using Photon;
using Photon.Pun;
using Photon.Realtime;

namespace Echo.Networking {
    public enum ServerConnectionType {
        NONE, CLOUD, OFFLINE
    }
}
