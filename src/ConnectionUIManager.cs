using System.Collections;
using Echo;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;

/// <summary>
/// Shows the result of the shared connection check and, after a short delay, raises the success or
/// failure event for the active mode.
/// </summary>
public class ConnectionUIManager : MonoBehaviour
{
    [Header("Connection Status")]
    [SerializeField] private TMP_Text connectionCheckStatusText;
    [SerializeField] private LocalizedString connectionChecking;
    [SerializeField] private LocalizedString connectionSuccess;
    [SerializeField] private LocalizedString connectionFailure;

    [Header("Connection Popup")]
    [SerializeField] private LocalizedString offlinePopupTitle;
    [SerializeField] private LocalizedString offlinePopupText;

    [Header("Connection Check Events")]
    public UnityEvent onConnectionCheckSuccess;
    public UnityEvent onConnectionCheckFail;

    [Header("Timing")]
    [SerializeField] private float connectionStatusEventDelay = 0.5f;

    private void OnEnable() {
        EchoApp.GetSharedSystem<ConnectionSystem>().ConnectionResult += ConnectionStatusChanged;
        // Reset to the checking text on every enable, so a stale result from an earlier check is
        // not shown.
        LocalizationUtility.SetLocalizedString(connectionCheckStatusText, connectionChecking);
    }

    private void OnDisable() {
        var connectionSystem = EchoApp.GetSharedSystem<ConnectionSystem>();
        // The shared system can be gone during teardown, so unsubscribing is guarded.
        if (connectionSystem != null) {
            connectionSystem.ConnectionResult -= ConnectionStatusChanged;
        }
    }

    private void ConnectionStatusChanged(bool connected) {
        if (connected) {
            LocalizationUtility.SetLocalizedString(connectionCheckStatusText, connectionSuccess);
        }
        else {
            LocalizationUtility.SetLocalizedString(connectionCheckStatusText, connectionFailure);
        }

        // Each result starts its own delayed coroutine, so two results within the delay raise two
        // events.
        StartCoroutine(ConnectionEventDelay(connected));
    }

    private IEnumerator ConnectionEventDelay(bool connected) {
        yield return new WaitForSeconds(connectionStatusEventDelay);

        if (connected) {
            onConnectionCheckSuccess?.Invoke();
        } else if (EchoGuide.connection) {
            var guideMenuManager = GetComponentInParent<GuideMenuManager>();
            guideMenuManager.defaultPopup.OpenWithLocalizedText(offlinePopupTitle, offlinePopupText, false);
            // The handler is added on each failure and never removed here, so repeated failures
            // can stack it on the shared popup.
            guideMenuManager.defaultPopup.onButtonConfirm += OnConnectionFailed;
        } else if (EchoExplore.connection) {
            OnConnectionFailed();
        }
    }

    private void OnConnectionFailed() {
        onConnectionCheckFail?.Invoke();
    }
}
