using Echo.Networking;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the introduction for a fixed time, then waits for the download before telling the guide it
/// is ready.
/// </summary>
public class IntroductionContent : MonoBehaviour
{
    #region Fields

    [Header("Introduction Popup")]
    [SerializeField] private FadeableElement introductionPopup = default;
    [SerializeField] private TMP_Text introductionPopupTitle = default;
    [SerializeField] private TMP_Text introductionPopupText = default;
    [SerializeField] private Image introductionPopupBar = default;
    [SerializeField] private TMP_Text introductionPopupBarText = default;

    [Header("Timings")]
    [SerializeField] private float introductionPopupTimer = 5f;

    private bool exploreScenarioPreparationIsComplete = false;

    #endregion

    #region Introduction Popup

    public void SetIntroductionPopupTexts(string title, string text)
    {
        // Resetting the flag means a completion signalled before this call is discarded and must
        // be signalled again.
        exploreScenarioPreparationIsComplete = false;

        introductionPopupTitle.text = title;
        introductionPopupText.text = text;
        introductionPopupBarText.text = "";
        introductionPopup.Enable(false);

        StartIntroductionPopupTimer();
    }

    public void HideIntroductionPopup()
    {
        introductionPopup.Disable(false);
    }

    private void StartIntroductionPopupTimer()
    {
        // The bar fills from full to empty over introductionPopupTimer seconds, 5 by default.
        LeanTween.value(gameObject, UpdateIntroductionPopupBar, 1f, 0f, introductionPopupTimer).setOnComplete(OnIntroductionPopupTimerDone);
    }

    private void UpdateIntroductionPopupBar(float value)
    {
        introductionPopupBar.fillAmount = value;
    }

    private void OnIntroductionPopupTimerDone()
    {
        StartCoroutine(DownloadVersusTimerRoutine());
    }

    /// <summary>
    /// Runs only after the timer, so the guide is notified no earlier than the timer and no earlier
    /// than the download.
    /// </summary>
    private System.Collections.IEnumerator DownloadVersusTimerRoutine()
    {
        while (!exploreScenarioPreparationIsComplete)
        {
            introductionPopupBarText.text = "Wachten op download...";
            yield return null;
        }
        introductionPopupBarText.text = "Wachten op Guide...";
        TriggerDoneForGuide();
    }

    public void OnExploreScenarioPreparationComplete()
    {
        exploreScenarioPreparationIsComplete = true;
    }

    #endregion

    #region Getting the Guide Ready

    private void TriggerDoneForGuide()
    {
        EchoNetwork.RaiseCompletedScenarioDownloadProcessForExplore();
    }

    #endregion
}
