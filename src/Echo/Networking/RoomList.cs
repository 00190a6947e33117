using System;
using System.Collections.Generic;
using System.Linq;
using Echo.Shared;
using Echo.Shared.Api;
using Photon.Realtime;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Echo.Networking
{
    public class RoomList
    {
        private readonly Dictionary<string, RoomInfo> _list = new();
        private const int SESSION_ID_FIELD_LENGTH = 4;

        /// <summary>
        /// Updates are incremental. Rooms flagged as removed are dropped, and every other entry
        /// replaces the cached one by name.
        /// </summary>
        public void Update(List<RoomInfo> roomList)
        {
            foreach (RoomInfo room in roomList)
            {
                if (room.RemovedFromList)
                {
                    _list.Remove(room.Name);
                }
                else
                {
                    _list[room.Name] = room;
                }
            }
        }

        /// <summary>
        /// Every cached name must be the prefix followed by an integer, or int.Parse throws. For
        /// example, EchoRoom1 and EchoRoom4 give EchoRoom5, and gaps are not reused.
        /// </summary>
        public string GetAvailableRoomName()
        {
            if (_list.Count == 0)
            {
                return $"{GuidePUNSession.ROOM_NAME_PREFIX}1";
            }

            int[] roomNumbers = _list.Values.Select(room => room.Name[GuidePUNSession.ROOM_NAME_PREFIX.Length..]).Select(int.Parse).ToArray();
            int maxRoomNr = Mathf.Max(roomNumbers);
            return $"{GuidePUNSession.ROOM_NAME_PREFIX}{maxRoomNr + 1}";
        }

        public RoomInfo FindRoomWithCustomProperty(string customPropertyName, object value)
        {
            foreach (RoomInfo room in _list.Values)
            {
                // Equals compares against the stored object, so the value must have the same type
                // as the property.
                if (room.CustomProperties.ContainsKey(customPropertyName) &&
                    room.CustomProperties[customPropertyName].Equals(value))
                {
                    return room;
                }
            }

            return null;
        }
        
        /// <summary>
        /// Retries until no cached room carries the encrypted candidate. Rooms outside the cache
        /// are not checked.
        /// </summary>
        public string GetOriginalSessionIdForRoom()
        {
            string sessionId;

            do
            {
                sessionId = GenerateRandomSessionId(SESSION_ID_FIELD_LENGTH);
            } 
            while (FindRoomWithCustomProperty(GuidePUNSession.SESSION_ID_PROPERTY, EncryptionUtility.EncryptString(sessionId)) != null);

            return sessionId;
        }
        
        private static string GenerateRandomSessionId(int length)
        {
            // For length 4, max is 9999. The int Random.Range excludes its upper bound, hence max
            // + 1, and "D4" pads 42 to "0042".
            int max = (int)Mathf.Pow(10, length) - 1;
            return Random.Range(0, max + 1).ToString("D" + length);
        }
    }
}
