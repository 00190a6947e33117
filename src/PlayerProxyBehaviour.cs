/*
 * Controls how a networked player avatar looks and syncs on each client. When Photon instantiates
 * a Player-tagged object, OnPhotonInstantiate picks a default visibility. The local owner's own
 * avatar is hidden, and other avatars are rendered after play-mode rules run. Visibility goes
 * through SetRuntimeVisibility, which combines the material swap with renderer toggling, and
 * callers can later override or reset it. Each physics step places the body under the head, and
 * each frame removes the body's tilt so it only turns about the vertical axis.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;
using Echo;
using Echo.Shared.Player;

/// <summary>
/// Represents the visual proxy of a player for other remote devices to see.
/// </summary>
public class PlayerProxyBehaviour : MonoBehaviour, IPunInstantiateMagicCallback, IPlayerProxy
{
    #region Private Fields

    [Header("Body")]
    [SerializeField] private Transform _head;
    [SerializeField] private Transform _leftHand;
    [SerializeField] private Transform _rightHand;
    [SerializeField] private Transform _body;
    /// <summary>
    /// Vertical drop from head to body in world units; a head at y = 1.7 places the body at y =
    /// 0.95.
    /// </summary>
    [SerializeField] private float _headBodyOffset = 0.75f;

    [Header("Synchronisation")] 
    [SerializeField] private PhotonView[] _views;

    [Header("Graphics")]
    [SerializeField] private Renderer _headRenderer;
    [SerializeField] private Renderer _bodyRenderer;
    [SerializeField] private Renderer[] _handRenderers;
    [SerializeField] private Material _transparentHeadMaterial;
    [SerializeField] private Material _transparentBodyMaterial;
    [SerializeField] private Material _transparentHandMaterial;
    
    /// <summary>
    /// Original materials captured in Awake so SetTransparent(false) can put them back.
    /// </summary>
    private Material _headMaterial;
    private Material _bodyMaterial;
    private Material _handMaterial;

    private Renderer[] _renderers;

    private ViewSynchronization[] _viewSynchronisationMethods;
    /// <summary>
    /// Holds the enum's default value until OnPhotonInstantiate applies _defaultVisibility.
    /// </summary>
    private PlayerVisibility _runtimeVisibility;
    private PlayerVisibility _defaultVisibility;
    
    #endregion
    #region Public Properties

    /// <summary>
    /// Head transform of the player.
    /// </summary>
    public Transform Head => _head;
    
    /// <summary>
    /// Left hand transform of the player.
    /// </summary>
    public Transform LeftHand => _leftHand;
    
    /// <summary>
    /// Right hand transform of the player.
    /// </summary>
    public Transform RightHand => _rightHand;
    
    /// <summary>
    /// Body transform of the player.
    /// </summary>
    public Transform Body => _body;

    public Transform Transform => transform;

    /// <summary>
    /// Whether or not the proxy is visible.
    /// </summary>
    public bool Rendered { get; private set; } = true;
    
    /// <summary>
    /// Whether or not the proxy is synchronized.
    /// </summary>
    public bool Synchronized { get; private set; } = true;
    
    /// <summary>
    /// Read from View, so it is only usable after Awake has assigned it.
    /// </summary>
    public int ControllerActorNumber => View.ControllerActorNr;
    
    /// <summary>
    /// Photon view component.
    /// </summary>
    public PhotonView View { get; private set; }

    /// <summary>
    /// Whether or not the proxy is transparent.
    /// </summary>
    public bool Transparent { get; private set; } = false;

    #endregion
    #region Monobehaviour Callbacks

    private void Awake()
    {
        View = GetComponent<PhotonView>();
        // Collected once in Awake from the active children, so EnableRendering toggles this fixed
        // set.
        _renderers = GetComponentsInChildren<Renderer>();
        _headMaterial = _headRenderer.material;
        _bodyMaterial = _bodyRenderer.material;
        // Only the first hand renderer's material is kept. _handRenderers must therefore not be
        // empty, and every hand is restored to that one material.
        _handMaterial = _handRenderers[0].material;

        // Saves each view's configured sync mode, so turning synchronisation back on restores it
        // rather than a fixed mode.
        _viewSynchronisationMethods = new ViewSynchronization[_views.Length];
        for (var i = 0; i < _views.Length; i++)
        {
            _viewSynchronisationMethods[i] = _views[i].Synchronization;
        }
    }

    private void FixedUpdate()
    {
        var headPosition = _head.position;
        // The body sits directly below the head by _headBodyOffset and copies the head's full
        // rotation here; LateUpdate then strips the tilt.
        _body.position = new Vector3(headPosition.x, headPosition.y - _headBodyOffset, headPosition.z);
        _body.rotation = _head.rotation;
    }

    private void LateUpdate()
    {
        // Scaling by Vector3.up keeps only the Y Euler angle. Local angles (20, 45, 10) become (0,
        // 45, 10 → 0), that is (0, 45, 0), so the body turns with the head without pitching or
        // rolling.
        _body.localEulerAngles = Vector3.Scale(_body.localEulerAngles, Vector3.up);
    }

    #endregion
    #region Public Methods

    public void EnableRendering(bool value)
    {
        // The flag, not the renderers, decides the early return. A call matching Rendered does
        // nothing even if a renderer was switched some other way.
        if (value == Rendered)
        {
            return;
        }

        foreach (var r in _renderers)
        {
            if (r == null)
            {
                // Ignore renderers that were destroyed
                continue;
            }
            
            r.enabled = value;
        }

        Rendered = value;
    }

    public void EnableSynchronization(bool value)
    {
        if (value == Synchronized)
        {
            return;
        }

        for (var i = 0; i < _views.Length; i++)
        {
            // Off stops the view from syncing; true restores the mode saved in Awake for the same
            // index.
            _views[i].Synchronization = value ? _viewSynchronisationMethods[i] : ViewSynchronization.Off;
        }

        Synchronized = value;
    }

    public void SetTransparent(bool value)
    {
        if (value == Transparent)
        {
            return;
        }

        // Whole materials are swapped: the transparent ones come from the inspector and the
        // originals from Awake.
        _headRenderer.material = value ? _transparentHeadMaterial : _headMaterial;
        _bodyRenderer.material = value ? _transparentBodyMaterial : _bodyMaterial;
        foreach (var handRenderer in _handRenderers)
        {
            handRenderer.material = value ? _transparentHandMaterial : _handMaterial;
        }

        Transparent = value;
    }
    
    public void OverrideVisibility(PlayerVisibility visibility)
    {
        // Skipping an unchanged value avoids re-running the material swap and the renderer loop.
        if (_runtimeVisibility == visibility)
        {
            return;
        }
        
        SetRuntimeVisibility(visibility);
    }

    public void ResetVisibility()
    {
        if (_runtimeVisibility == _defaultVisibility)
        {
            return;
        }
        
        SetRuntimeVisibility(_defaultVisibility);
    }

    private void SetRuntimeVisibility(PlayerVisibility visibility)
    {
        _runtimeVisibility = visibility;
        // NONE only turns renderers off and leaves transparency as it was. TRANSPARENT and
        // RENDERED set the materials before enabling rendering, so they are in place when the
        // proxy shows.
        switch (_runtimeVisibility)
        {
            case PlayerVisibility.NONE:
                EnableRendering(false);
                break;
            case PlayerVisibility.TRANSPARENT:
                SetTransparent(true);
                EnableRendering(true);
                break;
            case PlayerVisibility.RENDERED:
                SetTransparent(false);
                EnableRendering(true);
                break;
        }
    }

    #endregion
    #region Photon Callbacks

    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        var view = info.photonView;

        // Is not a player
        if (!view.gameObject.CompareTag("Player"))
        {
            return;
        }

        // Is my own avatar that was just instantiated
        if (view.IsMine)
        {
            // The local owner does not see its own avatar.
            _defaultVisibility = PlayerVisibility.NONE;
        }
        else // Is the avatar that the guide instantiated
        {
            _defaultVisibility = PlayerVisibility.RENDERED;
            // Play-mode rules run before SetRuntimeVisibility applies RENDERED below.
            SetVisibilityBasedOnPlayMode();
        }
        
        SetRuntimeVisibility(_defaultVisibility);
    }

    private void SetVisibilityBasedOnPlayMode()
    {
        // The explore application defers to the multiplayer service. The guide application, in
        // individual play, makes every player transparent except the focused one.
        if (EchoExplore.IsExploreApplication)
        {
            EchoExplore.multiplayer.DisablePlayerEnabledStateIfIndividualPlayMode();
        }
        else if(EchoGuide.IsGuideApplication && EchoGuide.scenarioPlaying.CurrentPlayMode == Echo.Scenario.ScenarioPlayMode.INDIVIDUAL)
        {
            var focusedClientNr = EchoGuide.spectating.FocusedClientNr;
            // -1 means no client is focused, so the actor of the first occupied view is used
            // instead.
            if (focusedClientNr == -1)
            {
                // Guide is not focusing any client, set the first occupied view as the focused client
                focusedClientNr = EchoGuide.spectating.GetActorOfFirstOccupiedView();
            }
                    
            EchoGuide.players.SetTransparencyForAllExceptPlayer(focusedClientNr);
        }
    }
    
    #endregion
}
