using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Echo.Networking;
using Echo.Shared.Api;
using ExitGames.Client.Photon;
using Photon.Realtime;
using Xunit;

namespace Echo.Tests
{
    public class RoomListTests : Guide.GuideSessionTests
    {
        /// <summary>A lobby listing as the guide's OnRoomListUpdate receives it (Photon makes RoomInfo itself).</summary>
        private static RoomInfo Listed(int number) => (RoomInfo)Activator.CreateInstance(typeof(RoomInfo), BindingFlags.NonPublic | BindingFlags.Instance, null,
            new object[] { GuidePUNSession.ROOM_NAME_PREFIX + number, new Hashtable { { "SessionId", EncryptionUtility.EncryptString(number.ToString("D4")) } } }, null);

        /// <summary>A participant's view of the lobby, kept as ExploreMultiplayerSystem keeps it.</summary>
        private sealed class Lobby : ILobbyCallbacks
        {
            public readonly RoomList Rooms = new RoomList();

            public void OnRoomListUpdate(List<RoomInfo> roomList) => Rooms.Update(roomList);

            public void OnJoinedLobby()
            {
            }

            public void OnLeftLobby()
            {
            }

            public void OnLobbyStatisticsUpdate(List<TypedLobbyInfo> lobbyStatistics)
            {
            }
        }

        [Fact]
        public void NewSessionIdIsNoneOfTheListedRooms()
        {
            var rooms = new RoomList();
            // Every even id is taken.
            rooms.Update(Enumerable.Range(0, 5000).Select(i => Listed(2 * i)).ToList());

            for (int i = 0; i < 20; i++)
            {
                // An odd result means the new id is none of the listed rooms.
                Assert.Equal(1, int.Parse(rooms.GetOriginalSessionIdForRoom()) % 2);
            }
        }

        [Fact]
        public void TheLobbyListsTheGuidesContentInfo()
        {
            string sessionId = HostAsDemoUser();
            UserInOrganization user = EchoGuide.authentication.currentUser;
            // A separate LoadBalancingClient plays the participant, so it knows only what the
            // lobby lists.
            var participant = new LoadBalancingClient();
            var lobby = new Lobby();
            participant.AddCallbackTarget(lobby);

            participant.ConnectToMasterServer();
            RunUntil(() => participant.State == ClientState.ConnectedToMasterServer);
            participant.OpJoinLobby(TypedLobby.Default);
            // The listing holds the encrypted session id, so the plain id is encrypted before
            // searching for it.
            RunUntil(() => lobby.Rooms.FindRoomWithCustomProperty("SessionId", EncryptionUtility.EncryptString(sessionId)) != null);

            // As ExploreMultiplayerSystem reads the room before joining it.
            RoomInfo room = lobby.Rooms.FindRoomWithCustomProperty("SessionId", EncryptionUtility.EncryptString(sessionId));
            Assert.Equal(user.blob_storage_sas_token, AddressableContentInfo.FromJson(room.GetProperty<string>("AddressableContentInfo"), true).catalogStorageSasToken);
            Assert.Equal(user.organization, FileContentInfo.FromJson(room.GetProperty<string>("FileContentInfo"), true).organization);
        }
    }
}
