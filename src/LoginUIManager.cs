using Echo;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System.Collections;
using UnityEngine.Localization;

/// <summary>
/// Handles the login form: validation, username persistence, Enter to submit, and delayed success
/// events.
/// </summary>
public class LoginUIManager : MonoBehaviour
{
    [Header("User Interface Objects")]
    [SerializeField] private TMP_InputField usernameInputField = default;
    [SerializeField] private TMP_InputField passwordInputField = default;
    [SerializeField] private Toggle saveUsernameToggle = default;
    [SerializeField] private Button loginButton = default;

    [Header("Login Status")]
    [SerializeField] private TMP_Text loginStatusText = default;
    [SerializeField] private LocalizedString loginStatusMissingUsername;
    [SerializeField] private LocalizedString loginStatusMissingPassword;
    [SerializeField] private LocalizedString loginStatusProcessing;
    [SerializeField] private LocalizedString loginStatusSuccess;
    [SerializeField] private LocalizedString loginStatusFailure;

    [Header("Timing")]
    [SerializeField] private float loginStatusEventDelay = 1f;

    [Header("Navigation")] 
    [SerializeField] GameObject firstSelectedUIElement;
    
    [Header("Login Events")]
    public UnityEvent onLoginSuccess;
    public UnityEvent onLoginFail;

    private AuthenticationSystem _authentication = default;

    private void Awake()
    {
        _authentication = EchoApp.GetSharedSystem<AuthenticationSystem>();
    }
    
    /// <summary>
    /// Clearing first means a saved username, if any, overrides the blank field and turns the
    /// toggle back on.
    /// </summary>
    private void OnEnable()
    {
        ClearInputFields();
        _authentication.OnAuthSuccess += this.LoginSucces;
        _authentication.OnAuthFail += this.LoginFail;

        var username = PlayerPrefs.GetString("username");
        if (username != "")
        {
            usernameInputField.text = username;
            saveUsernameToggle.isOn = true;
        }

        EventSystem.current.firstSelectedGameObject = firstSelectedUIElement;
    }

    private void OnDisable()
    {
        // When the app is shutting down, the shared system may already be gone, so unsubscribing
        // is skipped.
        if (!EchoApp.IsAvailable)
        {
            return;
        }
        
        _authentication.OnAuthSuccess -= this.LoginSucces;
        _authentication.OnAuthFail -= this.LoginFail;
    }

    private void Update()
    {
        KeypressDetection();
    }

    private void KeypressDetection()
    {
        var kbd = Keyboard.current;
        if (kbd == null) return;

        // Submit disables the button, so Enter presses are ignored while a request is pending.
        if ((kbd.enterKey.wasPressedThisFrame || kbd.numpadEnterKey.wasPressedThisFrame) && loginButton.interactable) Submit();
    }

    public void Submit()
    {
        loginButton.interactable = false;

        var username = usernameInputField.text;
        var password = passwordInputField.text;

        if (username == "")
        {
            LocalizationUtility.SetLocalizedString(loginStatusText, loginStatusMissingUsername);
            loginButton.interactable = true;
            return;
        }
        // This runs before the password check, so the username is saved or cleared even when the
        // password is empty.
        PlayerPrefs.SetString("username", saveUsernameToggle.isOn ? username : "");

        if (password == "")
        {
            LocalizationUtility.SetLocalizedString(loginStatusText, loginStatusMissingPassword);
            loginButton.interactable = true;
            return;
        }

        LocalizationUtility.SetLocalizedString(loginStatusText, loginStatusProcessing);
        _authentication.AuthenticateUser(username, password);
    }

    private void ClearInputFields()
    {
        usernameInputField.text = "";
        passwordInputField.text = "";
        saveUsernameToggle.isOn = false;
        loginStatusText.text = "";
        loginButton.interactable = true;
    }

    private void LoginSucces(string message)
    {
        Debug.Log("[Login] Success: " + message);
        LocalizationUtility.SetLocalizedString(loginStatusText, loginStatusSuccess);
        StartCoroutine(LoginEventDelay(true));
    }
    
    private IEnumerator LoginEventDelay(bool success)
    {
        yield return new WaitForSeconds(loginStatusEventDelay);
        if (success)
        {
            onLoginSuccess?.Invoke();
        }
        else
        {
            onLoginFail?.Invoke();
        }
    }

    /// <summary>
    /// Unlike success, failure raises its event immediately and re-enables the button for another
    /// try.
    /// </summary>
    private void LoginFail(string message)
    {
        Debug.Log("[Login] Fail: " + message);
        LocalizationUtility.SetLocalizedString(loginStatusText, loginStatusFailure);
        loginButton.interactable = true;
        onLoginFail?.Invoke();
    }
}
