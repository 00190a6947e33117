using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Realtime;
using Photon.Voice.Unity;
using UnityEngine;

namespace Echo
{
    /// <summary>
    /// The player ids muted in the voice room, kept in its "MutedVoices" room property (int[]), so
    /// every client can mute itself when it changes. On entering another room the list is read
    /// back from that room's property.
    /// </summary>
    public class MutedVoiceList
    {
        private const string MUTED_VOICES_PROPERTY = "MutedVoices";

        private readonly UnityVoiceClient _voiceClient;
        private readonly List<int> _mutedPlayerIds = new List<int>();
        private Room _room;

        public MutedVoiceList(UnityVoiceClient voiceClient)
        {
            _voiceClient = voiceClient;
        }

        public void Update(int playerId, bool value)
        {
            var room = _voiceClient.Client.CurrentRoom;
            if (room == null)
            {
                Debug.LogWarning("[Voice] Cannot update muted voices outside a voice room.");
                return;
            }

            if (_room != room)
            {
                _room = room;
                _mutedPlayerIds.Clear();
                if (room.CustomProperties.TryGetValue(MUTED_VOICES_PROPERTY, out object muted) && muted is int[] ids)
                {
                    _mutedPlayerIds.AddRange(ids);
                }
            }

            if (value && !_mutedPlayerIds.Contains(playerId))
            {
                _mutedPlayerIds.Add(playerId);
            }
            else if (!value)
            {
                _mutedPlayerIds.Remove(playerId);
            }

            room.SetCustomProperties(new Hashtable { { MUTED_VOICES_PROPERTY, _mutedPlayerIds.ToArray() } });
        }
    }
}
