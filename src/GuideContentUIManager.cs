/*
 * Drives the guide's content-check screen by listening to the shared ContentSystem's
 * update-needed, missing-cache, check-success and update-failed events, showing each in a
 * localized status line and answering them through the parent GuideMenuManager's default popup. An
 * update prompt is built from localized fragments. Confirming it starts the cache update with a
 * per-frame progress bar. Declining it either clears the runtime cache or loads content anyway,
 * depending on whether the update was mandatory. Results reach other objects through the
 * onContentLoadSuccess and onContentLoadFail UnityEvents, and every popup path relies on the menu
 * manager cached in Awake.
 */
using System.Collections;
using Echo;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;

public class GuideContentUIManager : MonoBehaviour
{
    [Header("Content Status")]
    [SerializeField] TMP_Text contentLoadStatusText;
    [SerializeField] LocalizedString contentStatusChecking;
    [SerializeField] LocalizedString contentStatusUpdateFound;
    [SerializeField] LocalizedString contentStatusMissingData;
    [SerializeField] LocalizedString contentStatusLoadFail;
    [SerializeField] LocalizedString contentStatusUpdateComplete;
    [SerializeField] LocalizedString contentStatusUpdateDownloading;
    [SerializeField] LocalizedString contentStatusUpdateProcessing;

    [Header("Content Popup")]
    [SerializeField] LocalizedString contentPopupUpdateTitle;
    [SerializeField] LocalizedString contentPopupUpdateTextThereIs;
    [SerializeField] LocalizedString contentPopupUpdateTextMandatory;
    [SerializeField] LocalizedString contentPopupUpdateTextFilesize;
    [SerializeField] LocalizedString contentPopupUpdateTextAvailable;
    [SerializeField] LocalizedString contentPopupUpdateTextConfirmation;
    [SerializeField] LocalizedString contentPopupCacheTitle;
    [SerializeField] LocalizedString contentPopupCacheText;
    [SerializeField] LocalizedString contentPopupErrorTitle;
    [SerializeField] LocalizedString contentPopupErrorText;

    [Header("Content Load Objects")]
    [SerializeField] GameObject contentLoadStatusBar;
    [SerializeField] Image contentLoadStatusBarProgress;
    [SerializeField] TMP_Text contentLoadStatusBarText;

    [Header("Content Load Events")]
    public UnityEvent onContentLoadSuccess;
    public UnityEvent onContentLoadFail;

    /// <summary>
    /// Written by OnContentNeedsUpdate and read later by the decline handler and the progress
    /// routine, so both describe the most recent update prompt.
    /// </summary>
    bool _isMandatoryUpdate;
    long _downloadSize;
    GuideMenuManager _menuManager;

    void Awake()
    {
        // Looked up once; every popup and page change below goes through this reference, so the
        // manager must sit on this object or a parent.
        _menuManager = GetComponentInParent<GuideMenuManager>();
    }

    void OnEnable()
    {
        var contentSystem = EchoApp.GetSharedSystem<ContentSystem>();
        // With no ContentSystem registered, nothing is subscribed and the screen just shows the
        // checking status.
        if (contentSystem != null) {
            contentSystem.UpdateNeeded += OnContentNeedsUpdate;
            contentSystem.MissingCache += OnContentHasMissingCache;
            contentSystem.CheckSuccessful += OnContentLoadSuccess;
            contentSystem.UpdateFailed += OnContentLoadFail;
        }

        // Each enable resets the status to checking and hides the progress bar, so an earlier
        // download display does not carry over.
        LocalizationUtility.SetLocalizedString(contentLoadStatusText, contentStatusChecking);
        contentLoadStatusBar.SetActive(false);
    }

    void OnDisable()
    {
        var contentSystem = EchoApp.GetSharedSystem<ContentSystem>();
        if (contentSystem != null) {
            contentSystem.UpdateNeeded -= OnContentNeedsUpdate;
            contentSystem.MissingCache -= OnContentHasMissingCache;
            contentSystem.CheckSuccessful -= OnContentLoadSuccess;
            contentSystem.UpdateFailed -= OnContentLoadFail;
        }
    }
    
    void OnContentNeedsUpdate(long downloadSize, bool isMandatory)
    {
        _downloadSize = downloadSize;
        _isMandatoryUpdate = isMandatory;
        
        LocalizationUtility.SetLocalizedString(contentLoadStatusText, contentStatusUpdateFound);
        
        // Building the popup text needs asynchronous localization lookups, so it runs as a
        // coroutine.
        StartCoroutine(OnContentNeedsUpdateRoutine(downloadSize));
    }
    
    IEnumerator OnContentNeedsUpdateRoutine(long downloadSize)
    {
        // Bytes become megabytes with two decimals, e.g. 5,242,880 bytes gives 5.00 MB.
        var sizeInMb = (downloadSize / 1024f / 1024f).ToString("F2") + " MB";

        // The mandatory fragment is awaited first and inserted only for a mandatory update;
        // otherwise an empty string takes its place.
        var mandatoryTextOperation = contentPopupUpdateTextMandatory.GetLocalizedStringAsync();
        yield return mandatoryTextOperation;
        var popupTextMandatory = _isMandatoryUpdate ? mandatoryTextOperation.Result : "";

        // The other four fragments are requested together and polled once per frame until all have
        // completed.
        var fileSizeTextOperation = contentPopupUpdateTextFilesize.GetLocalizedStringAsync();
        var updateTextThereIsOperation = contentPopupUpdateTextThereIs.GetLocalizedStringAsync();
        var updateTextAvailableOperation = contentPopupUpdateTextAvailable.GetLocalizedStringAsync();
        var updateTextConfirmationOperation = contentPopupUpdateTextConfirmation.GetLocalizedStringAsync();
        
        while (!fileSizeTextOperation.IsDone ||
               !updateTextThereIsOperation.IsDone ||
               !updateTextAvailableOperation.IsDone ||
               !updateTextConfirmationOperation.IsDone)
        {
            yield return null;
        }
            
        // The size line appears only for a positive size; the message reads ThereIs, Mandatory,
        // Available, the optional newline and size, then a full stop, a newline and the
        // confirmation question.
        var popupTextSize = downloadSize > 0 ? "\n" + fileSizeTextOperation.Result + " " + sizeInMb : "";
        var popupText = updateTextThereIsOperation.Result + popupTextMandatory + 
                        updateTextAvailableOperation.Result + popupTextSize + ".\n" + 
                        updateTextConfirmationOperation.Result;
            
        // Opened with true as its third argument, unlike the cache and error popups, and with both
        // confirm and cancel routed to the update handlers.
        _menuManager.defaultPopup.OpenWithLocalizedText(contentPopupUpdateTitle, popupText, true);
        _menuManager.defaultPopup.onButtonConfirm += OnUpdateAccept;
        _menuManager.defaultPopup.onButtonCancel += OnUpdateDecline;
    }

    void OnUpdateAccept()
    {
        // Starts the cache update and at once begins polling its progress for the status bar.
        EchoApp.GetSharedSystem<ContentSystem>().UpdateCache();
        StartCoroutine(DownloadProgressRoutine());
    }

    void OnUpdateDecline()
    {
        // A declined mandatory update clears the runtime cache and opens menu page 1 instead of
        // loading content; an optional one loads content with true, whereas LoadContent passes
        // false.
        if (_isMandatoryUpdate) {
            EchoGuide.ClearRuntimeCache();
            _menuManager.OpenPage(1);
            return;
        }
        
        EchoApp.GetSharedSystem<ContentSystem>().LoadContentForGuide(true);
    }

    void OnContentHasMissingCache()
    {
        LocalizationUtility.SetLocalizedString(contentLoadStatusText, contentStatusMissingData);
        // The missing-cache path clears the runtime cache, logs an error and shows a popup whose
        // confirm raises onContentLoadFail.
        EchoGuide.ClearRuntimeCache();
        
        Debug.LogError("Content has missing cache.");
        _menuManager.defaultPopup.OpenWithLocalizedText(contentPopupCacheTitle, contentPopupCacheText, false);
        _menuManager.defaultPopup.onButtonConfirm += OnMissingDataAccept;
    }
    void OnMissingDataAccept()
    {
        Debug.LogError("missing data accept");
        onContentLoadFail?.Invoke();
    }

    void OnContentLoadFailAccept()
    {
        onContentLoadFail?.Invoke();
    }

    void OnContentLoadSuccess()
    {
        StartCoroutine(ContentLoadSuccessRoutine());
    }

    void OnContentLoadFail()
    {
        LocalizationUtility.SetLocalizedString(contentLoadStatusText, contentStatusLoadFail);
        
        // Same pattern as the missing-cache case: confirming the error popup ends in
        // onContentLoadFail.
        _menuManager.defaultPopup.OpenWithLocalizedText(contentPopupErrorTitle, contentPopupErrorText, false);
        _menuManager.defaultPopup.onButtonConfirm += OnContentLoadFailAccept;
    }

    /// <summary>
    /// Public entry point that asks the ContentSystem to load guide content with false; results
    /// arrive through the events subscribed in OnEnable.
    /// </summary>
    public void LoadContent()
    {
        EchoApp.GetSharedSystem<ContentSystem>().LoadContentForGuide(false);
    }
    
    IEnumerator ContentLoadSuccessRoutine()
    {
        // Waits one second of scaled time before reporting completion and raising
        // onContentLoadSuccess.
        yield return new WaitForSeconds(1);
        LocalizationUtility.SetLocalizedString(contentLoadStatusText, contentStatusUpdateComplete);
        onContentLoadSuccess?.Invoke();
    }
    
    IEnumerator DownloadProgressRoutine()
    {
        LocalizationUtility.SetLocalizedString(contentLoadStatusText, contentStatusUpdateDownloading);
        
        contentLoadStatusBar.SetActive(true);
        contentLoadStatusBarProgress.fillAmount = 0f;
        // Placeholder shown until the first loop pass writes real numbers.
        contentLoadStatusBarText.text = "00.00 MB / 00.00 MB";
        
        var contentSystem = EchoApp.GetSharedSystem<ContentSystem>();
        
        // Runs only while both the model and the interactable scene percentages are below 1, so it
        // ends as soon as either one reaches 1.
        while (contentSystem.modelSceneDownloadPercentage < 1f &&
               contentSystem.interactableSceneDownloadLoadPercentage < 1f)
        {
            // Bar and text follow the model scene percentage only; at 0.5 of a 10 MB download the
            // text reads 5.00 MB / 10.00 MB.
            contentLoadStatusBarProgress.fillAmount = contentSystem.modelSceneDownloadPercentage;
            
            var downloadSizeInMb = _downloadSize / 1024f / 1024f;
            var progressSize = contentSystem.modelSceneDownloadPercentage * downloadSizeInMb;
            contentLoadStatusBarText.text = 
                progressSize.ToString("F2") + " MB / " + 
                downloadSizeInMb.ToString("F2") + " MB";
            
            yield return null;
        }
        
        LocalizationUtility.SetLocalizedString(contentLoadStatusText, contentStatusUpdateProcessing);
        contentLoadStatusBar.SetActive(false);
    }
}
