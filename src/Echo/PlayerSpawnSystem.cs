using Photon.Pun;
using UnityEngine;
using ExitGames.Client.Photon;
using Echo.Networking;

namespace Echo
{
    /// <summary>
    /// Places PlayerProxy objects under _playerParent and, in the explore app, creates and removes
    /// the local player's networked proxy.
    /// </summary>
    public class PlayerSpawnSystem : MonoBehaviour
    {
        [SerializeField] private Transform _playerParent;
        GameObject _playerForExplore;

        void Start()
        {
            Application.quitting += OnQuitting;
            if (EchoExplore.IsExploreApplication)
            {
                EchoExplore.multiplayer.JoinedRoom += OnJoinedRoomForExplore;
                EchoExplore.multiplayer.GuideLeftRoom += OnGuideLeftRoomForExplore;
            }

            // Listens to every Photon event; only instantiation events are acted on.
            PhotonNetwork.NetworkingClient.EventReceived += OnEvent;
        }

        void OnDestroy()
        {
            if (EchoExplore.IsExploreApplication)
            {
                EchoExplore.multiplayer.JoinedRoom -= OnJoinedRoomForExplore;
                EchoExplore.multiplayer.GuideLeftRoom -= OnGuideLeftRoomForExplore;
            }
            PhotonNetwork.NetworkingClient.EventReceived -= OnEvent;
        }

        void OnEvent(EventData data)
        {
            // The event code for instantiation events is 11
            if (data.Code == (byte)MultiplayerEvent.INSTANTIATION)
            {
                // Inside that event is the ID of the newly instantiated object
                int viewId = (int)data.CustomData;
                // PhotonView.Find returns null for an unknown id, and the next lines use the
                // result without checking.
                SetParentIfPlayerProxy(viewId);
            }
        }

        void OnGuideLeftRoomForExplore()
        {
            // The guide leaving removes this client's proxy from the room.
            PhotonNetwork.Destroy(_playerForExplore);
            _playerForExplore = null;
        }

        void OnJoinedRoomForExplore()
        {
            _playerForExplore = PhotonNetwork.Instantiate("PlayerProxy", Vector3.zero, Quaternion.identity);

            // Raises the instantiation event itself so that other clients parent the new proxy
            // under their own _playerParent.
            EchoNetwork.RaiseInstantiation(_playerForExplore.GetComponent<PhotonView>().ViewID);
        }

        void SetParentIfPlayerProxy(int viewId)
        {
            PhotonView photonView = PhotonView.Find(viewId);
            if (photonView.GetComponent<PlayerProxyBehaviour>() != null)
            {
                photonView.transform.SetParent(_playerParent);
            }
        }

        /// <summary>
        /// Removes the networked proxy on quit so it does not stay in the room.
        /// </summary>
        void OnQuitting()
        {
            if (EchoExplore.IsExploreApplication)
            {
                PhotonNetwork.Destroy(_playerForExplore);
            }
        }
    }
}
