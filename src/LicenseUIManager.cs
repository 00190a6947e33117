using Echo;
using Newtonsoft.Json.Linq;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Localization;

/// <summary>
/// Drives the licence check and activation screens and turns licence system callbacks into delayed
/// UnityEvents.
/// </summary>
public class LicenseUIManager : MonoBehaviour
{
    [Header("License Check Objects")]
    public GameObject licenseCheckObject;
    [Header("License Activation Objects")]
    public GameObject licenseActivationObject;
    public TMP_InputField[] productKeyInputFields;

    [Header("License Check Status")]
    public TMP_Text licenseCheckStatusText;
    [SerializeField] private LocalizedString licenseCheckStatusChecking;
    [SerializeField] private LocalizedString licenseCheckStatusFound;
    [SerializeField] private LocalizedString licenseCheckStatusNotFound;

    [Header("License Activation Status")]
    public TMP_Text licenseActivationStatusText;
    [SerializeField] private LocalizedString licenseActivationStatusSuccessful;
    [SerializeField] private LocalizedString licenseActivationStatusErrorProductcodeWrong;
    [SerializeField] private LocalizedString licenseActivationStatusErrorActivationAmount;
    [SerializeField] private LocalizedString licenseActivationStatusErrorSystemTime;
    [SerializeField] private LocalizedString licenseActivationStatusErrorProductcodeProblem;

    [Header("License Popup")]
    [SerializeField] private LocalizedString licensePopupRenewalTitle;
    [SerializeField] private LocalizedString licensePopupRenewalText;
    [SerializeField] private LocalizedString licensePopupExpiredTitle;
    [SerializeField] private LocalizedString licensePopupExpiredText;
    [SerializeField] private LocalizedString licensePopupOfflineTitle;
    [SerializeField] private LocalizedString licensePopupOfflineText;


    [Header("Timing")]
    [SerializeField] private float licenseStatusEventDelay = 0.5f;

    [Header("Navigation")] 
    public GameObject firstSelectedUIElement;
    
    [Header("License Check Events")]
    public UnityEvent onLicenseCheckSuccess;
    public UnityEvent onLicenseCheckFail;
    
    [Header("License Activation Events")]
    public UnityEvent onLicenseActivationSuccess;
    public UnityEvent onLicenseActivationFail;

    private enum licenseStatus
    {
        CHECK_SUCCESS,
        CHECK_FAIL,
        ACTIVATION_SUCCESS,
        ACTIVATION_FAIL
    }

    /// <summary>
    /// Subscribes before showing the check panel, so a result raised after enabling reaches this
    /// screen.
    /// </summary>
    private void OnEnable()
    {
        LicenseSystem licenseSystem = EchoApp.GetSharedSystem<LicenseSystem>();
        if (licenseSystem != null)
        {
            licenseSystem.onLicenseCheckSuccess += this.LicenseCheckSucces;
            licenseSystem.onLicenseCheckFail += this.LicenseCheckFail;
            licenseSystem.onLicenseActivateSuccess += this.LicenseActivationSucces;
            licenseSystem.onLicenseActivateFail += this.LicenseActivationFail;
        }

        ShowLicenseCheck();
        
        // Setting both the first-selected object and the current selection lets keyboard
        // navigation start on the intended element.
        EventSystem.current.firstSelectedGameObject = firstSelectedUIElement;
        if (EventSystem.current.currentSelectedGameObject != firstSelectedUIElement)
        {
            EventSystem.current.SetSelectedGameObject(firstSelectedUIElement);
        }
    }

    private void OnDisable()
    {
        LicenseSystem licenseSystem = EchoApp.GetSharedSystem<LicenseSystem>();
        if (licenseSystem)
        {
            licenseSystem.onLicenseCheckSuccess -= this.LicenseCheckSucces;
            licenseSystem.onLicenseCheckFail -= this.LicenseCheckFail;
            licenseSystem.onLicenseActivateSuccess -= this.LicenseActivationSucces;
            licenseSystem.onLicenseActivateFail -= this.LicenseActivationFail;
        }
    }

    private void ClearInputFields()
    {
        foreach (var inputField in productKeyInputFields)
        {
            inputField.text = "";
        }
        licenseActivationStatusText.text = "";
    }

    public void ShowLicenseCheck()
    {
        licenseCheckObject.GetComponent<FadeableElement>().Enable(true);
        licenseActivationObject.GetComponent<FadeableElement>().Disable(true);
    }

    public void ShowLicenseActivation()
    {
        ClearInputFields();
        licenseCheckObject.GetComponent<FadeableElement>().Disable(false);
        licenseActivationObject.GetComponent<FadeableElement>().Enable(false);
    }

    /// <summary>
    /// The guide licensing takes priority; the user-based activation runs only when no guide
    /// licensing is present.
    /// </summary>
    public void CheckLicense()
    {
        LocalizationUtility.SetLocalizedString(licenseCheckStatusText, licenseCheckStatusChecking);
        if (EchoGuide.licensing)
        {
            EchoGuide.licensing.CheckNodeLicense();
            return;
        }
        if (EchoCreate.licensing)
        {
            EchoCreate.licensing.ActivateLicenseUser(EchoCreate.authentication.currentUser.username);
        }
    }

    /// <summary>
    /// The fields are joined with dashes in array order, e.g. "AB12", "CD34", "EF56" becomes
    /// "AB12-CD34-EF56".
    /// </summary>
    public void ActivateLicense()
    {
        var productKey = "";
        for (int i = 0; i < productKeyInputFields.Length; i++)
        {
            productKey =  i == 0 ? productKeyInputFields[i].text : productKey + "-" + productKeyInputFields[i].text ;
        }
        EchoGuide.licensing.ActivateLicenseKey(productKey);
    }

    private void LicenseCheckSucces(string message)
    {
        LocalizationUtility.SetLocalizedString(licenseCheckStatusText, licenseCheckStatusFound);
        StartCoroutine(LicenseEventDelay(licenseStatus.CHECK_SUCCESS));
    }

    /// <summary>
    /// The named messages open a popup and wait for its confirm button; any other message falls
    /// through to the activation panel.
    /// </summary>
    private void LicenseCheckFail(string message)
    {
        var manager = GetComponentInParent<GuideMenuManager>();
        LocalizationUtility.SetLocalizedString(licenseCheckStatusText, licenseCheckStatusNotFound);
        switch (message)
        {
            case "VALIDATION_REQUIRED":
                manager.defaultPopup.OpenWithLocalizedText(licensePopupRenewalTitle, licensePopupRenewalText, false);
                // Each call adds another handler to onButtonConfirm, and nothing here removes it.
                manager.defaultPopup.onButtonConfirm += manager.PreviousPage;
                break;
            case "Current license is not active.":
                manager.defaultPopup.OpenWithLocalizedText(licensePopupExpiredTitle, licensePopupExpiredText, false);
                manager.defaultPopup.onButtonConfirm += ShowLicenseActivation;
                break;
            case "NO_OFFLINE_LICENSE":
                manager.defaultPopup.OpenWithLocalizedText(licensePopupOfflineTitle, licensePopupOfflineText, false);
                manager.defaultPopup.onButtonConfirm += manager.PreviousPage;
                break;
            default:
                // Only the unnamed failure path raises the check-fail event; the popup cases raise
                // no event.
                StartCoroutine(LicenseEventDelay(licenseStatus.CHECK_FAIL));
                if (EchoApp.GetSharedSystem<LicenseSystem>())
                {
                    ShowLicenseActivation();
                }

                break;
        }
    }

    private void LicenseActivationSucces(string message)
    {
        LocalizationUtility.SetLocalizedString(licenseCheckStatusText, licenseCheckStatusFound);
        LocalizationUtility.SetLocalizedString(licenseActivationStatusText, licenseActivationStatusSuccessful);
        StartCoroutine(LicenseEventDelay(licenseStatus.ACTIVATION_SUCCESS));
    }

    /// <summary>
    /// Known error codes map to their own texts; anything else is parsed as JSON for a "code"
    /// field.
    /// </summary>
    private void LicenseActivationFail(string message)
    {
        Debug.LogWarning(message);
        switch (message)
        {
            case "license_not_found":
                LocalizationUtility.SetLocalizedString(licenseCheckStatusText, licenseCheckStatusNotFound);
                LocalizationUtility.SetLocalizedString(licenseActivationStatusText, licenseActivationStatusErrorProductcodeWrong);
                break;
            case "license_activated_max_times":
                LocalizationUtility.SetLocalizedString(licenseCheckStatusText, licenseCheckStatusNotFound);
                LocalizationUtility.SetLocalizedString(licenseActivationStatusText, licenseActivationStatusErrorActivationAmount);
                break;
            default:
                try
                {
                    var code = JObject.Parse(message)["code"];
                    // If the JSON has no "code", the ToString call throws and the catch below
                    // shows the generic product-code problem.
                    if (code.ToString() == "date_header_invalid")
                    {
                        LocalizationUtility.SetLocalizedString(licenseCheckStatusText, licenseCheckStatusNotFound);
                        LocalizationUtility.SetLocalizedString(licenseActivationStatusText, licenseActivationStatusErrorSystemTime);
                    }
                    else
                    {
                        LocalizationUtility.SetLocalizedString(licenseCheckStatusText, licenseCheckStatusNotFound);
                        LocalizationUtility.SetLocalizedString(licenseActivationStatusText, licenseActivationStatusErrorProductcodeProblem);
                    }
                }
                catch
                {
                    LocalizationUtility.SetLocalizedString(licenseCheckStatusText, licenseCheckStatusNotFound);
                    LocalizationUtility.SetLocalizedString(licenseActivationStatusText, licenseActivationStatusErrorProductcodeProblem);
                }
                break;
        }
        // Every failure path, including parse errors, ends with the delayed fail event.
        StartCoroutine(LicenseEventDelay(licenseStatus.ACTIVATION_FAIL));
    }

    /// <summary>
    /// The delay lets the status text stay visible before listeners react to the result.
    /// </summary>
    private IEnumerator LicenseEventDelay(licenseStatus status)
    {
        yield return new WaitForSeconds(licenseStatusEventDelay);
        switch (status)
        {
            case licenseStatus.CHECK_SUCCESS:
                onLicenseCheckSuccess?.Invoke();
                break;
            case licenseStatus.CHECK_FAIL:
                onLicenseCheckFail?.Invoke();
                break;
            // Activation results reuse the check events, so listeners see a successful activation
            // as a successful check.
            case licenseStatus.ACTIVATION_SUCCESS:
                onLicenseCheckSuccess?.Invoke();
                break;
            case licenseStatus.ACTIVATION_FAIL:
                onLicenseCheckFail?.Invoke();
                break;
        }
    }
}
