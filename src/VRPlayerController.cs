/*
 * Mirrors a VR rig onto this client's networked proxy avatar. The proxy is found from a Photon
 * event with code 11 that names a view this client owns, and until then LateUpdate does nothing.
 * Once found, the proxy's root, head and hands are set each frame straight to the camera and hand
 * transforms, with no smoothing. Guide-left and lobby-rejoin events move the rig back to its
 * starting pose.
 */
using Photon.Pun;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.InputSystem;
using Echo;
using Echo.Shared.Player;

/// <summary>
/// Object the player uses to represent themselves in VR mode. Is left completely in-control of the player within the virtual space.
/// </summary>
public class VRPlayerController : MonoBehaviour, IPlayerController
{
    #region Private Fields

    [SerializeField] private Transform _mainCamera;
    [SerializeField] private Transform _leftHand;
    [SerializeField] private Transform _rightHand;

    private PlayerProxyBehaviour _proxy;

    private Vector3 _startPosition;
    private Vector3 _startRotation;

    #endregion
    #region Properties

    public IPlayerProxy Proxy => _proxy;

    #endregion
    #region Monobehaviour Callbacks

    private void Awake()
    {
        // Captured so ResetPlayerPosition can return the rig to the pose the scene placed it in.
        _startPosition = transform.position;
        _startRotation = transform.eulerAngles;
    }
    
    private void Start()
    {
        PhotonNetwork.NetworkingClient.EventReceived += OnEvent;

        EchoExplore.multiplayer.GuideLeftRoom += ResetPlayerPosition;
        EchoExplore.multiplayer.RejoinedLobbyScene += ResetPlayerPosition;
    }

    private void LateUpdate()
    {
        UpdateVRSynchronisation();
    }

    #endregion
    #region Public Methods

    public void OverrideMenuAction(InputAction action) { }

    public void ResetMenuAction() { }

    #endregion
    #region Private Methods

    private void OnEvent(EventData data)
    {
        if (data.Code != 11)
        {
            return;
        }
        
        // The payload is used as a PhotonView ID. Only a view that carries a proxy this client
        // owns is kept.
        var photonView = PhotonView.Find((int) data.CustomData);

        if (!photonView.TryGetComponent(out PlayerProxyBehaviour proxy))
        {
            return;
        }
        
        if (!proxy.View.IsMine)
        {
            return;
        }

        this._proxy = proxy;
    }

    private void ResetPlayerPosition()
    {
        // Only the rig is moved; the proxy catches up on the next LateUpdate through
        // UpdateVRSynchronisation.
        transform.position = _startPosition;
        transform.eulerAngles = _startRotation;
    }

    /// <summary>
    /// Moves and rotates the player proxy to match the players movements and rotations in VR.
    /// </summary>
    private void UpdateVRSynchronisation()
    {
        if (_proxy == null)
        {
            return;
        }
        
        var position = _mainCamera.position;
        // The proxy root takes the camera position, the same point given to the head, and
        // PlayerProxyBehaviour hangs the body below the head.
        _proxy.transform.position = position;
            
        // Head
        _proxy.Head.position = position;
        _proxy.Head.rotation = _mainCamera.rotation;
            
        // Left hand
        _proxy.LeftHand.position = _leftHand.position;
        _proxy.LeftHand.rotation = _leftHand.rotation;
            
        // Right hand
        _proxy.RightHand.position = _rightHand.position;
        _proxy.RightHand.rotation = _rightHand.rotation;
    }

    #endregion
}
