using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.UI;
using Echo;
using Echo.Networking;

/// <summary>
/// Collects a session id typed one character per input field, from the keypad or the keyboard, and
/// shows the join result.
/// </summary>
public class SessionIdInput : MonoBehaviour
{
    [Header("User Interface Objects")] 
    [SerializeField] private TMP_InputField[] sessionIdInputFields;
    [SerializeField] private TMP_Text sessionIdStatusText;
    [SerializeField] private Button sessionConnectButton;
    
    [Header("Localization Strings")] 
    [SerializeField] private LocalizedString sessionIdStatusEmpty;
    [SerializeField] private LocalizedString sessionIdStatusConnecting;
    [SerializeField] private LocalizedString sessionIdStatusInvalid;
    [SerializeField] private LocalizedString sessionIdStatusMax;
    [SerializeField] private LocalizedString sessionIdStatusStarted;
    [SerializeField] private LocalizedString sessionIdStatusPrepared;
    [SerializeField] private LocalizedString sessionIdStatusContent;
    [SerializeField] private LocalizedString sessionIdStatusVersion;
    [SerializeField] private LocalizedString sessionIdStatusSuccess;
    
    [Header("Session Id Events")]
    [SerializeField] private UnityEngine.Events.UnityEvent onSessionIdAccepted;
    [SerializeField] private UnityEngine.Events.UnityEvent onContentUpdate;

    /// <summary>
    /// This guards against a second connect attempt while one is still pending; ResetInput and a
    /// SUCCESS result clear it.
    /// </summary>
    private bool _startingConnectionWithGuide;

    private void OnEnable()
    {
        ResetInput(null);
        EchoExplore.multiplayer.GuideConnectionStatusChanged += OnGuideConnectStatusChange;
    }

    private void OnDisable()
    {
        EchoExplore.multiplayer.GuideConnectionStatusChanged -= OnGuideConnectStatusChange;
    }

    private void Update()
    {
        EnterToConnectDetection();
    }
    
    private void EnterToConnectDetection()
    {
        var keyboard = Keyboard.current;
        if (keyboard is null)
        {
            return;
        }
    
        if (keyboard.enterKey.wasPressedThisFrame || keyboard.numpadEnterKey.wasPressedThisFrame)
        {
            Connect();
        }
    }
    
    public void RegisterKeyPress(string key)
    {
        // The next free field is found by the joined text length, which assumes each filled field
        // holds exactly one character; with 6 fields and "123" typed, the key goes into field 3.
        if (IdFromInputFields().Length < sessionIdInputFields.Length)
        {
            sessionIdInputFields[IdFromInputFields().Length].text = key;
        }
        else
        {
            // When every field is full, the next key starts a new id: all fields are emptied and
            // the key goes into the first one.
            foreach (TMP_InputField inputField in sessionIdInputFields)
            {
                inputField.text = string.Empty;
            }

            sessionIdInputFields[0].Select();
            sessionIdInputFields[0].text = key;
        }
    }

    private string IdFromInputFields()
    {
        string id = "";
        foreach (TMP_InputField inputField in sessionIdInputFields)
        {
            // Empty fields are skipped, so a gap in the middle closes up in the returned id.
            if (inputField.text != string.Empty)
            {
                id += inputField.text;
            }
        }
        return id;
    }

    [ContextMenu("Connect")]
    public void Connect()
    {
        // The button is disabled first and turned back on only on the empty-id path or in
        // ResetInput after a result arrives.
        sessionConnectButton.interactable = false;
        string id = IdFromInputFields();
        if (id == "")
        {
            LocalizationUtility.SetLocalizedString(sessionIdStatusText, sessionIdStatusEmpty);
            sessionConnectButton.interactable = true;
            return;
        }

        LocalizationUtility.SetLocalizedString(sessionIdStatusText, sessionIdStatusConnecting);
    
        // A repeated Enter or click while connecting only redraws the "connecting" text; no second
        // request is sent.
        if (_startingConnectionWithGuide)
        {
            return;
        }
    
        _startingConnectionWithGuide = true;

        // With a network connection it joins through the cloud; without one it joins through the
        // offline server using the same id.
        if (EchoApp.GetSharedSystem<ConnectionSystem>().HasConnection)
        {
            EchoExplore.multiplayer.ConnectToGuideUsingSessionId(id, false);
        }
        else
        {
            EchoExplore.multiplayer.ConnectToOfflineServerUsingSessionId(id);
        }
    }

    private void OnGuideConnectStatusChange(ConnectToGuideResult result)
    {
        if (sessionIdStatusText == null)
            return;
  
        // A result with no matching case returns null, and ResetInput then blanks the status text.
        LocalizedString GetTextForStatus()
        {
            switch (result)
            {
                case ConnectToGuideResult.INVALID_SESSION_ID:
                    return sessionIdStatusInvalid;
                case ConnectToGuideResult.MAX_PLAYERS_REACHED:
                    return sessionIdStatusMax;
                case ConnectToGuideResult.SCENARIO_ALREADY_STARTED:
                    return sessionIdStatusStarted;
                case ConnectToGuideResult.SESSION_BEING_PREPARED:
                    return sessionIdStatusPrepared;
                case ConnectToGuideResult.CONTENT_MISMATCH:
                    return sessionIdStatusContent;
                case ConnectToGuideResult.APP_VERSION_MISMATCH:
                    return sessionIdStatusVersion;
                case ConnectToGuideResult.SUCCESS:
                    return sessionIdStatusSuccess;
            }
            return null;
        }

        LocalizedString connectionStatus = GetTextForStatus();
        // ResetInput runs for every result, so the button is turned back on and the pending flag
        // is cleared before the result-specific handling.
        ResetInput(connectionStatus);
        
        switch (result)
        {
            case ConnectToGuideResult.CONTENT_MISMATCH:
                onContentUpdate?.Invoke();
                break;
                        
            case ConnectToGuideResult.SUCCESS:
                _startingConnectionWithGuide = false;
                onSessionIdAccepted?.Invoke();
                break;
                        
            default:
                // On any failure other than content mismatch, focus goes back to the first field
                // so the id can be typed again.
                sessionIdInputFields[0].Select();
                break;
        }
    }
    
    private void ResetInput(LocalizedString statusText)
    {
        if (statusText != null)
        {
            LocalizationUtility.SetLocalizedString(sessionIdStatusText, statusText);
        }
        else
        {
            sessionIdStatusText.text = string.Empty;
        }
        
        sessionConnectButton.interactable = true;
        _startingConnectionWithGuide = false;
    }

    public void ClearSessionId()
    {
        foreach (TMP_InputField field in sessionIdInputFields)
        {
            field.text = string.Empty;
        }
    }
}
