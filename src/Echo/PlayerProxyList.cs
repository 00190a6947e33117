using System.Collections.Generic;
using UnityEngine;
using Echo.Networking;

namespace Echo
{
    /// <summary>
    /// Cache of player proxies in the scene; destroyed entries are pruned before every use.
    /// </summary>
    public class PlayerProxyList
    {
        private readonly List<PlayerProxyBehaviour> _players = new List<PlayerProxyBehaviour>();

        public void Reset()
        {
            _players.Clear();
        }

        public void SetTransparencyForAllExceptPlayer(int actorNumber)
        {
            RefreshPlayersIfNeeded();

            foreach (PlayerProxyBehaviour player in _players)
            {
                // The given actor stays opaque and every other player is made transparent.
                if (player.View.OwnerActorNr == actorNumber)
                {
                    if (player.Transparent)
                    {
                        player.SetTransparent(false);
                    }
                    continue;
                }
                player.SetTransparent(true);
            }
        }

        public void ClearPlayerTransparency()
        {
            RefreshPlayersIfNeeded();

            foreach (PlayerProxyBehaviour player in _players)
            {
                if (player.Transparent)
                {
                    player.SetTransparent(false);
                }
            }
        }

        public void EnableAllButLocalPlayer(bool value)
        {
            RefreshPlayersIfNeeded();

            foreach (PlayerProxyBehaviour player in _players)
            {
                // The local player is skipped so only remote avatars are hidden and stop syncing.
                if(player.View.IsMine)
                    continue;

                player.EnableRendering(value);
                player.EnableSynchronization(value);
            }
        }

        private void RemovePlayersThatLeft()
        {
            // Iterates backwards so RemoveAt does not shift entries still to be checked; a Unity
            // null check also catches destroyed objects.
            for (int i = _players.Count -1; i >= 0; i--)
            {
                if (_players[i] == null)
                {
                    _players.RemoveAt(i);
                }
            }
        }

        private void RefreshPlayersIfNeeded()
        {
            RemovePlayersThatLeft();

            // While a scenario runs, a non-empty list is trusted and the tag search is skipped;
            // players joining mid-scenario are then not picked up.
            if (GuidePUNSession.GetRoomProperty<bool>("ScenarioIsStarted") && _players.Count > 0)
            {
                return;
            }

            GameObject[] playerObjects = GameObject.FindGameObjectsWithTag("Player");

            foreach (GameObject playerObject in playerObjects)
            {
                PlayerProxyBehaviour proxyBehaviour = playerObject.GetComponent<PlayerProxyBehaviour>();

                if (proxyBehaviour != null)
                {
                    // Entries are not checked for duplicates, so a rescan can add a player that is
                    // already listed.
                    _players.Add(proxyBehaviour);
                }
            }
        }
    }
}
