using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnityEngine.Localization;
using Echo;

public class CloudUIManager : MonoBehaviour
{
    [Header("Interface Elements")]
    [SerializeField] private TMP_Text cloudStatusText;
    [SerializeField] private LocalizedString _cloudStatusConnecting;    
    [SerializeField] private LocalizedString _cloudStatusConnected;
    [SerializeField] private LocalizedString _cloudStatusError;

    [Header("Cloud connection Events")]
    [SerializeField] private UnityEvent onCloudConnectionSuccess;
    [SerializeField] private UnityEvent onCloudConnectionFail;

    [Header("Timing")]
    [SerializeField] private float cloudStatusEventDelay = 0.5f;

    /// <summary>
    /// Resets the status to connecting on each enable and waits for the lobby join event.
    /// </summary>
    private void OnEnable() 
    {
        EchoExplore.multiplayer.JoinedPhotonLobby += CloudConnectionSuccess;
        LocalizationUtility.SetLocalizedString(cloudStatusText, _cloudStatusConnecting);
    }

    /// <summary>
    /// The text is also reset here so it reads connecting when shown again.
    /// </summary>
    private void OnDisable() 
    {
        EchoExplore.multiplayer.JoinedPhotonLobby -= CloudConnectionSuccess;
        LocalizationUtility.SetLocalizedString(cloudStatusText, _cloudStatusConnecting);
    }

    /// <summary>
    /// Only success is wired; the failure branch is never reached from this class.
    /// </summary>
    private void CloudConnectionSuccess()
    {
        StartCoroutine(CloudEventDelay(true));
    }

    /// <summary>
    /// The status text changes at once, but the events fire after the delay, giving the text time
    /// to be read.
    /// </summary>
    private IEnumerator CloudEventDelay(bool success)
    {
        LocalizationUtility.SetLocalizedString(cloudStatusText, success ? _cloudStatusConnected : _cloudStatusError);
        // If the object is disabled during the wait, the coroutine stops and no event fires.
        yield return new WaitForSeconds(cloudStatusEventDelay);

        if (success)
        {
            onCloudConnectionSuccess?.Invoke();
        }
        else
        {
            onCloudConnectionFail?.Invoke();
        }
    }
}
