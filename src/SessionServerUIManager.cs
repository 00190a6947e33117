using System.Collections;
using System.Collections.Generic;
using Echo;
using Echo.Networking;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;

/// <summary>
/// Shows each step of the server connection with a fixed delay between status texts, then raises
/// success or fail.
/// </summary>
public class SessionServerUIManager : MonoBehaviour
{
    [Header("Server Status")]
    [SerializeField] private TMP_Text serverStatusText;
    [SerializeField] private LocalizedString serverStatusStarting;
    [SerializeField] private LocalizedString serverStatusActive;
    [SerializeField] private LocalizedString serverStatusConnecting;
    [SerializeField] private LocalizedString serverStatusNotAvailable;
    [SerializeField] private LocalizedString serverStatusOffline;
    [SerializeField] private LocalizedString serverStatusConnectionNone;
    [SerializeField] private LocalizedString serverStatusConnectionCloud;
    [SerializeField] private LocalizedString serverStatusConnectionOffline;

    [Header("Server Events")]
    public UnityEvent onServerSuccess;
    public UnityEvent onServerFail;

    [Header("Timing")]
    [SerializeField] private float serverStatusEventDelay = 0.5f;
    
    [Header("Debugging")]
    [SerializeField] private bool forceMissingServer;

    private void OnEnable()
    {
        EchoGuide.multiplayer.ServerConnectionUpdated += ServerConnectionUpdated;
        // The handler is onServerSuccess.Invoke, the same delegate that OnDisable removes, so the
        // pair cancels out.
        EchoGuide.multiplayer.JoinedRoom += onServerSuccess.Invoke;

        LocalizationUtility.SetLocalizedString(serverStatusText, serverStatusStarting);
    }
    
    private void OnDisable()
    {
        EchoGuide.multiplayer.ServerConnectionUpdated -= ServerConnectionUpdated;
        EchoGuide.multiplayer.JoinedRoom -= onServerSuccess.Invoke;
    }
    private void ServerConnectionUpdated(ServerConnectionType newServerConnection)
    {
        StartCoroutine(ServerConnectionResponseRoutine(newServerConnection));
    }

    public void CheckServer()
    {
        // This is a debugging switch that acts as if no server was found, which leads to
        // onServerFail.
        if (forceMissingServer)
        {
            StartCoroutine(ServerConnectionResponseRoutine(ServerConnectionType.NONE));
        }
        else
        {
            // Each call starts a new coroutine and none is stopped, so two quick calls make two
            // connect requests.
            StartCoroutine(ServerConnectionRoutine());
        }
    }

    private IEnumerator ServerConnectionRoutine()
    {
        // With the default 0.5 s, each branch takes about 1 s before the connect call.
        yield return new WaitForSeconds(serverStatusEventDelay);

        if (EchoGuide.connection.HasConnection)
        {
            LocalizationUtility.SetLocalizedString(serverStatusText, serverStatusActive);
            yield return new WaitForSeconds(serverStatusEventDelay);

            LocalizationUtility.SetLocalizedString(serverStatusText, serverStatusConnecting);
            EchoGuide.multiplayer.ConnectToCloudServer();
        }
        else
        {
            LocalizationUtility.SetLocalizedString(serverStatusText, serverStatusNotAvailable);
            yield return new WaitForSeconds(serverStatusEventDelay);

            LocalizationUtility.SetLocalizedString(serverStatusText, serverStatusOffline);
            EchoGuide.multiplayer.ConnectToOfflineServer();
        }
    }
    
    private IEnumerator ServerConnectionResponseRoutine(ServerConnectionType newServerConnection)
    {
        yield return new WaitForSeconds(serverStatusEventDelay);

        switch (newServerConnection)
        {
            case ServerConnectionType.NONE:
                LocalizationUtility.SetLocalizedString(serverStatusText, serverStatusConnectionNone);
                yield return new WaitForSeconds(serverStatusEventDelay);
                // Only NONE raises a signal from here; success comes from JoinedRoom instead.
                onServerFail?.Invoke();
                break;
            case ServerConnectionType.CLOUD:
                LocalizationUtility.SetLocalizedString(serverStatusText, serverStatusConnectionCloud);
                yield return new WaitForSeconds(serverStatusEventDelay);
                break;
            case ServerConnectionType.OFFLINE:
                LocalizationUtility.SetLocalizedString(serverStatusText, serverStatusConnectionOffline);
                yield return new WaitForSeconds(serverStatusEventDelay);
                break;
        }
    }
}
