using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;

namespace Echo.Networking
{
    /// <summary>
    /// Base of the Guide and Explore multiplayer systems: an app system that receives the PUN
    /// callbacks while it is enabled and announces the connection and room changes others follow.
    /// </summary>
    public abstract class EchoMultiplayerSystem : EchoSystem, IConnectionCallbacks, ILobbyCallbacks, IMatchmakingCallbacks, IInRoomCallbacks
    {
        public event Action ConnectedToMaster;
        public event Action JoinedRoom;
        public event Action LeftRoom;

        /// <summary>
        /// Callbacks arrive only while the system is enabled; an override must call base, or the
        /// system is never registered or removed.
        /// </summary>
        protected virtual void OnEnable()
        {
            PhotonNetwork.AddCallbackTarget(this);
        }

        protected virtual void OnDisable()
        {
            PhotonNetwork.RemoveCallbackTarget(this);
        }

        #region Connection Callbacks

        /// <summary>
        /// Empty defaults let subclasses override only the callbacks they use.
        /// </summary>
        public virtual void OnConnected() { /* noop */ }

        /// <summary>
        /// An override of this, OnJoinedRoom or OnLeftRoom must call base, or the event never
        /// reaches its listeners.
        /// </summary>
        public virtual void OnConnectedToMaster()
        {
            ConnectedToMaster?.Invoke();
        }

        public virtual void OnDisconnected(DisconnectCause cause) { /* noop */ }

        public virtual void OnRegionListReceived(RegionHandler regionHandler) { /* noop */ }

        public virtual void OnCustomAuthenticationResponse(Dictionary<string, object> data) { /* noop */ }

        public virtual void OnCustomAuthenticationFailed(string debugMessage) { /* noop */ }

        #endregion Connection Callbacks

        #region Lobby Callbacks

        public virtual void OnJoinedLobby() { /* noop */ }

        public virtual void OnLeftLobby() { /* noop */ }

        public virtual void OnRoomListUpdate(List<RoomInfo> roomList) { /* noop */ }

        public virtual void OnLobbyStatisticsUpdate(List<TypedLobbyInfo> lobbyStatistics) { /* noop */ }

        #endregion Lobby Callbacks

        #region Matchmaking Callbacks

        public virtual void OnFriendListUpdate(List<FriendInfo> friendList) { /* noop */ }

        public virtual void OnCreatedRoom() { /* noop */ }

        public virtual void OnCreateRoomFailed(short returnCode, string message) { /* noop */ }

        public virtual void OnJoinedRoom()
        {
            JoinedRoom?.Invoke();
        }

        public virtual void OnJoinRoomFailed(short returnCode, string message) { /* noop */ }

        public virtual void OnJoinRandomFailed(short returnCode, string message) { /* noop */ }

        public virtual void OnLeftRoom()
        {
            LeftRoom?.Invoke();
        }

        #endregion Matchmaking Callbacks

        #region In Room Callbacks

        public virtual void OnPlayerEnteredRoom(Player newPlayer) { /* noop */ }

        public virtual void OnPlayerLeftRoom(Player otherPlayer) { /* noop */ }

        public virtual void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { /* noop */ }

        public virtual void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps) { /* noop */ }

        public virtual void OnMasterClientSwitched(Player newMasterClient) { /* noop */ }

        #endregion In Room Callbacks
    }
}
