using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit;

/// <summary>
/// Runs before the XR Interaction Toolkit's own interaction components so the interactors are
/// toggled before they process the frame.
/// </summary>
[DefaultExecutionOrder(XRControllerInteractorManager.k_UpdateOrder)]
public class XRControllerInteractorManager : MonoBehaviour
{
    /// <summary>
    /// Default XR Interaction Update Order Variables
    /// </summary>
    public const int k_UpdateOrder = -29991;
    
    /// <summary>
    /// Shared by every instance of this class.
    /// </summary>
    private static readonly List<IXRGroupMember> s_GroupMembers = new List<IXRGroupMember>();
    
    /// <summary>
    /// The groups of the XR Interaction Group which supports multiple clients working together.
    /// </summary>
    [Space]
    [Header("Interaction Group")]
    [SerializeField]
    [Tooltip("The GameObject containing the interaction group used for direct and distant manipulation.")]
    private XRInteractionGroup m_XRInteractionGroup;

    /// <summary>
    /// The interactors of the controller.
    /// </summary>
    [Space]
    [Header("Interactors")]
    [SerializeField]
    [Tooltip("The GameObject containing the interactor used for poke manipulation.")]
    private XRPokeInteractor m_PokeInteractor;
    [SerializeField]
    [Tooltip("The GameObject containing the interactor used for direct manipulation.")]
    private XRDirectInteractor m_DirectInteractor;
    [SerializeField]
    [Tooltip("The GameObject containing the interactor used for distant/ray manipulation.")]
    private XRRayInteractor m_RayInteractor;
    [SerializeField]
    [Tooltip("The GameObject containing the interactor used for teleportation.")]
    private XRRayInteractor m_TeleportInteractor;

    /// <summary>
    /// The controller actions used.
    /// </summary>
    [Space]
    [Header("Controller Actions")]
    [SerializeField]
    [Tooltip("The reference to the action to start the teleport aiming mode for this controller.")]
    private InputActionReference m_TeleportModeActivate;
    /// <summary>
    /// The action used to cancel the teleport aiming mode.
    /// </summary>
    [SerializeField]
    [Tooltip("The reference to the action to cancel the teleport aiming mode for this controller.")]
    private InputActionReference m_TeleportModeCancel;

    /// <summary>
    /// The action reference for poke input.
    /// </summary>
    [SerializeField]
    private InputActionReference m_PokeActivate;
    
    /// <summary>
    /// The action of snap turning the XR Origin with this controller.
    /// </summary>
    [SerializeField]
    [Tooltip("The reference to the action of snap turning the XR Origin with this controller.")]
    private InputActionReference m_SnapTurn;
    /// <summary>
    /// The action of moving the XR Origin with this controller.
    /// </summary>
    [SerializeField]
    [Tooltip("The reference to the action of moving the XR Origin with this controller.")]
    private InputActionReference m_Move;

    /// <summary>
    /// Locomotion setting for continuous move versus teleport.
    /// </summary>
    [Space]
    [Header("Locomotion Settings")]
    [SerializeField]
    [Tooltip("If true, continuous movement will be enabled. If false, teleport will enabled.")]
    private bool m_IsTeleportHand = false;

    /// <summary>
    /// Flag set when teleporting.
    /// </summary>
    private bool m_Teleporting = false;

    /// <summary>
    /// Flag set when poking
    /// </summary>
    private bool m_Poking = false;

    /// <summary>
    /// The running coroutine that hides the teleport ray after interaction events.
    /// </summary>
    private Coroutine m_AfterInteractionEventsCoroutine;

    /// <summary>
    /// Indicates whether this controller is set for teleport or continuous move.
    /// </summary>
    public bool isTeleportHand
    {
        // Setting this reapplies the locomotion actions at once, so it can be switched at runtime.
        get => m_IsTeleportHand;
        set
        {
            m_IsTeleportHand = value;
            UpdateLocomotionActions();
        }
    }

    /// <summary>
    /// Must stay the exact mirror of TeardownInteractorEvents, otherwise handlers stack up each
    /// time the object is re-enabled.
    /// </summary>
    private void SetupInteractorEvents()
    {
        // Setup Interactor events
        if (m_RayInteractor != null)
        {
            m_RayInteractor.selectEntered.AddListener(OnRaySelectEntered);
            m_RayInteractor.selectExited.AddListener(OnRaySelectExited);
        }

        var teleportModeActivateAction = GetInputAction(m_TeleportModeActivate);
        if (teleportModeActivateAction != null)
        {
            // Releasing the teleport activate action also ends teleport mode, in the same way as
            // the cancel action.
            teleportModeActivateAction.performed += OnStartTeleport;
            teleportModeActivateAction.canceled += OnCancelTeleport;
        }

        var teleportModeCancelAction = GetInputAction(m_TeleportModeCancel);
        if (teleportModeCancelAction != null)
        {
            teleportModeCancelAction.performed += OnCancelTeleport;
        }

        var pokeActivateAction = GetInputAction(m_PokeActivate);
        if (pokeActivateAction != null)
        {
            pokeActivateAction.performed += OnStartPoke;
            pokeActivateAction.canceled += OnCancelPoke;
        }
    }

    private void TeardownInteractorEvents()
    {
        if (m_RayInteractor != null)
        {
            m_RayInteractor.selectEntered.RemoveListener(OnRaySelectEntered);
            m_RayInteractor.selectExited.RemoveListener(OnRaySelectExited);
        }

        var teleportModeActivateAction = GetInputAction(m_TeleportModeActivate);
        if (teleportModeActivateAction != null)
        {
            teleportModeActivateAction.performed -= OnStartTeleport;
            teleportModeActivateAction.canceled -= OnCancelTeleport;
        }

        var teleportModeCancelAction = GetInputAction(m_TeleportModeCancel);
        if (teleportModeCancelAction != null)
        {
            teleportModeCancelAction.performed -= OnCancelTeleport;
        }

        var pokeActivateAction = GetInputAction(m_PokeActivate);
        if (pokeActivateAction != null)
        {
            pokeActivateAction.performed -= OnStartPoke;
            pokeActivateAction.canceled -= OnCancelPoke;
        }
    }

    /// <summary>
    /// The teleport ray replaces the ray interactor while aiming, so both are never shown together.
    /// </summary>
    private void OnStartTeleport(InputAction.CallbackContext context)
    {
        m_Teleporting = true;

        if (m_TeleportInteractor != null)
            m_TeleportInteractor.gameObject.SetActive(true);

        // Passing the negated flag hides the ray while teleporting and shows it again on cancel.
        RayInteractorUpdate(!m_Teleporting);
    }

    /// <summary>
    /// The teleport interactor is not deactivated here; the coroutine turns it off at the end of
    /// the frame.
    /// </summary>
    private void OnCancelTeleport(InputAction.CallbackContext context)
    {
        m_Teleporting = false;

        RayInteractorUpdate(!m_Teleporting);
    }

    /// <summary>
    /// Poking likewise swaps the ray interactor for the poke interactor until the poke action is
    /// released.
    /// </summary>
    private void OnStartPoke(InputAction.CallbackContext context)
    {
        m_Poking = true;

        if (m_PokeInteractor != null)
            m_PokeInteractor.gameObject.SetActive(true);

        RayInteractorUpdate(!m_Poking);
    }

    private void OnCancelPoke(InputAction.CallbackContext context)
    {
        m_Poking = false;

        if (m_PokeInteractor != null)
            m_PokeInteractor.gameObject.SetActive(false);

        RayInteractorUpdate(!m_Poking);
    }

    private void RayInteractorUpdate(bool activate)
    {
        // The ray may be in a different game object here (e.g. when using Hover interaction)
        if (m_RayInteractor != null)
            m_RayInteractor.gameObject.SetActive(activate);
    }

    /// <summary>
    /// While the ray holds a selection, all locomotion is disabled, so a grab can't also move or
    /// turn the rig.
    /// </summary>
    private void OnRaySelectEntered(SelectEnterEventArgs args)
    {
        DisableLocomotionActions();
    }

    /// <summary>
    /// Reapplies the hand's locomotion mode rather than just enabling everything.
    /// </summary>
    private void OnRaySelectExited(SelectExitEventArgs args)
    {
        UpdateLocomotionActions();
    }

    protected void Awake()
    {
        m_AfterInteractionEventsCoroutine = StartCoroutine(OnAfterInteractionEvents());
    }

    /// <summary>
    /// Both interactors start inactive so they only appear on their input action.
    /// </summary>
    protected void OnEnable()
    {
        // Disable the TeleportInteractor on enable (Unity may serialize as enabled)
        if (m_TeleportInteractor != null)
            m_TeleportInteractor.gameObject.SetActive(false);

        if (m_PokeInteractor != null)
            m_PokeInteractor.gameObject.SetActive(false);

        if (m_AfterInteractionEventsCoroutine == null)
            m_AfterInteractionEventsCoroutine = StartCoroutine(OnAfterInteractionEvents());

        SetupInteractorEvents();
    }

    protected void OnDisable()
    {
        if (m_AfterInteractionEventsCoroutine != null)
        {
            StopCoroutine(m_AfterInteractionEventsCoroutine);
            m_AfterInteractionEventsCoroutine = null;
        }

        TeardownInteractorEvents();
    }

    protected void Start()
    {
        UpdateLocomotionActions();
    }

    /// <summary>
    /// Does nothing forever if there is no teleport interactor; otherwise checks once per frame,
    /// after interaction events.
    /// </summary>
    private IEnumerator OnAfterInteractionEvents()
    {
        if (m_TeleportInteractor == null)
            yield break;

        while (true)
        {
            // Yield after the interaction events have been sent out
            // (XRInteractionGroup and all interactors).
            yield return null;

            // Since the teleport ray only supports edge-down press, disable any active teleport ray that did
            // not end with a teleport so it isn't visible until the next edge-down.
            if (!m_Teleporting)
            {
                if (m_TeleportInteractor.gameObject.activeSelf)
                    m_TeleportInteractor.gameObject.SetActive(false);
            }
        }
        // ReSharper disable once IteratorNeverReturns
    }

    private void UpdateLocomotionActions()
    {
        // Modified to check for whether the action is null since otherwise if it isn't set it'll display an error.

        // Note: This code does not prevent the hand from having both teleport and move actions enabled at the same time,
        //       but the teleport interactor prevents this by only performing teleport when there is free space.
        SetEnabled(m_Move, !m_IsTeleportHand);
        // Snap turn is tied to the teleport hand, so a move hand has continuous move but no snap
        // turn.
        SetEnabled(m_TeleportModeActivate, m_IsTeleportHand);
        SetEnabled(m_TeleportModeCancel, m_IsTeleportHand);
        SetEnabled(m_SnapTurn, m_IsTeleportHand);
    }

    private void DisableLocomotionActions()
    {
        // Modified to check for whether the action is null since otherwise if it isn't set it'll display an error.

        DisableAction(m_Move);
        DisableAction(m_TeleportModeActivate);
        DisableAction(m_TeleportModeCancel);
        DisableAction(m_SnapTurn);
    }

    private static void SetEnabled(InputActionReference actionReference, bool enabled)
    {
        if (enabled)
            EnableAction(actionReference);
        else
            DisableAction(actionReference);
    }

    private static void EnableAction(InputActionReference actionReference)
    {
        var action = GetInputAction(actionReference);
        // Only toggles actions whose state differs, and does nothing for unset references.
        if (action is { enabled: false })
            action.Enable();
    }

    private static void DisableAction(InputActionReference actionReference)
    {
        var action = GetInputAction(actionReference);
        if (action is { enabled: true })
            action.Disable();
    }

    private static InputAction GetInputAction(InputActionReference actionReference)
    {
        return actionReference != null ? actionReference.action : null;
    }
}
