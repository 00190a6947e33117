/*
 * Coordinates the scenario editor screen. It gathers the entries the editor can place, exposes the
 * sub-editors to other code, and runs the save flow. Saving goes from a confirmation popup to
 * building the node graph, uploading the scenario and its creation data in turn, then downloading
 * the scenario lists again and clearing the builder's change flag. The upload callback and the
 * post-upload step share the _saveFailed flag, which decides whether the refresh runs. Placeable
 * entries are rebuilt on every enable, while the default spider tool is kept in a separate list
 * that is looked up by tool.
 */
using System.Collections;
using System.Collections.Generic;
using Echo.Scenario;
using Echo.Shared.Api;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    public class ScenarioEditorUIManager : MonoBehaviour
    {
        [Header("Editor Components")]
        [SerializeField]
        private TMP_Text _scenarioTitleText;
        [SerializeField]
        private CreateNodeEditor _createNodeEditor;
        [SerializeField]
        private ImageSearch _imageSearch;
        [SerializeField]
        private RelationEditor _relationEditor;
        [SerializeField]
        private CreateLibraryUIManager _libraryUIManager;
        [SerializeField]
        private MediaBrowserUIManager _mediaBrowser;
        /// <summary>
        /// Entries the editor can place: loaded interactables followed by spiders already in the
        /// selected scenario. GetDataEntry searches this list by identifier.
        /// </summary>
        private readonly List<CreateDataEntry> _createDataEntries = new List<CreateDataEntry>();
        /// <summary>
        /// Holds the default tool entries. Neither RefreshCreateDataEntries nor ResetEditor clears
        /// this list, and only GetScenarioToolDataEntry reads it.
        /// </summary>
        private readonly List<CreateDataEntry> _scenarioToolDataEntries = new List<CreateDataEntry>();
        private CreateMenuManager _createMenuManager;
        /// <summary>
        /// Reset at the start of each save and set by OnScenarioSavingFinished when an upload
        /// reports failure. OnScenarioSaved reads it to decide whether to refresh.
        /// </summary>
        private bool _saveFailed;

        [Header("Localization Strings")]
        [SerializeField]
        private LocalizedString _popupSaveTitle;
        [SerializeField]
        private LocalizedString _popupSaveText;
        [SerializeField]
        private LocalizedString _popupSavingText;
        [SerializeField]
        private LocalizedString _popupRefreshTitle;
        [SerializeField]
        private LocalizedString _popupRefreshText;
        [SerializeField]
        private LocalizedString _popupSaveErrorTitle;
        [SerializeField]
        private LocalizedString _popupSaveErrorText;

        public ToggleGroup ToggleGroup { get; private set; }
        
        public CreateNodeEditor NodeEditor => _createNodeEditor;
        public MediaBrowserUIManager MediaBrowser => _mediaBrowser;
        public RelationEditor RelationEditor => _relationEditor;
        public CreateMenuManager MenuManager => _createMenuManager;

        [Header("Scenario Tools")]
        [SerializeField]
        private Texture2D _spiderIcon;

        private void Awake()
        {
            // Both lookups run once here. _createMenuManager may be on this object or an ancestor,
            // and the whole save flow depends on it.
            ToggleGroup = GetComponent<ToggleGroup>();
            _createMenuManager = GetComponentInParent<CreateMenuManager>();
        }
        
        private void OnEnable()
        {
            // Rebuilt on each enable, so the entries follow whichever scenario is selected at that
            // time.
            RefreshCreateDataEntries();
            _createNodeEditor.Initialize();
        }

        public void SetScenarioTitle()
        {
            ScenarioData selectedScenario = EchoCreate.scenarios.SelectedScenario;
            // Expects a selected scenario and takes the title from its content metadata.
            _scenarioTitleText.text = selectedScenario.scenarioContent.meta.title;
        }

        public void SaveScenario()
        {
            Popup popup = _createMenuManager.defaultPopup;
            if (popup != null)
            {
                popup.OpenWithLocalizedText(_popupSaveTitle, _popupSaveText, true);
                // Nothing is built or uploaded until the user confirms, which calls
                // ConfirmSaveScenario.
                popup.onButtonConfirm += ConfirmSaveScenario;
            }
            else
            {
                Debug.Log("Popup not found");
                // Without a popup, the save proceeds at once with no confirmation.
                ConfirmSaveScenario();
            }
        }

        public CreateDataEntry GetDataEntry(string identifier)
        {
            // List.Find returns the first matching entry, or null when no entry has this
            // identifier. Default tool entries are not searched here.
            return _createDataEntries.Find((entry) => entry.Identifier == identifier);
        }

        public CreateDataEntry GetScenarioToolDataEntry(ScenarioTool tool)
        {
            switch (tool)
            {
                case ScenarioTool.Spider:
                    // This literal matches the identifier that CreateDefaultSpiderCreateDataEntry
                    // gives the default spider, so this lookup finds that entry. Any other tool
                    // returns null.
                    return _scenarioToolDataEntries.Find((entry) => entry.Identifier == "1f0cdd48fe104c74b75e3f227e205c87");
                default:
                    return null;
            }
        }

        private void ConfirmSaveScenario()
        {
            // The graph is built once, synchronously, and the result is handed to the upload
            // routine.
            ScenarioBuildResult result = _createNodeEditor.builder.Build();
            // Cleared before the routine starts, so a failure from an earlier save does not block
            // the refresh after this one.
            _saveFailed = false;
            IEnumerator routine = ScenarioSavingRoutine(result);
            Popup popup = _createMenuManager.defaultPopup;
            if (popup != null)
            {
                // OnScenarioSaved is passed as the completion callback and receives the same
                // popup.
                popup.OpenForRoutineLocalized(_popupSaveTitle, _popupSavingText, routine, OnScenarioSaved);
            }
            else
            {
                // On this path OnScenarioSaved is never reached. The lists are not refreshed and
                // the builder's change flag stays set.
                StartCoroutine(routine);
            }
        }

        private IEnumerator ScenarioSavingRoutine(ScenarioBuildResult result)
        {
            UserInOrganization user = EchoCreate.authentication.currentUser;
            // The uploads run one after the other, and the second starts even if the first
            // reported failure. Both outcomes go to OnScenarioSavingFinished.
            yield return EchoCreate.scenarios.UploadScenarioRoutine(user, result.scenarioData, OnScenarioSavingFinished);
            yield return EchoCreate.scenarios.UploadCreationDataRoutine(user, result.creationData, OnScenarioSavingFinished);
        }

        /// <summary>
        /// After the uploads, the same popup is reused to show the refresh step. A failed upload
        /// leaves its error on the popup instead.
        /// </summary>
        private void OnScenarioSaved(Popup popup)
        {
            // Set by OnScenarioSavingFinished when either upload failed.
            if (_saveFailed)
            {
                return;
            }

            IEnumerator routine = RefreshScenariosRoutine();
            popup.OpenForRoutineLocalized(_popupRefreshTitle, _popupRefreshText, routine, OnScenariosRefreshedAfterSave);
        }

        private IEnumerator RefreshScenariosRoutine()
        {
            UserInOrganization user = EchoCreate.authentication.currentUser;
            yield return EchoCreate.scenarios.DownloadScenariosRoutine(user, false, null); 
            yield return EchoCreate.scenarios.DownloadCreationDataRoutine(user, null);
        }

        /// <summary>
        /// The change flag is cleared only once the refresh has completed, not when the upload
        /// ends. The refresh follows only uploads that both succeeded.
        /// </summary>
        private void OnScenariosRefreshedAfterSave(Popup popup)
        {
            popup.Close();

            _createNodeEditor.builder.SetHasChanges(false);
            EchoCreate.scenarios.RefreshSelectedScenario();
        }

        private void RefreshCreateDataEntries()
        {
            // Only the placeable list is cleared. Interactables are added first, then the selected
            // scenario's spiders.
            _createDataEntries.Clear();
            LoadInteractableCreateDataEntries();
            // Runs between the two loaders but writes only to _scenarioToolDataEntries.
            LoadDefaultScenarioToolCreateDataEntries();
            LoadScenarioToolCreateDataEntries();
        }

        private void LoadInteractableCreateDataEntries()
        {
            foreach (InteractableCreateData createData in EchoCreate.interactables.loadedCreationData)
            {
                InteractableData interactableData = EchoCreate.interactables.GetInteractableByIdentifier(createData.interactableIdentifier);
                // An empty identifier on the returned data counts as not found. The entry is
                // logged and skipped rather than added.
                if (string.IsNullOrEmpty(interactableData.interactableIdentifier))
                {
                    Debug.LogError("Failed to find interactable data for " + createData.interactableIdentifier);
                    continue;
                }

                Texture2D texture = EchoCreate.images.GetTexture(interactableData.interactableContent.imageFileName);
                InteractableCreateDataEntry newEntry = new InteractableCreateDataEntry
                {
                    title = interactableData.interactableContent.title,
                    data = createData,
                    thumbnail = texture
                };
                _createDataEntries.Add(newEntry);
            }
        }

        private void LoadScenarioToolCreateDataEntries()
        {
            ScenarioData scenarioData = EchoCreate.scenarios.SelectedScenario;
            // Spiders come from the creation data stored for the selected scenario. Each one
            // becomes an entry in the scenario tools group that uses the shared spider icon and
            // keeps its own spider identifier.
            foreach (SpiderCreationData spider in EchoCreate.scenarios.GetCreationDataByIdentifier(scenarioData.scenarioIdentifier).scenarioContent.spiders)
            {
                Texture2D texture = _spiderIcon;
                SpiderCreateDataEntry newEntry = new SpiderCreateDataEntry
                {
                    title = "Spider",
                    data = new SpiderCreateData
                    {
                        groupId = InteractableGroup.SCENARIO_TOOLS_ID,
                        spiderIdentifier = spider.spiderIdentifier
                    },
                    thumbnail = texture
                };
                _createDataEntries.Add(newEntry);
            }
        }

        private void LoadDefaultScenarioToolCreateDataEntries()
        {
            SpiderCreateDataEntry defaultSpiderEntry = CreateDefaultSpiderCreateDataEntry();
            _scenarioToolDataEntries.Add(defaultSpiderEntry);
        }

        public void OpenBrowserPage(bool selected)
        {
            _libraryUIManager.OpenBrowserPage(selected);
            if (!selected)
            {
                // Deselecting the browser tab also hides the image search panel.
                _imageSearch.gameObject.SetActive(false);
            }
        }

        public void OpenInformationPage(bool selected)
        {
            _libraryUIManager.OpenInformationPage(selected);
            if (!selected)
            {
                // Deselecting the information tab also hides the relation editor.
                _relationEditor.gameObject.SetActive(false);
            }
        }

        private void OnScenarioSavingFinished(RequestResult result)
        {
            if (result.success)
            {
                return;
            }
            
            // Marks the save as failed, so OnScenarioSaved skips the refresh, and replaces the
            // popup content with the error text.
            _saveFailed = true;
            _createMenuManager.defaultPopup.OpenWithLocalizedText(_popupSaveErrorTitle, _popupSaveErrorText, false);
        }

        public void ResetEditor()
        {
            _libraryUIManager.Browser.ResetInterface();
            _libraryUIManager.Information.ResetInterface();
            
            // Passing true fires each toggle's change callback, so listeners react as though the
            // user had turned it off.
            ToggleGroup.SetAllTogglesOff(true);
            // The default tool list is left as it is.
            _createDataEntries.Clear();
            _createNodeEditor.Clear();
        }

        /// <summary>
        /// Builds the default spider tool entry with the fixed identifier that
        /// GetScenarioToolDataEntry searches for, using the same title and icon as the scenario's
        /// own spiders.
        /// </summary>
        private SpiderCreateDataEntry CreateDefaultSpiderCreateDataEntry()
        {
            Texture2D texture = _spiderIcon;
            return new SpiderCreateDataEntry
            {
                title = "Spider",
                data = new SpiderCreateData
                {
                    groupId = InteractableGroup.SCENARIO_TOOLS_ID,
                    spiderIdentifier = "1f0cdd48fe104c74b75e3f227e205c87"
                },
                thumbnail = texture
            };
        }
    }
}
