/*
 * Downloads the current user's content for the Create menu and shows its progress in the UI.
 * LoadContent gets a ContentLoadOperation, subscribes its handlers, localizes it with the string
 * table and starts it. The handlers copy the operation name, status text and progress into two
 * texts and a fill bar. On failure, a popup shows the reason, and onContentLoadFail is raised only
 * after the user confirms it. On success, the operation reference is cleared, a success text is
 * shown and onContentLoadSuccess is raised.
 */
using Echo.Networking;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    public class CreateContentUIManager : MonoBehaviour
    {
        [Header("Content Load Objects")]

        [SerializeField]
        private TMP_Text _contentLoadStatusText = null;

        [SerializeField]
        private GameObject _contentLoadStatusBar = null;

        [SerializeField]
        private Image _contentLoadStatusBarProgress = null;

        [SerializeField]
        private TMP_Text _contentLoadStatusBarText = null;

        [Header("Localization")]
  
        [SerializeField] private LocalizedStringTable _stringTable;

        [SerializeField] private LocalizedString _contentLoadFailTitle;
        [SerializeField] private LocalizedString _contentLoadFailText;
        [SerializeField] private LocalizedString _contentLoadSuccessText;

        [Header("Content Load Events")]

        public UnityEvent onContentLoadSuccess;
        public UnityEvent onContentLoadFail;

        private CreateMenuManager _menuManager;

        private ContentLoadOperation _downloadOperation;

        private void Awake()
        {
            _menuManager = GetComponentInParent<CreateMenuManager>();
        }

        private void OnUpdateFailedAccepted()
        {
            onContentLoadFail?.Invoke();
        }

        public void LoadContent()
        {
            var user = EchoCreate.authentication.currentUser;

            _downloadOperation = EchoCreate.content.DownloadContentForCreate(user);

            // Handlers are attached and the operation is localized before Start, so events raised
            // once it runs reach this UI.
            _downloadOperation.OperationChanged += OnContentDownloadOperationChanged;
            _downloadOperation.OperationStatusChanged += OnContentDownloadOperationStatusChanged;
            _downloadOperation.PercentageChanged += OnContentDownloadPercentageChanged;
            _downloadOperation.Failed += OnContentDownloadFailed;
            _downloadOperation.Finished += OnContentDownloadFinished;

            _downloadOperation.Localize(_stringTable);

            _downloadOperation.Start();
        }

        private void OnContentDownloadOperationStatusChanged(string newStatus)
        {
            _contentLoadStatusBarText.text = newStatus;
        }

        private void OnContentDownloadPercentageChanged(float newPercentage)
        {
            // Image.fillAmount is clamped to 0..1, so a value of 0.5 fills half the bar.
            _contentLoadStatusBarProgress.fillAmount = newPercentage;
        }

        private void OnContentDownloadOperationChanged(string newOperation)
        {
            _contentLoadStatusText.text = newOperation;
        }

        private void OnContentDownloadFailed(string reason)
        {
            LocalizationUtility.SetLocalizedString(_contentLoadStatusText, _contentLoadFailText);

            // The failure reason string is passed as the popup body, next to the localized title.
            _menuManager.defaultPopup.OpenWithLocalizedText(_contentLoadFailTitle, reason);
            _menuManager.defaultPopup.onButtonConfirm += OnUpdateFailedAccepted;
        }

        private void OnContentDownloadFinished()
        {
            _downloadOperation = null;

            LocalizationUtility.SetLocalizedString(_contentLoadStatusText, _contentLoadSuccessText);

            onContentLoadSuccess?.Invoke();
        }
    }
}
