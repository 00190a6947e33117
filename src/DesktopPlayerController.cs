/*
 * Drives a desktop player from input and mirrors the result onto the networked proxy avatar this
 * client owns. Start picks a control scheme the present devices support and builds a
 * PlayerInputDriver for it. Each frame Update and LateUpdate hand the transform to that driver,
 * and after it has moved, the proxy is eased toward the player. The proxy stays unknown until a
 * Photon event with code 11 names a view this client owns, and all updates pause until then, while
 * the menu popup is open, or while a scenario or lobby loads. Room join and leave events lock and
 * unlock the cursor.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;
using UnityEngine.InputSystem;
using Echo;
using Echo.Shared.Player;

public class DesktopPlayerController : MonoBehaviour, IDesktopPlayerController
{
    #region Private Fields
    
    [Header("References")]
    [SerializeField] private Camera _camera;
    [SerializeField] private Popup _menuPopup;
    
    [Header("Control Options")]
    [SerializeField] private DesktopPlayerControls _controls;
    [SerializeField] private PlayerInputControlOptions _options;

    private PlayerInputDriver _inputDriver;
    private PlayerProxyBehaviour _proxy;

    private Vector3 _startPosition;
    private Vector3 _startRotation;
    
    private DesktopPlayerControls _defaultControls;
    private DesktopPlayerControls _runtimeControls;
    
    private PlayerVisibility _defaultVisibility;
    private PlayerVisibility _runtimeVisibility;

    private InputAction _runtimeMenuAction;
    private bool _inMenu;
    private bool _inSession;

    #endregion
    #region Properties

    /// <summary>
    /// True only when the menu popup is closed, OnEvent has assigned a proxy, and no scenario or
    /// lobby is loading. Update and LateUpdate skip all work otherwise, which also keeps
    /// SynchronizeProxy from touching a null proxy.
    /// </summary>
    private bool CanUpdate => !_menuPopup.IsOpened
                              && _proxy != null
                              && EchoExplore.CurrentState != ExploreState.LOADING_SCENARIO
                              && EchoExplore.CurrentState != ExploreState.LOADING_LOBBY;

    public IPlayerProxy Proxy => _proxy;

    #endregion
    #region Monobehaviour Callbacks

    private void Awake()
    {
        // Captured once so ResetPlayerPosition can return the player and proxy to where the scene
        // placed them.
        _startPosition = transform.position;
        _startRotation = transform.eulerAngles;
    }
    
    private void OnEnable()
    {
        // The driver is only created in Start, which runs after the first OnEnable, so it may
        // still be null here; later re-enables restart the existing driver.
        _inputDriver?.OnEnable();
        
        // Reapplies the configured menu action on every enable, replacing any override made
        // through OverrideMenuAction.
        SetRuntimeMenuAction(_options.menuAction.action);
    }

    private void OnDisable()
    {
        _inputDriver?.OnDisable();
        
        if (_runtimeMenuAction != null)
        {
            _runtimeMenuAction.performed -= OnMenuActionPerformed;
            _runtimeMenuAction.Disable();
        }
    }

    private void Start()
    {
        // Must run before SetRuntimeControls, which builds the input driver from _defaultControls.
        DetermineDefaultControls();

        SetRuntimeControls(_defaultControls);
        
        // OnEvent is how the owned proxy gets found; it is unsubscribed in OnDestroy.
        PhotonNetwork.NetworkingClient.EventReceived += OnEvent;

        EchoExplore.multiplayer.JoinedRoom += OnJoinedRoom;
        EchoExplore.multiplayer.LeftRoom += OnLeftRoom;
        EchoExplore.multiplayer.GuideLeftRoom += ResetPlayerPosition;
        EchoExplore.multiplayer.RejoinedLobbyScene += ResetPlayerPosition;
    }

    private void OnDestroy()
    {
        PhotonNetwork.NetworkingClient.EventReceived -= OnEvent;

        EchoExplore.multiplayer.JoinedRoom -= OnJoinedRoom;
        EchoExplore.multiplayer.LeftRoom -= OnLeftRoom;
        EchoExplore.multiplayer.GuideLeftRoom -= ResetPlayerPosition;
        EchoExplore.multiplayer.RejoinedLobbyScene -= ResetPlayerPosition;
    }

    private void Update()
    {
        if (!CanUpdate)
        {
            return;
        }

        _inputDriver.OnUpdate(transform);
    }

    private void LateUpdate()
    {
        if (!CanUpdate)
        {
            return;
        }
        
        _inputDriver.OnLateUpdate(transform);
        
        SynchronizeProxy();
    }
    
    #endregion
    #region Public Methods

    public void OverrideDesktopControls(DesktopPlayerControls controls)
    {
        // Passing the scheme already in use returns early, so the input driver is not destroyed
        // and rebuilt for nothing.
        if (controls == _runtimeControls)
        {
            return;
        }
        
        // Unlike DetermineDefaultControls, an unsupported scheme is not replaced here; it is still
        // applied after the warning.
        if (!PlayerInputDriver.HasRequiredDevices(controls))
        {
            Debug.LogWarning($"Controls {controls} does not have required devices. This might cause problems.");
        }
        
        SetRuntimeControls(controls);
    }

    public void ResetDesktopControls()
    {
        if (_runtimeControls == _defaultControls)
        {
            return;
        }
        
        SetRuntimeControls(_defaultControls);
    }

    public void OverrideMenuAction(InputAction action)
    {
        // A null action removes the menu binding entirely, so the menu cannot be opened until
        // ResetMenuAction or another override is called.
        if (action == null)
        {
            _runtimeMenuAction.performed -= OnMenuActionPerformed;
            _runtimeMenuAction.Disable();
            _runtimeMenuAction = null;
            
            return;
        }
        
        SetRuntimeMenuAction(action);
    }

    public void ResetMenuAction()
    {
        SetRuntimeMenuAction(_options.menuAction.action);
    }

    #endregion
    #region Private Methods

    private void SetRuntimeMenuAction(InputAction action)
    {
        if (_runtimeMenuAction != null)
        {
            _runtimeMenuAction.performed -= OnMenuActionPerformed;
            _runtimeMenuAction.Disable();
        }
        
        // An open menu is closed first so _inMenu is false and the next press of the new action
        // opens it. The cursor is relocked only during a session, as in OnMenuActionPerformed.
        if (_inMenu)
        {
            _menuPopup.Close();

            _inMenu = false;

            if (_inSession)
            {
                LockCursor();
            }
        }

        _runtimeMenuAction = action;
        // The action is enabled here and disabled when it is replaced or in OnDisable, so only the
        // current binding stays active.
        _runtimeMenuAction.Enable();
        _runtimeMenuAction.performed += OnMenuActionPerformed;
    }
    
    /// <summary>
    /// Toggles the popup on each press. Closing clears _inMenu and relocks the cursor in a session.
    /// Opening sets _inMenu and frees the cursor in a session. It also subscribes to the popup, so
    /// a cancel or a close made some other way clears _inMenu too.
    /// </summary>
    private void OnMenuActionPerformed(InputAction.CallbackContext context)
    {
        if (_inMenu)
        {
            _menuPopup.Close();
            ResetState();
        }
        else
        {
            _menuPopup.Open();
            _menuPopup.onButtonCancel += ResetState;
            _menuPopup.onClosed += SetOutOfMenu;
            _inMenu = true;

            if (_inSession)
            {
                UnlockCursor();
            }
        }
        
        void ResetState()
        {
            SetOutOfMenu();

            if (_inSession)
            {
                LockCursor();
            }
        }

        void SetOutOfMenu()
        {
            _inMenu = false;
        }
    }
    
    private void OnEvent(EventData data)
    {
        // Only events with code 11 are handled, and their payload is read as a PhotonView ID.
        if (data.Code != 11)
        {
            return;
        }
        
        var photonView = PhotonView.Find((int) data.CustomData);

        if (!photonView.TryGetComponent(out PlayerProxyBehaviour proxy))
        {
            return;
        }
        
        // Proxies owned by other clients are ignored, so _proxy only ever points at this client's
        // avatar.
        if (!proxy.View.IsMine)
        {
            return;
        }

        this._proxy = proxy;
    }
    
    private void SynchronizeProxy()
    {
        // With t = deltaTime × 10 at 60 fps (deltaTime ≈ 0.0167), the proxy covers about a sixth
        // of the remaining gap each frame. Lerp and Slerp clamp t, so below 10 fps it snaps
        // straight to the target.
        _proxy.transform.position = Vector3.Lerp(_proxy.transform.position, transform.position, Time.deltaTime * 10.0f);
        _proxy.transform.rotation = Quaternion.Slerp(_proxy.transform.rotation, transform.rotation, Time.deltaTime * 10.0f);
        // The proxy head follows the camera rather than the body, so looking up or down shows on
        // the avatar.
        _proxy.Head.transform.rotation = Quaternion.Slerp(_proxy.Head.transform.rotation, _camera.transform.rotation, Time.deltaTime * 10.0f);
    }

    private void ResetPlayerPosition()
    {
        // The player and the proxy both jump straight back without smoothing. The proxy part is
        // skipped until OnEvent has assigned one.
        transform.position = _startPosition;
        transform.eulerAngles = _startRotation;

        if (_proxy == null)
        {
            return;
        }
        
        _proxy.transform.position = _startPosition;
        _proxy.transform.eulerAngles = _startRotation;
    }

    private void OnJoinedRoom()
    {
        // Being in a room starts a session; the cursor is locked during a session except while the
        // menu is open.
        _inSession = true;
        
        LockCursor();
    }

    private void OnLeftRoom()
    {
        _inSession = false;
        
        UnlockCursor();
    }
    
    private void LockCursor()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    private void UnlockCursor()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    private void SetRuntimeControls(DesktopPlayerControls controls)
    {
        _runtimeControls = controls;
        
        _inputDriver?.OnDestroy();
        // The old driver is torn down before the new one is built. The new one is then awakened
        // with this transform and camera and enabled, in that order.
        _inputDriver = PlayerInputDriver.Create(controls, _options);
        _inputDriver.OnAwake(transform, _camera);
        _inputDriver.OnEnable();
    }

    private void DetermineDefaultControls()
    {
        // Starts from the scheme set in the inspector and steps down through lower enum values
        // until one passes the device check. The loop therefore needs some lower value to pass.
        _defaultControls = _controls;
        
        while (!PlayerInputDriver.HasRequiredDevices(_defaultControls))
        {
            _defaultControls--;
        }
    }

    #endregion
}
