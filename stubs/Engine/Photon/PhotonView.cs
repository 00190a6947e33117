// Stand-in for PUN 2's PhotonView, PhotonMessageInfo, [PunRPC], RpcTarget and IPunInstantiateMagicCallback (Photon.Pun).
using System;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget
    {
        All,
        Others,
        MasterClient,
        AllBuffered,
        OthersBuffered,
        AllViaServer,
        AllBufferedViaServer
    }

    public enum ViewSynchronization
    {
        Off,
        ReliableDeltaCompressed,
        Unreliable,
        UnreliableOnChange
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute
    {
    }

    public interface IPunInstantiateMagicCallback
    {
        void OnPhotonInstantiate(PhotonMessageInfo info);
    }

    /// <summary>
    /// Carries only the sender and the view; PUN's PhotonMessageInfo also gives the server time at
    /// which the message was sent.
    /// </summary>
    public readonly struct PhotonMessageInfo
    {
        public readonly Player Sender;
        public readonly PhotonView photonView;

        internal PhotonMessageInfo(Player player, PhotonView view)
        {
            Sender = player;
            photonView = view;
        }

        public override string ToString() => $"[PhotonMessageInfo: Sender='{Sender}']";
    }

    public class PhotonView : MonoBehaviour
    {
        [SerializeField] private int viewIdField;
        public ViewSynchronization Synchronization = ViewSynchronization.UnreliableOnChange;
        internal int ownerActorNr;
        internal int instantiationId;

        public object[] InstantiationData { get; internal set; }
        public byte Group { get; set; }

        /// <summary>Set on a scene object, or by PhotonNetwork.Instantiate; PhotonView.Find looks views up by it.</summary>
        public int ViewID
        {
            get => viewIdField;
            set
            {
                PhotonNetwork.UnregisterView(this, viewIdField);
                viewIdField = value;
                if (value != 0)
                {
                    PhotonNetwork.RegisterView(this);
                }
            }
        }

        public int OwnerActorNr => ownerActorNr;

        /// <summary>The owner while it is in the room, else (room objects, owners who left) the master client.</summary>
        public int ControllerActorNr
        {
            get
            {
                Room room = PhotonNetwork.CurrentRoom;
                if (room == null)
                {
                    return ownerActorNr;
                }

                return room.GetPlayer(ownerActorNr) != null ? ownerActorNr : room.MasterClientId;
            }
        }

        public bool IsMine => !PhotonNetwork.InRoom || ControllerActorNr == PhotonNetwork.LocalPlayer.ActorNumber;

        public static PhotonView Find(int viewID) => PhotonNetwork.FindView(viewID);

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            PhotonNetwork.Rpc(this, methodName, target, parameters);
        }

        private void Awake()
        {
            if (viewIdField != 0 && Find(viewIdField) != this)
            {
                PhotonNetwork.RegisterView(this);
            }
        }

        private void OnDestroy()
        {
            PhotonNetwork.UnregisterView(this, viewIdField);
        }

        public override string ToString() => $"View {ViewID} on {(gameObject != null ? gameObject.name : "GO==null")} {(ownerActorNr == 0 ? "(scene)" : "")}";
    }
}

namespace Photon.Pun.StructWrapping
{
    /// <summary>PUN's helpers for values wrapped in properties; the project only imports the namespace.</summary>
    public static class StructWrapperUtility
    {
    }
}
