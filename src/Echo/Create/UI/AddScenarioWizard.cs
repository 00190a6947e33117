/*
 * Drives a four-step wizard for creating a scenario. It fades its panel in and out, shows one page
 * at a time, and enables Next or Save only when the current step's fields in AddScenarioData are
 * filled. Page managers call the Update methods to fill AddScenarioData, and Initialize builds the
 * model and template entry lists from loaded content. Saving first checks for a scenario or
 * template with the same title, then chains two popup routines: one uploads the scenario and its
 * creation data, the other redownloads scenarios and creation data. After the refresh the wizard
 * tells the browser which scenario was saved, raises the confirm event and resets to page zero.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using Echo;
using UnityEngine.Localization;
using Echo.Scenario;

namespace Echo.Create.UI
{
    public class AddScenarioWizard : MonoBehaviour
    {
        [Header("Visibility Settings")]
        [SerializeField] private float fadeDuration = 0.25f;

        [Header("Pages")]
        [SerializeField] private GameObject[] _pages;

        [Header("Buttons")]
        [SerializeField] private Button _previousButton;
        [SerializeField] private Button _nextButton;
        [SerializeField] private Button _saveButton;

        [Header("Titles")]
        [SerializeField] private TMP_Text _subTitle;

        [Header("Localization Strings")]
        
        [SerializeField] private LocalizedString _subtitleModel;
        [SerializeField] private LocalizedString _subtitleTemplate;
        [SerializeField] private LocalizedString _subtitleDescription;
        [SerializeField] private LocalizedString _subtitleInformation;

        [SerializeField] private LocalizedString _popupWarningTitle;
        [SerializeField] private LocalizedString _popupWarningDuplicateScenarioText;
        [SerializeField] private LocalizedString _popupWarningDuplicateTemplateText;
        [SerializeField] private LocalizedString _popupRefreshTitle;
        [SerializeField] private LocalizedString _popupRefreshText;
        [SerializeField] private LocalizedString _popupSavingTitle;
        [SerializeField] private LocalizedString _popupSavingText;

        [Header("Breadcrumbs")]
        [SerializeField] private Button[] _breadcrumbs;
        
        [Header("Page Managers")]
        [SerializeField] private AddScenarioModelPage _modelPage;
        [SerializeField] private AddScenarioSummaryPage _summaryPage;

        [Header("Scenario Browser Manager")]
        [SerializeField] private ScenarioBrowserManager _scenarioBrowserManager;

        [Header("Add Scenario Data")]
        [SerializeField] private AddScenarioData _addScenarioData;

        [Header("Button Events")]
        [SerializeField] private UnityEvent onConfirmEvent;
        [SerializeField] private UnityEvent onCancelEvent;

        /// <summary>
        /// Logical open state, flipped as soon as a fade starts, so a second Open or Close during
        /// the same fade does nothing.
        /// </summary>
        private bool isOpen = false;

        /// <summary>
        /// Initialize clears and refills these lists in place rather than replacing them, so
        /// outside references to them stay current.
        /// </summary>
        public readonly List<ModelEntry> modelEntries = new List<ModelEntry>();
        public readonly List<ScenarioEntry> templateEntries = new List<ScenarioEntry>();

        public AddScenarioData Data
        {
            get { return _addScenarioData; }
        }

        /// <summary>
        /// Raised at the end of ResetWizard so subscribers can clear their own inputs after the
        /// page and data have been reset.
        /// </summary>
        public event System.Action OnResetWizard;

        private CanvasGroup _canvasGroup;

        private CreateMenuManager _createMenuManager;

        private int _pageIndex;

        /// <summary>
        /// Identifier of the scenario in the current save, set in ScenarioSavingRoutine and handed
        /// to the browser once the refresh completes.
        /// </summary>
        private string _scenarioBeingSaved;

        private void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        private void OnDisable()
        {
            // Drops the pending identifier so a later save does not reuse it after the wizard is
            // hidden.
            _scenarioBeingSaved = null;
        }

        private void Start()
        {
            // The parent menu owns defaultPopup, which every save step and duplicate warning uses.
            _createMenuManager = GetComponentInParent<CreateMenuManager>();
        }

        // Menu Methods

        public void Open()
        {
            // Stops a running fade-out so its completion callback cannot deactivate the panel
            // right after it reopens.
            LeanTween.cancel(gameObject);

            if (!isOpen)
            {
                // Only a hidden panel restarts from alpha 0; if a fade-out was cut short, the
                // fade-in continues from the current alpha.
                if (!gameObject.activeInHierarchy)
                {
                    gameObject.SetActive(true);
                    _canvasGroup.alpha = 0.0f;
                }

                LeanTween.alphaCanvas(_canvasGroup, 1.0f, fadeDuration);

                isOpen = true;

                // Each reopen puts the wizard back on the first step, with buttons and breadcrumbs
                // set for it.
                _pageIndex = 0;

                ToggleNavigationButtons();
                ToggleBreadcrumbs();
            }
        }

        public void Close()
        {
            if (isOpen)
            {
                // The panel stays active while fading, and Disable deactivates it only when the
                // tween completes.
                LeanTween.alphaCanvas(_canvasGroup, 0.0f, fadeDuration).setOnComplete(Disable);

                isOpen = false;
            }
        }

        private void Disable()
        {
            gameObject.SetActive(false);
        }

        // Page Navigation

        public void NextPage()
        {
            // Keeps navigation inside the page array: with 4 pages, NextPage stops at index 3 and
            // PreviousPage stops at 0.
            if (_pageIndex < _pages.Length - 1) 
            {
                _pageIndex++;
                OpenPage(_pageIndex);
            }
        }

        public void PreviousPage()
        {
            if (_pageIndex > 0)
            {
                _pageIndex--;
                OpenPage(_pageIndex);
            }
        }

        /// <summary>
        /// Shows only the page at index and hides the rest, then refreshes the subtitle, buttons
        /// and breadcrumbs for that step.
        /// </summary>
        private void OpenPage(int index)
        {
            for (int i = 0; i < _pages.Length; ++i)
            {
                if (i == index)
                {
                    _pages[i].SetActive(true);
                }
                else
                {
                    _pages[i].SetActive(false);
                }
            }

            SetSubTitle();

            ToggleNavigationButtons();
            ToggleBreadcrumbs();
        }

        /// <summary>
        /// Entry point for the Save button. It checks the summary entry and title uniqueness, then
        /// starts the save; every early return leaves the wizard open.
        /// </summary>
        public void SaveScenario()
        {
            ScenarioEntry displayedEntry = _summaryPage.DisplayedEntry;
            if (displayedEntry == null)
            {
                Debug.LogError("No scenario entry to save.");
                return;
            }

            // Before saving the scenario, check for duplicates.

            Popup popup = _createMenuManager.defaultPopup;
            string title = displayedEntry.data.scenarioContent.meta.title;

            // A lookup result counts as a match only when its identifier is non-empty. Scenarios
            // are checked before templates, so a title used by both shows the scenario warning.
            ScenarioData scenarioWithSameTitle = EchoCreate.scenarios.GetScenarioByTitle(title);
            if (!string.IsNullOrEmpty(scenarioWithSameTitle.scenarioIdentifier))
            {
                // Inform the user that another scenario with the same title exists.
                if (popup != null)
                {
                    popup.OpenWithLocalizedText(_popupWarningTitle, _popupWarningDuplicateScenarioText);
                }
                return;
            }

            ScenarioData templateWithSameTitle = EchoCreate.scenarios.GetTemplateByTitle(title);
            if (!string.IsNullOrEmpty(templateWithSameTitle.scenarioIdentifier))
            {
                // Inform the user that another template with the same title exists.
                if (popup != null)
                {
                    popup.OpenWithLocalizedText(_popupWarningTitle, _popupWarningDuplicateTemplateText);
                }
                return;
            }

            // When no duplicates exist, save the scenario.
            StartSavingScenario();
        }

        /// <summary>
        /// Hands the upload routine to the popup with OnScenarioSaved as its completion callback;
        /// if defaultPopup is null, nothing is uploaded.
        /// </summary>
        private void StartSavingScenario()
        {
            IEnumerator saveScenarioRoutine = ScenarioSavingRoutine();

            Popup popup = _createMenuManager.defaultPopup;
            if (popup != null)
            {
                popup.OpenForRoutineLocalized(_popupSavingTitle, _popupSavingText, saveScenarioRoutine, OnScenarioSaved);
            }
        }

        /// <summary>
        /// Creation data is built from the chosen template before any upload. The scenario is
        /// uploaded before its creation data, and each upload is awaited in turn.
        /// </summary>
        private IEnumerator ScenarioSavingRoutine()
        {
            ScenarioData scenarioData = _summaryPage.DisplayedEntry.data;
            ScenarioCreationData creationData = CreateCreationDataForNewScenario(scenarioData.scenarioIdentifier);

            _scenarioBeingSaved = scenarioData.scenarioIdentifier;

            // Create the scenario to save on the server.
            UserInOrganization user = EchoCreate.authentication.currentUser;

            yield return EchoCreate.scenarios.UploadScenarioRoutine(user, scenarioData);
            yield return EchoCreate.scenarios.UploadCreationDataRoutine(user, creationData);
        }

        /// <summary>
        /// When the selected template is found and valid, its creation data is copied under the new
        /// identifier; otherwise the scenario starts from empty creation data for that identifier.
        /// </summary>
        private ScenarioCreationData CreateCreationDataForNewScenario(string scenarioIdentifier)
        {
            string templateIdentifier = _addScenarioData.templateIdentifier;
            ScenarioCreationData templateData = EchoCreate.scenarios.GetCreationDataByIdentifier(templateIdentifier);

            // When the template's creation data can be found, create a new scenario from it.
            if (templateData.IsValid())
            {
                return ScenarioCreationData.FromCreationData(scenarioIdentifier, templateData);
            }

            // When the template can't be found, create a new creation data
            // using empty values.
            return ScenarioCreationData.CreateEmpty(scenarioIdentifier);
        }

        private void OnScenarioSaved(Popup popup)
        {
            IEnumerator refreshRoutine = RefreshScenariosRoutine();

            // Opens a new routine so that the popup can wait until both scenarios
            // and creation data have been refreshed. Once so, a new event will be raised
            // so other code may use it.
            popup.OpenForRoutineLocalized(_popupRefreshTitle, _popupRefreshText, refreshRoutine, OnScenariosRefreshedAfterSave);
        }

        private IEnumerator RefreshScenariosRoutine()
        {
            // Redownload all scenarios, then all creation data.
            UserInOrganization user = EchoCreate.authentication.currentUser;
            // Scenarios are downloaded before creation data, and both must finish before the
            // wizard hands off to the browser.
            yield return EchoCreate.scenarios.DownloadScenariosRoutine(user, false, null);
            yield return EchoCreate.scenarios.DownloadCreationDataRoutine(user);
        }

        /// <summary>
        /// Final stage: the browser receives the saved identifier before Confirm raises
        /// onConfirmEvent. ResetWizard runs last because it clears _scenarioBeingSaved.
        /// </summary>
        private void OnScenariosRefreshedAfterSave(Popup popup)
        {
            popup.Close();

            _scenarioBrowserManager.ScenarioBeingUpdated = _scenarioBeingSaved;

            Confirm();
            ResetWizard();
        }

        // Command Executions

        private void ToggleNavigationButtons()
        {
            // Sets Previous, Next and Save for the current step and reruns that step's validation,
            // so Next reflects data already entered; for example, returning to page 1 with a
            // template already chosen enables Next. Page 3 needs no validation because it shows
            // Save instead of Next.
            switch (_pageIndex)
            {
                case 0:
                    _previousButton.interactable = false;
                    _nextButton.gameObject.SetActive(true);
                    _saveButton.gameObject.SetActive(false);

                    ValidateModelIdentifier();
                    break;

                case 1:
                    _previousButton.interactable = true;

                    ValidateTemplateData();
                    break;

                case 2:
                    _nextButton.gameObject.SetActive(true);
                    _saveButton.gameObject.SetActive(false);

                    ValidateSummaryData();
                    break;

                case 3:
                    _nextButton.gameObject.SetActive(false);
                    _saveButton.gameObject.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// Disables every breadcrumb, then enables the first 1 + 2 × _pageIndex of them, capped at
        /// the array length: page 0 enables 1, page 1 enables 3 and page 3 enables 7.
        /// </summary>
        private void ToggleBreadcrumbs()
        {
            foreach (Button breadcrumb in _breadcrumbs)
            {
                breadcrumb.interactable = false;
            }

            if (_pageIndex == 0)
            {
                _breadcrumbs[0].interactable = true;
            }
            else
            {
                int breadcrumbEnding = 1 + (_pageIndex * 2);
                for (int i = 0; i < breadcrumbEnding && i < _breadcrumbs.Length; ++i)
                {
                    _breadcrumbs[i].interactable = true;
                }
            }
        }

        /// <summary>
        /// Picks the subtitle string for steps 0 to 3; any other index leaves the subtitle
        /// unchanged.
        /// </summary>
        private void SetSubTitle()
        {
            switch (_pageIndex)
            {
                case 0:
                    LocalizationUtility.SetLocalizedString(_subTitle, _subtitleModel);
                    break;

                case 1:
                    LocalizationUtility.SetLocalizedString(_subTitle, _subtitleTemplate);
                    break;

                case 2:
                    LocalizationUtility.SetLocalizedString(_subTitle, _subtitleDescription);
                    break;

                case 3:
                    LocalizationUtility.SetLocalizedString(_subTitle, _subtitleInformation);
                    break;
            }
        }

        /// <summary>
        /// Rebuilds model entries, then template entries against the same model array. Only after
        /// that is the model page filled and Next validated for the first step.
        /// </summary>
        public void Initialize()
        {
            ModelData[] loadedModels = EchoCreate.models.loadedModels;
            ReloadModelEntries(loadedModels);

            ScenarioData[] loadedTemplates = EchoCreate.scenarios.loadedScenarioTemplates;
            ReloadTemplateEntries(loadedTemplates, loadedModels);

            _modelPage.FillModelList();
            ValidateModelIdentifier();
        }

        /// <summary>
        /// Pairs each loaded model, in array order, with the thumbnail texture looked up by its
        /// image file name.
        /// </summary>
        private void ReloadModelEntries(ModelData[] loadedModels)
        {
            modelEntries.Clear();

            if (loadedModels.Length == 0)
            {
                return;
            }

            for (int i = 0; i < loadedModels.Length; ++i)
            {
                ModelData info = loadedModels[i];
                Texture2D thumbnail = EchoCreate.images.GetTexture(info.modelContent.imageFileName);

                modelEntries.Add(new ModelEntry()
                {
                    data = info,
                    thumbnail = thumbnail
                });
            }
        }

        private void ReloadTemplateEntries(ScenarioData[] loadedTemplates, ModelData[] loadedModels)
        {
            // Linear search for the first model with the template's modelIdentifier; with no match
            // it returns the default ModelData.
            ModelData GetModelInfoForScenario(ScenarioData info)
            {
                for (int i = 0; i < loadedModels.Length; ++i)
                {
                    if (info.modelIdentifier == loadedModels[i].modelIdentifier)
                    {
                        return loadedModels[i];
                    }
                }

                return default;
            }

            templateEntries.Clear();

            if (loadedTemplates.Length == 0)
            {
                return;
            }

            for (int i = 0; i < loadedTemplates.Length; ++i)
            {
                ScenarioData info = loadedTemplates[i];
                ModelData modelInfo = GetModelInfoForScenario(info);
                // The thumbnail and model name come from the matched model, not from the template
                // itself.
                Texture2D thumbnail = EchoCreate.images.GetTexture(modelInfo.modelContent.imageFileName);

                templateEntries.Add(new ScenarioEntry()
                {
                    data = info,
                    modelName = modelInfo.modelContent.title,
                    thumbnail = thumbnail,
                    date = info.lastUpdated
                });
            }
        }

        /// <summary>
        /// Returns to page 0 and hides the other pages. It then replaces the gathered data with its
        /// default and clears the pending save identifier before notifying listeners.
        /// </summary>
        public void ResetWizard()
        {
            _pageIndex = 0;
            OpenPage(_pageIndex);

            // Clear the wizard.

            _addScenarioData = default;
            _scenarioBeingSaved = string.Empty;

            OnResetWizard?.Invoke();
        }

        /// <summary>
        /// Raised after a successful save and refresh, and also callable directly from the UI.
        /// </summary>
        public void Confirm()
        {
            onConfirmEvent?.Invoke();
        }

        public void Cancel()
        {
            onCancelEvent?.Invoke();
        }

        // Other Operations

        public void UpdateScenarioModel(string modelIdentifier)
        {
            // Each Update method stores one field and revalidates Next for the step that owns it,
            // so the button reacts as the user types or selects.
            _addScenarioData.modelIdentifier = modelIdentifier;
            ValidateModelIdentifier();
        }

        public void UpdateScenarioTemplate(string templateIdentifier)
        {
            _addScenarioData.templateIdentifier = templateIdentifier;
            ValidateTemplateData();
        }

        public void UpdateScenarioTitle(string title)
        {
            _addScenarioData.scenarioTitle = title;
            ValidateSummaryData();
        }

        public void UpdateScenarioDescription(string description)
        {
            _addScenarioData.scenarioDescription = description;
            ValidateSummaryData();
        }

        /// <summary>
        /// Next requires a chosen model; a null or empty identifier disables it.
        /// </summary>
        private void ValidateModelIdentifier()
        {
            string info = _addScenarioData.modelIdentifier;
            _nextButton.interactable = !string.IsNullOrEmpty(info);
        }

        private void ValidateTemplateData()
        {
            string info = _addScenarioData.templateIdentifier;
            _nextButton.interactable = !string.IsNullOrEmpty(info);
        }

        /// <summary>
        /// Both title and description must be non-empty; for example, a title with an empty
        /// description keeps Next disabled.
        /// </summary>
        private void ValidateSummaryData()
        {
            string title = _addScenarioData.scenarioTitle;
            string description = _addScenarioData.scenarioDescription;

            _nextButton.interactable = !string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(description);
        }
    }
}
