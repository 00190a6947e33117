using System.Collections;
using Echo;
using Echo.Networking;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

public class ExploreContentUIManager : MonoBehaviour {
    [Header("Content Load Objects")]
    [SerializeField] private TMP_Text contentLoadStatusText;
    [SerializeField] private GameObject contentLoadStatusBar;
    [SerializeField] private Image contentLoadStatusBarProgress;
    [SerializeField] private TMP_Text contentLoadStatusBarText;
    [SerializeField] private Button contentLoadStatusButtonConfirm;
    [SerializeField] private Button contentLoadStatusButtonCancel;

    [Header("Content Status")]
    [SerializeField] private LocalizedString contentStatusChecking;
    [SerializeField] private LocalizedString contentStatusFound;
    [SerializeField] private LocalizedString contentStatusDownloading;
    [SerializeField] private LocalizedString contentStatusProcessing;
    [SerializeField] private LocalizedString contentStatusCompleted;
    
    [Header("Content Popup")]
    [SerializeField] private LocalizedString contentPopupTitle;
    [SerializeField] private LocalizedString contentPopupTextFilesize;
    [SerializeField] private LocalizedString contentPopupTextRequirement;
    [SerializeField] private LocalizedString contentPopupTextConfirmation;

    [Header("Content Update Events")]
    public UnityEvent onContentUpdateComplete;
    public UnityEvent onContentUpdateDecline;
    
    [Header("Timing")]
    [SerializeField] private float contentLoadStatusEventDelay = 0.5f;
    
    /// <summary>
    /// Entry point when newer content exists: shows the found status, then builds and shows the
    /// download prompt.
    /// </summary>
    public void OnContentNeedsUpdate() {
        LocalizationUtility.SetLocalizedString(contentLoadStatusText, contentStatusFound);
        StartCoroutine(OnContentNeedsUpdateRoutine());
    }

    IEnumerator OnContentNeedsUpdateRoutine() {
        long downloadSize = EchoExplore.content.LatestContentDownloadSize;
        // Bytes to megabytes with two decimals, e.g. 5,242,880 bytes gives "5.00 MB".
        string sizeInMb = (downloadSize / 1024f / 1024f).ToString("F2") + " MB";
        AsyncOperationHandle<string> fileSizeTextOperation = contentPopupTextFilesize.GetLocalizedStringAsync();
        yield return fileSizeTextOperation;
        // The size line is left out when the size is zero or unknown, so the prompt never shows
        // "0.00 MB".
        string promptDownloadSize = downloadSize > 0 ? "\n" + fileSizeTextOperation.Result + sizeInMb : "";
        
        AsyncOperationHandle<string> requirementTextOperation = contentPopupTextRequirement.GetLocalizedStringAsync();
        AsyncOperationHandle<string> confirmationTextOperation = contentPopupTextConfirmation.GetLocalizedStringAsync();
        
        // Both strings load in parallel; the prompt is built only after both finish, since Result
        // is not usable before.
        while (!requirementTextOperation.IsDone || !confirmationTextOperation.IsDone) {
            yield return null;
        }
        
        string promptText = requirementTextOperation.Result + promptDownloadSize + ".\n" + confirmationTextOperation.Result;
        
        // VR uses the inline confirm and cancel buttons; other modes use the shared popup, whose
        // handlers are added on each prompt.
        if (EchoExplore.CurrentExploreMode == ExploreMode.VR) {
            contentLoadStatusText.text = promptText;
            contentLoadStatusButtonConfirm.gameObject.SetActive(true);
            contentLoadStatusButtonCancel.gameObject.SetActive(true);
        }
        else {
            var menuManager = GetComponentInParent<ExploreMenuManager>();
            menuManager.defaultPopup.OpenWithLocalizedText(contentPopupTitle, promptText, true);
            menuManager.defaultPopup.onButtonConfirm += OnUpdateAccept;
            menuManager.defaultPopup.onButtonCancel += OnUpdateDecline;
        }
    }


    public void OnUpdateAccept() {
        if (contentLoadStatusButtonConfirm != null) contentLoadStatusButtonConfirm.gameObject.SetActive(false);
        if (contentLoadStatusButtonCancel != null) contentLoadStatusButtonCancel.gameObject.SetActive(false);

        AddressableContentInfo addressableContentInfo = EchoExplore.multiplayer.SharedAddressableInfo;
        
        // The download is started here; progress is only read by polling the shared content system
        // below.
        EchoExplore.content.DownloadAddressableBundleContent(addressableContentInfo);
        StartCoroutine(DownloadProgressRoutine());
    }

    public void OnUpdateDecline() {
        if (contentLoadStatusButtonConfirm != null) contentLoadStatusButtonConfirm.gameObject.SetActive(false);
        if (contentLoadStatusButtonCancel != null) contentLoadStatusButtonCancel.gameObject.SetActive(false);
        onContentUpdateDecline?.Invoke();
    }

    IEnumerator DownloadProgressRoutine() {
        LocalizationUtility.SetLocalizedString(contentLoadStatusText, contentStatusDownloading);
        contentLoadStatusBar.SetActive(true);
        contentLoadStatusBarProgress.fillAmount = 0;

        var contentSystem = EchoApp.GetSharedSystem<ContentSystem>();

        // The loop ends as soon as either percentage reaches 1, not when both do, and the bar
        // follows only the model scene percentage.
        while (contentSystem.modelSceneDownloadPercentage < 1 && contentSystem.interactableSceneDownloadLoadPercentage < 1) {
            contentLoadStatusBarProgress.fillAmount = contentSystem.modelSceneDownloadPercentage;
            var totalSize = contentSystem.LatestContentDownloadSize / 1024f / 1024f;
            // Downloaded amount is estimated as fraction times total, e.g. 0.25 of 40 MB shows
            // "10.00 MB / 40.00 MB".
            contentLoadStatusBarText.text = (contentSystem.modelSceneDownloadPercentage * totalSize).ToString("F2") + " MB / " + totalSize.ToString("F2") + " MB";
            yield return null;
        }
        
        LocalizationUtility.SetLocalizedString(contentLoadStatusText, contentStatusProcessing);
        contentLoadStatusBar.SetActive(false);

        // The processing and completed texts each stay up for the delay before the completion
        // event fires.
        yield return new WaitForSeconds(contentLoadStatusEventDelay);
        LocalizationUtility.SetLocalizedString(contentLoadStatusText, contentStatusCompleted);

        yield return new WaitForSeconds(contentLoadStatusEventDelay);
        onContentUpdateComplete?.Invoke();
    }
}
