/*
 * Shows and hides a UI popup by fading a CanvasGroup with LeanTween, and fills its title and body
 * from plain strings or from localized strings resolved asynchronously in coroutines. Every open
 * path goes through OpenPopup, which activates the popup object, restarts the fade in and toggles
 * the button row; Close fades out, deactivates the object once the fade finishes and raises
 * onClosed. Confirm and Cancel raise both inspector UnityEvents and code-subscribed Action events.
 * The routine variants hide the buttons, run a caller's coroutine and invoke a callback no sooner
 * than MIN_ROUTINE_TIME after it starts.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Echo
{
    public class Popup : MonoBehaviour
    {
        [Header("Visibility Settings")]
        [SerializeField] private float fadeDuration = 0.25f;

        [Header("Components")]
        [SerializeField] private GameObject popupObject;
        [SerializeField] private TMPro.TMP_Text titleText;
        [SerializeField] private TMPro.TMP_Text popupText;
        [SerializeField] private GameObject buttons;
        [SerializeField] private GameObject confirmButton;
        [SerializeField] private GameObject cancelButton;

        [Header("Button Events")]
        [SerializeField] private UnityEngine.Events.UnityEvent onConfirmEvent;
        [SerializeField] private UnityEngine.Events.UnityEvent onCancelEvent;


        public event Action onButtonConfirm;
        public event Action onButtonCancel;
        public event Action onClosed;

        private CanvasGroup _canvasGroup;
        private const float MIN_ROUTINE_TIME = 0.75f;

        public bool IsOpened { get; private set; }

        /// <summary>
        /// popupObject falls back to this GameObject, and it must carry the CanvasGroup, because
        /// OpenPopup and Close use _canvasGroup without a null check.
        /// </summary>
        private void Awake()
        {
            if (popupObject == null)
                popupObject = gameObject;

            _canvasGroup = popupObject.GetComponent<CanvasGroup>();
        }

        public void Open()
        {
            OpenPopup(true);
        }

        public void OpenWithText(string title, string text, bool hasCancelButton)
        {
            if (titleText != null)
                titleText.text = title;

            if (popupText != null)
                popupText.text = text;

            // Unlike the text fields, both buttons are used here without a null check, so they
            // must be assigned in the inspector.
            cancelButton.SetActive(hasCancelButton);
            confirmButton.SetActive(true);

            OpenPopup(true);
        }

        public void OpenWithLocalizedText(LocalizedString title, LocalizedString text, bool hasCancelButton = true)
        {
            cancelButton.SetActive(hasCancelButton);
            confirmButton.SetActive(true);

            // The popup starts fading in before the strings resolve, so it shows its previous text
            // until the coroutine writes the results one or more frames later.
            OpenPopup(true);

            StartCoroutine(OpenWithLocalizedTextRoutine(title, text, hasCancelButton));
        }

        public void OpenWithLocalizedText(LocalizedString title, string text, bool hasCancelButton = false)
        {
            cancelButton.SetActive(hasCancelButton);
            confirmButton.SetActive(true);

            OpenPopup(true);

            StartCoroutine(OpenWithLocalizedTextRoutine(title, text, hasCancelButton));
        }

        private IEnumerator OpenWithLocalizedTextRoutine(LocalizedString title, LocalizedString text,
            bool hasCancelButton)
        {
            AsyncOperationHandle<string> titleOperation = title.GetLocalizedStringAsync();
            AsyncOperationHandle<string> textOperation = text.GetLocalizedStringAsync();

            // Polls once per frame until both handles report done, so the title and body are
            // written together rather than one at a time.
            while (!titleOperation.IsDone || !textOperation.IsDone)
                yield return null;

            if (titleText != null)
                titleText.text = titleOperation.Result;

            if (popupText != null)
                popupText.text = textOperation.Result;
        }
        
        private IEnumerator OpenWithLocalizedTextRoutine(LocalizedString title, string text, bool hasCancelButton)
        {
            AsyncOperationHandle<string> titleOperation = title.GetLocalizedStringAsync();

            while (!titleOperation.IsDone)
                yield return null;

            if (titleText != null)
                titleText.text = titleOperation.Result;

            if (popupText != null)
                popupText.text = text;
        }

        public void OpenForRoutine(string title, string text, IEnumerator routine, Action<Popup> callback = null)
        {
            if (titleText != null)
                titleText.text = title;

            // popupText is used without a null check on the routine paths, so it must be assigned
            // for them.
            popupText.text = text;

            // Clearing both events drops handlers left from earlier opens, since the buttons are
            // hidden for this call and those handlers should not fire later.
            onButtonConfirm = null;
            onButtonCancel = null;

            OpenPopup(false);

            StartCoroutine(WaitForConfirmation(routine, callback));
        }

        public void OpenForRoutineLocalized(LocalizedString title, LocalizedString text, IEnumerator routine,
            Action<Popup> callback = null)
        {
            onButtonConfirm = null;
            onButtonCancel = null;

            OpenPopup(false);

            // Text resolution and the caller's routine run as two parallel coroutines, so the
            // routine can finish before the localized text appears.
            StartCoroutine(OpenForRoutineLocalizedRoutine(title, text, routine, callback));

            StartCoroutine(WaitForConfirmation(routine, callback));
        }

        private IEnumerator OpenForRoutineLocalizedRoutine(LocalizedString title, LocalizedString text,
            IEnumerator routine,
            Action<Popup> callback = null)
        {
            AsyncOperationHandle<string> titleOperation = title.GetLocalizedStringAsync();
            AsyncOperationHandle<string> textOperation = text.GetLocalizedStringAsync();

            while (!titleOperation.IsDone || !textOperation.IsDone)
            {
                yield return null;
            }

            if (titleText != null)
                titleText.text = titleOperation.Result;

            popupText.text = textOperation.Result;
        }

        private void OpenPopup(bool hasButtons)
        {
            if (popupObject == null)
                popupObject = gameObject;

            if (buttons != null)
                buttons.SetActive(hasButtons);

            // Stops a running fade, and a close fade's Disable callback, so reopening mid-fade
            // doesn't end with the popup hidden. The fade in below starts again each time.
            LeanTween.cancel(popupObject);

            // Reopening an open popup only restarts the fade. Alpha resets to 0 only when the
            // object was inactive, so a popup caught mid fade out fades back up from its current
            // alpha.
            if (!IsOpened)
            {
                if (!popupObject.activeInHierarchy)
                {
                    popupObject.SetActive(true);
                    _canvasGroup.alpha = 0f;
                }

                IsOpened = true;
            }

            LeanTween.alphaCanvas(_canvasGroup, 1f, fadeDuration);
        }

        public void Close()
        {
            if (IsOpened)
            {
                // IsOpened is cleared when the fade starts, not when it ends. onClosed is then
                // emptied, so its handlers run for this close only and must subscribe again for
                // the next one.
                LeanTween.alphaCanvas(_canvasGroup, 0f, fadeDuration).setOnComplete(Disable);
                IsOpened = false;
                onClosed?.Invoke();
                onClosed = null;
            }
        }

        private void Disable()
        {
            popupObject.SetActive(false);
        }

        public void Confirm()
        {
            onConfirmEvent?.Invoke();
            // Confirm does not close the popup; a handler must call Close. Clearing onButtonCancel
            // stops a later Cancel from firing handlers registered for this prompt.
            ActionUtility.InvokeKeepingNewSubscribers(ref onButtonConfirm);
            onButtonCancel = null;
        }

        public void Cancel()
        {
            onCancelEvent?.Invoke();
            ActionUtility.InvokeKeepingNewSubscribers(ref onButtonCancel);
            onButtonConfirm = null;
        }

        private IEnumerator WaitForConfirmation(IEnumerator routine, Action<Popup> callback)
        {
            float startTime = Time.time;

            // Yielding the IEnumerator runs the routine as a nested coroutine and resumes here
            // once it has finished.
            yield return routine;

            // If the routine finishes after 0.2 seconds, this waits another 0.55 seconds, so the
            // callback runs at 0.75 seconds. A routine lasting 1 second gets no extra wait. Both
            // times use scaled game time.
            if (startTime + MIN_ROUTINE_TIME > Time.time)
                yield return new WaitForSeconds((startTime + MIN_ROUTINE_TIME) - Time.time);

            callback?.Invoke(this);
        }
    }
}
