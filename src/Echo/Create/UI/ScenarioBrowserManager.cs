using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Echo.Scenario;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    public class ScenarioBrowserManager : MonoBehaviour, IScenarioListEntryManager
    {
        [Header("Scenario List Objects")] 
        [SerializeField] private CreateScenarioList _scenarioList;
        [SerializeField] private Toggle _conceptToggle;
        [SerializeField] private Toggle _templateToggle;
        [SerializeField] private Toggle _liveToggle;

        [Header("Scenario Entries")] 
        public List<ScenarioEntry> liveScenarioEntryList = new();
        public List<ScenarioEntry> conceptScenarioEntryList = new();
        public List<ScenarioEntry> templateScenarioEntryList = new();
        
        [Header("Scenario Selection Objects")]
        [SerializeField] private GameObject _noScenarioObject;
        public CreateScenarioInfo scenarioInfo;

        [Header("Localization Strings")] 
        [SerializeField] private LocalizedString _formatCopy;
        [SerializeField] private LocalizedString _formatTemplate;
        
        [SerializeField] private LocalizedString _popupDuplicateTitle;
        [SerializeField] private LocalizedString _popupDuplicateText;
        [SerializeField] private LocalizedString _popupDuplicatingText;
        
        [SerializeField] private LocalizedString _popupDeleteTitle;
        [SerializeField] private LocalizedString _popupDeleteText;
        [SerializeField] private LocalizedString _popupDeletingText;
        
        [SerializeField] private LocalizedString _popupAddTitle;
        [SerializeField] private LocalizedString _popupAddText;
        
        [SerializeField] private LocalizedString _popupEditTitle;
        [SerializeField] private LocalizedString _popupEditText;
        
        [SerializeField] private LocalizedString _popupTemplateTitle;
        [SerializeField] private LocalizedString _popupTemplateText;
        [SerializeField] private LocalizedString _popupTemplatingText;
        
        [SerializeField] private LocalizedString _popupActivateTitle;
        [SerializeField] private LocalizedString _popupActivateText;
        [SerializeField] private LocalizedString _popupActivatingText;
        
        [SerializeField] private LocalizedString _popupRefreshTitle;
        [SerializeField] private LocalizedString _popupRefreshText;
        
        [SerializeField] private LocalizedString _popupDeactivateTitle;
        [SerializeField] private LocalizedString _popupDeactivateText;
        [SerializeField] private LocalizedString _popupDeactivatingScenarioText;
        [SerializeField] private LocalizedString _popupDeactivatingTemplateText;

        [SerializeField] private LocalizedString _popupSaveTitle;
        [SerializeField] private LocalizedString _popupSaveText;
        
        [SerializeField] private LocalizedString _popupWarningTitle;
        [SerializeField] private LocalizedString _popupWarningEmptyText;
        [SerializeField] private LocalizedString _popupWarningTemplateText;
        [SerializeField] private LocalizedString _popupWarningDuplicateScenarioText;
        [SerializeField] private LocalizedString _popupWarningDuplicateTemplateText;
        
        [SerializeField] private LocalizedString _popupRenameTitle;
        [SerializeField] private LocalizedString _popupRenameText;
        
        [SerializeField] private LocalizedString _popupDescriptionTitle;
        [SerializeField] private LocalizedString _popupDescriptionText;

        [Header("Event")]
        [SerializeField]
        private UnityEvent _onAddScenario;
        [SerializeField]
        private UnityEvent _onEditScenario;
        
        private CreateScenarioInteractablesList _interactablesList;
        private CreateMenuManager _createMenuManager;
        private string _scenarioTitleToRename;

        public string ScenarioBeingUpdated { get; set; }

        private void OnEnable()
        {
            scenarioInfo.ScenarioTitleEdited += RenameScenario;
            scenarioInfo.ScenarioDescriptionEdited += EditScenarioDescription;
        }
        
        private void OnDisable()
        {
            scenarioInfo.ScenarioTitleEdited -= RenameScenario;
            scenarioInfo.ScenarioDescriptionEdited -= EditScenarioDescription;
            // The pending identifier is cleared on disable, so reopening the panel does not
            // reselect a stale entry.
            ScenarioBeingUpdated = null;
        }

        private void Start()
        {
            _createMenuManager = GetComponentInParent<CreateMenuManager>();
            _interactablesList = scenarioInfo.scenarioInteractablesList;
        }

        public void SelectScenario(ScenarioEntry scenarioEntryData)
        {
            _noScenarioObject.SetActive(false);
            scenarioInfo.gameObject.SetActive(true);
            scenarioInfo.SetInfo(scenarioEntryData);
        }

        public void DeselectScenario()
        {
            _noScenarioObject.SetActive(true);
            scenarioInfo.gameObject.SetActive(false);
        }

        public void InitializeScenarioList()
        {
            LoadScenarioAndInteractableEntries();
            _scenarioList.FillScenarioListByCurrentType();
            
            // After a reload, the entry that was last changed is selected again, if one was
            // recorded.
            if (ScenarioBeingUpdated != null)
            {
                _scenarioList.SelectListEntryUsingIdentifier(ScenarioBeingUpdated);
            }
        }

        private void LoadScenarioAndInteractableEntries()
        {
            InteractableData[] interactables = EchoCreate.interactables.loadedInteractables;

			if (interactables.Length != 0)
			{
				ReloadInteractableEntries(interactables);
			}
            
			ScenarioData[] scenarios = EchoCreate.scenarios.loadedScenarios;
            ScenarioData[] templates = EchoCreate.scenarios.loadedScenarioTemplates;
            
			ReloadScenarioEntries(scenarios,templates);
		}

        private void ReloadInteractableEntries(InteractableData[] loadedInteractableData)
        {
            _interactablesList.ClearCachedEntries();
            
            for (int i = 0; i < loadedInteractableData.Length; i++)
            {
                Texture2D thumbnail = EchoCreate.images.GetTexture(loadedInteractableData[i].interactableContent.imageFileName);
                _interactablesList.AddTileEntry(loadedInteractableData[i],thumbnail);
            }
        }
        private void ReloadScenarioEntries(ScenarioData[] loadedScenarioData,ScenarioData[] loadedTemplates)
        {
            liveScenarioEntryList.Clear();
            conceptScenarioEntryList.Clear();
            templateScenarioEntryList.Clear();

            ModelData[] models = EchoCreate.models.loadedModels;

            if (loadedScenarioData.Length != 0)
            {
                // The published flag splits loaded scenarios into the live and draft lists. Each
                // scenario lands in exactly one of them.
                AddEntries(liveScenarioEntryList,
                    loadedScenarioData.Where(s => s.published).ToArray());
                AddEntries(conceptScenarioEntryList,
                    loadedScenarioData.Where(s => s.published == false).ToArray());
            }

            // Each entry is built from its scenario plus the title and thumbnail of the model
            // whose identifier matches.
            void AddEntries(List<ScenarioEntry> entries,ScenarioData[] scenarioData)
            {
				for (int i = 0; i < scenarioData.Length; i++)
				{
					ScenarioData data = scenarioData[i];
					ModelData model = GetModelInfoForScenario(data);
					
					Texture2D modelThumbnail = EchoCreate.images.GetTexture(model.modelContent.imageFileName);
					ScenarioEntry entry = new ScenarioEntry()
					{
						data = data,
						modelName = model.modelContent.title,
						thumbnail = modelThumbnail,
						date = data.lastUpdated
					};
						
					entries.Add(entry);
				}
            }

            ModelData GetModelInfoForScenario(ScenarioData info)
            {
                for (int i=0; i < models.Length;i++) 
                {
                    if (info.modelIdentifier == models[i].modelIdentifier)
                    {
                        return models[i];
                    }
                }

                // When no model matches, the default value is returned, and its content then
                // supplies the entry's model name and image.
                return default;
            }

            if (loadedTemplates.Length != 0)
			{
				AddEntries(templateScenarioEntryList, loadedTemplates);
			}
        }

        //Interaction Pipeline 

        #region Renaming
        private void RenameScenario(string newScenarioTitle)
        {
            if (scenarioInfo.DisplayedEntry.data.scenarioContent.meta.title == newScenarioTitle)
            {
                // A title equal to the current one needs no upload, so nothing is sent and no
                // popup opens.
                return;
            }
            // Kept in a field because StartScenarioRename may run later, from the popup's confirm
            // button, and takes no argument.
            _scenarioTitleToRename = newScenarioTitle;
            
            Popup popup = _createMenuManager.defaultPopup;

            // A title already used by another scenario or template is not refused. The user is
            // warned and can still confirm the rename, or cancel, which restores the shown title.
            if (!string.IsNullOrEmpty(EchoCreate.scenarios.GetScenarioByTitle(newScenarioTitle).scenarioIdentifier))
            {
                if (popup != null)
				{
					popup.OpenWithLocalizedText(_popupWarningTitle, _popupWarningDuplicateScenarioText);
					popup.onButtonConfirm += StartScenarioRename;
					popup.onButtonCancel += OnRenameToExistingCanceled;
				}
            }
            else if (!string.IsNullOrEmpty(EchoCreate.scenarios.GetTemplateByTitle(newScenarioTitle).scenarioIdentifier))
            {
				if (popup != null)
				{
					popup.OpenWithLocalizedText(_popupWarningTitle, _popupWarningDuplicateTemplateText);
					popup.onButtonConfirm += StartScenarioRename;
					popup.onButtonCancel += OnRenameToExistingCanceled;
				}
			}
			else
			{
				StartScenarioRename();
			}
        }

        private void StartScenarioRename()
        {
            ScenarioData scenarioData = scenarioInfo.DisplayedEntry.data;
			// The meta is read out, changed and assigned back to scenarioContent.meta, so the new
			// title is part of the data that gets uploaded.
			ScenarioMetaData metaData = scenarioData.scenarioContent.meta;
			metaData.title = _scenarioTitleToRename;
			scenarioData.scenarioContent.meta = metaData;

			// Recorded before the upload so the later refresh can select this scenario again by
			// identifier.
			SetScenarioBeingUpdated(scenarioData.scenarioIdentifier);
			
			UserInOrganization user = EchoCreate.authentication.currentUser;
			IEnumerator routine = EchoCreate.scenarios.UploadScenarioRoutine(user,scenarioData);
			Popup popup = _createMenuManager.defaultPopup;
			if (popup != null)
			{
				// The routine runs under the popup. On completion OnScenarioConceptsEdited
				// downloads the lists again and reselects the entry.
				popup.OpenForRoutineLocalized(_popupRenameTitle, _popupRenameText, routine, OnScenarioConceptsEdited);
			}
			// Cleared right after the popup is opened. The routine already holds scenarioData with
			// the new title.
			_scenarioTitleToRename = null;
		}

        /// <summary>
        /// Cancel on the duplicate-title warning. The title field is put back to the stored value,
        /// so it does not show a name that was never uploaded.
        /// </summary>
        private void OnRenameToExistingCanceled()
        {
            _scenarioTitleToRename = null;
            scenarioInfo.RestoreTitle();
        }
        #endregion

        #region Editing

        private void EditScenarioDescription(string newScenarioDescription)
        {
            ScenarioData scenarioData = scenarioInfo.DisplayedEntry.data;
			ScenarioMetaData metaData = scenarioData.scenarioContent.meta;
			
			// An unchanged description returns before any upload or popup, the same as an
			// unchanged title.
			if (metaData.description == newScenarioDescription) return;
			
			metaData.description = newScenarioDescription;
            
			scenarioData.scenarioContent.meta = metaData;

			SetScenarioBeingUpdated(scenarioData.scenarioIdentifier);
			
			UserInOrganization user = EchoCreate.authentication.currentUser;
			IEnumerator routine = EchoCreate.scenarios.UploadScenarioRoutine(user,scenarioData);
			Popup popup = _createMenuManager.defaultPopup;
			if (popup != null)
			{
				popup.OpenForRoutineLocalized(_popupDescriptionTitle, _popupDescriptionText, routine, OnScenarioConceptsEdited);
			}
        }
        #endregion
        
        #region AddScenario

        /// <summary>
        /// With a popup, the add event fires only when the user confirms. With no popup, it fires
        /// at once after logging.
        /// </summary>
        public void AddScenario()
        {
            Popup popup = _createMenuManager.defaultPopup;
            if (popup != null)
            {
                popup.OpenWithLocalizedText(_popupAddTitle, _popupAddText);
                popup.onButtonConfirm += ConfirmAddScenario;
            }
            else
            {
                Debug.Log("Popup not found");
                ConfirmAddScenario();
            }
        }

        private void ConfirmAddScenario()
        {
            _onAddScenario.Invoke();
        }
        #endregion

        #region EditScenario

        public void EditScenario()
        {
            Popup popup = _createMenuManager.defaultPopup;
            if (popup != null)
            {
                popup.OpenWithLocalizedText(_popupEditTitle, _popupEditText);
                popup.onButtonConfirm += ConfirmEditScenario;
            }
            else
            {
                Debug.Log("Popup not found");
                ConfirmEditScenario();
            }
        }

        /// <summary>
        /// The DisplayedEntry null check is the only one in this class. The other confirm paths
        /// read DisplayedEntry.data directly.
        /// </summary>
        private void ConfirmEditScenario()
        {
            ScenarioEntry scenarioEntry = scenarioInfo.DisplayedEntry;
            if (scenarioEntry == null)
            {
                Debug.LogError("No scenario selected when confirming edit scenario");
                return;
            }
            
            // The selection is set before _onEditScenario fires, so listeners of the event see
            // this scenario as selected.
            EchoCreate.scenarios.SetSelectedScenario(scenarioEntry.data);
            _onEditScenario.Invoke();
        }
        #endregion

        #region ActivateScenario

        public void ActivateScenario()
        {
            Popup popup = _createMenuManager.defaultPopup;
            if (popup != null)
            {
                popup.OpenWithLocalizedText(_popupActivateTitle, _popupActivateText);
                popup.onButtonConfirm += ConfirmActivateScenario;
            }
            else
            {
                Debug.Log("Popup not found");
                ConfirmActivateScenario();
            }
        }

        private void ConfirmActivateScenario()
        {
            ScenarioData scenarioData = scenarioInfo.DisplayedEntry.data;
            Popup popup = _createMenuManager.defaultPopup;
            
            // A scenario with no interactables can still be published, but only after a second,
            // warning confirmation. Any other scenario goes straight to publishing.
            if (scenarioData.scenarioContent.interactables.Count == 0)
            {
                if (popup != null)
                {
                    popup.OpenWithLocalizedText(_popupWarningTitle, _popupWarningEmptyText);
                    popup.onButtonConfirm += StartScenarioActivation;
                }
            }
            else
            {
                StartScenarioActivation();
            }
        }

        private void StartScenarioActivation()
        {
            ScenarioData scenarioData = scenarioInfo.DisplayedEntry.data;
            SetScenarioBeingUpdated(scenarioData.scenarioIdentifier);
            
            UserInOrganization user = EchoCreate.authentication.currentUser;
            // Publishing is keyed by identifier, taken from ScenarioBeingUpdated, which was set on
            // the line above.
            IEnumerator routine = EchoCreate.scenarios.PublishRoutine(user, ScenarioBeingUpdated);
            Popup popup = _createMenuManager.defaultPopup;
            if (popup != null)
            {
                popup.OpenForRoutineLocalized(_popupActivateTitle, _popupActivatingText, routine, OnScenarioActivated);
            }
        }

        /// <summary>
        /// Publishing is followed by a full scenario download, so the live and draft lists are
        /// rebuilt from server state rather than edited in place.
        /// </summary>
        private void OnScenarioActivated(Popup popup)
        {
            UserInOrganization user = EchoCreate.authentication.currentUser;
            IEnumerator routine = EchoCreate.scenarios.DownloadScenariosRoutine(user);
            popup.OpenForRoutineLocalized(_popupRefreshTitle, _popupRefreshText, routine, OnScenariosDownloadedAfterActivation);
        }
        
        private void OnScenariosDownloadedAfterActivation(Popup popup)
        {
            popup.Close();
            
            ScenarioData[] loadedScenarioData = EchoCreate.scenarios.loadedScenarios;
            ScenarioData[] loadedTemplates = EchoCreate.scenarios.loadedScenarioTemplates;
            ReloadScenarioEntries(loadedScenarioData, loadedTemplates);

            // The panel switches to the live tab and reselects the entry only if the published
            // scenario shows up among live entries after the reload.
            if (liveScenarioEntryList.FirstOrDefault(e => e.data.scenarioIdentifier == ScenarioBeingUpdated) != null)
            {
                _liveToggle.isOn = true;
                _scenarioList.SelectListEntryUsingIdentifier(ScenarioBeingUpdated);
            }
        }
        #endregion

        #region DeactivateScenario

        public void DeactivateScenario()
        {
            Popup popup = _createMenuManager.defaultPopup;
            if (popup != null)
            {
                popup.OpenWithLocalizedText(_popupDeactivateTitle, _popupDeactivateText);
                popup.onButtonConfirm += ConfirmDeactivateScenario;
            }
            else
            { 
                Debug.Log("Popup not found");
                ConfirmDeactivateScenario();
            }
        }

        private void ConfirmDeactivateScenario()
        {
            ScenarioData scenarioData = scenarioInfo.DisplayedEntry.data;
            Popup popup = _createMenuManager.defaultPopup;
            
            // In this branch the selected entry is unpublished, which here marks it as a template.
            // Going back to draft means uploading it as a scenario and then deleting the template
            // under the same identifier.
            if (scenarioData.published == false)
            {
                ScenarioData duplicateData = scenarioData;
                // The identifier is kept, so after the refresh the entry can be found in the draft
                // list under the same id.
                SetScenarioBeingUpdated(duplicateData.scenarioIdentifier);
                IEnumerator routine = ScenarioDeTemplatingRoutine(scenarioData.scenarioIdentifier,duplicateData);
                if (popup != null)
                {
                    popup.OpenForRoutineLocalized(_popupDeactivateTitle, _popupDeactivatingTemplateText, routine, OnScenarioDeTemplated);
                }
            }
            else
            {
                SetScenarioBeingUpdated(scenarioData.scenarioIdentifier);
            
                UserInOrganization user = EchoCreate.authentication.currentUser;
                IEnumerator routine = EchoCreate.scenarios.UnPublishRoutine(user, ScenarioBeingUpdated);
                if (popup != null)
                {
                    popup.OpenForRoutineLocalized(_popupDeactivateTitle, _popupDeactivatingScenarioText, routine, OnScenarioUnPublished);
                }
            }
        }
        /// <summary>
        /// The order matters: the scenario is uploaded before the template is deleted. That way a
        /// failure between the two steps leaves the content in the template rather than losing it.
        /// </summary>
        private IEnumerator ScenarioDeTemplatingRoutine(string templateIdentifier, ScenarioData conceptData )
        {
            UserInOrganization user = EchoCreate.authentication.currentUser;
            
            yield return EchoCreate.scenarios.UploadScenarioRoutine(user, conceptData);

            yield return EchoCreate.scenarios.DeleteTemplateRoutine(user, templateIdentifier);
        }

        /// <summary>
        /// Both scenarios and templates are downloaded again, since this operation changes both
        /// lists.
        /// </summary>
        private void OnScenarioDeTemplated(Popup popup)
        {
            IEnumerator routine = ScenarioRefreshAfterTemplatingRoutine();
            popup.OpenForRoutineLocalized(_popupRefreshTitle, _popupRefreshText, routine, OnScenariosDownloadedAfterDeActivation);
        }
        
        private void OnScenarioUnPublished(Popup popup)
        {
            UserInOrganization user = EchoCreate.authentication.currentUser;
            IEnumerator routine = EchoCreate.scenarios.DownloadScenariosRoutine(user);
            popup.OpenForRoutineLocalized(_popupRefreshTitle, _popupRefreshText, routine, OnScenariosDownloadedAfterDeActivation);
        }

        private void OnScenariosDownloadedAfterDeActivation(Popup popup)
        {
            popup.Close();
            
            ScenarioData[] loadedScenarioData = EchoCreate.scenarios.loadedScenarios;
            ScenarioData[] loadedTemplates = EchoCreate.scenarios.loadedScenarioTemplates;
            ReloadScenarioEntries(loadedScenarioData, loadedTemplates);
            
            // The panel switches to the draft tab and reselects only if the entry is now listed
            // among drafts.
            if (conceptScenarioEntryList.FirstOrDefault(e => e.data.scenarioIdentifier == ScenarioBeingUpdated) != null)
            {
                _conceptToggle.isOn = true;
                _scenarioList.SelectListEntryUsingIdentifier(ScenarioBeingUpdated);
            }
        }
        #endregion

        #region Duplicating
        public void DuplicateScenario()
        {
            Popup popup = _createMenuManager.defaultPopup;
            if (popup != null)
            {
                popup.OpenWithLocalizedText(_popupDuplicateTitle , _popupDuplicateText);
                popup.onButtonConfirm += ConfirmDuplicateScenario;
            }
            else
            {
                Debug.Log("Popup not found");
                ConfirmDuplicateScenario();
            }
        }

        private void ConfirmDuplicateScenario()
        {
            ScenarioData scenarioData = scenarioInfo.DisplayedEntry.data;

            ScenarioData duplicateScenarioData = scenarioData;
            // The duplicate gets a fresh GUID so it is uploaded as a new scenario and does not
            // overwrite the source.
            duplicateScenarioData.scenarioIdentifier = Guid.NewGuid().ToString();

            // The localized copy text arrives asynchronously. Everything after it, including the
            // upload, runs only once this callback completes.
            _formatCopy.GetLocalizedStringAsync().Completed += operation =>
            {
                // The localized text is appended after the original title. For example, a title
                // "Fire Drill" with the suffix " (Copy)" gives "Fire Drill (Copy)".
                string format = "{0}" + operation.Result;
				duplicateScenarioData.scenarioContent.meta.title = 
                String.Format(format,scenarioData.scenarioContent.meta.title);

				SetScenarioBeingUpdated(duplicateScenarioData.scenarioIdentifier);

				IEnumerator routine = DuplicateScenarioRoutine(scenarioData.scenarioIdentifier, duplicateScenarioData);
				Popup popup = _createMenuManager.defaultPopup;
				if (popup != null)
				{
					popup.OpenForRoutineLocalized(_popupDuplicateTitle, _popupDuplicatingText, routine,
						OnScenarioDuplicated);
				}
			};
        }

        private IEnumerator DuplicateScenarioRoutine(string originalScenarioIdentifier, ScenarioData duplicateScenarioData)
        {
	        UserInOrganization user = EchoCreate.authentication.currentUser;
			
	        yield return EchoCreate.scenarios.UploadScenarioRoutine(user,duplicateScenarioData);
			
	        // Creation data is looked up by the source identifier. If the source has none, only
	        // the scenario itself is duplicated.
	        ScenarioCreationData originalCreationData = EchoCreate.scenarios.GetCreationDataByIdentifier(originalScenarioIdentifier);
	        if (originalCreationData.IsValid() == false)
	        {
		        yield break;
	        }

	        ScenarioCreationData duplicateCreationData = originalCreationData;
	        // The same creation data is uploaded under the new identifier, which links it to the
	        // duplicate.
	        duplicateCreationData.scenarioIdentifier = duplicateScenarioData.scenarioIdentifier;
	        yield return EchoCreate.scenarios.UploadCreationDataRoutine(user,duplicateCreationData);
        }

        private void OnScenarioDuplicated(Popup popup)
        {
            IEnumerator routine = RefreshScenariosAndCreationDataRoutine();
            popup.OpenForRoutineLocalized(_popupRefreshTitle, _popupRefreshText, routine, OnScenariosDownloadedAfterConceptsEdit);
        }
        #endregion

        #region Deleting
        public void DeleteScenario()
        {
            Popup popup = _createMenuManager.defaultPopup;
            if (popup != null)
            {
                popup.OpenWithLocalizedText(_popupDeleteTitle, _popupDeleteText);
                popup.onButtonConfirm += ConfirmDeleteScenario;
            }
            else
            {
                Debug.Log("Popup not found");
                ConfirmDeleteScenario();
            }
        }

        private void ConfirmDeleteScenario()
        {
            // An empty identifier matches no reloaded entry, so nothing is reselected after the
            // deletion.
            SetScenarioBeingUpdated(string.Empty);
            IEnumerator routine = ScenarioDeletionRoutine();

            Popup popup = _createMenuManager.defaultPopup;
            if (popup != null)
            {
                popup.OpenForRoutineLocalized(_popupDeleteTitle, _popupDeletingText, routine, OnScenarioDeleted);
            }
        }

        private IEnumerator ScenarioDeletionRoutine()
        {
            UserInOrganization user = EchoCreate.authentication.currentUser;
            // The identifier is read when the routine first runs, which is when the popup starts
            // it, not when ConfirmDeleteScenario is called.
            string scenarioIdentifier = scenarioInfo.DisplayedEntry.data.scenarioIdentifier;
            
            yield return EchoCreate.scenarios.DeleteScenarioRoutine(user, scenarioIdentifier);
            
            ScenarioCreationData[] loadedCreationData = EchoCreate.scenarios.loadedScenarioCreationData;
            // With no cached creation data, there is none to delete, so only the scenario delete
            // is sent.
            if (loadedCreationData.Length == 0)
            {
                yield break;
            }

            ScenarioCreationData creationData = loadedCreationData.FirstOrDefault(data => data.scenarioIdentifier == scenarioIdentifier);
            // When no creation data matches, FirstOrDefault gives a default value whose identifier
            // is null. That null signals there is nothing to delete.
            if (creationData.scenarioIdentifier == null)
            {
                yield break;
            }

            yield return EchoCreate.scenarios.DeleteCreationDataRoutine(user, scenarioIdentifier);
        }

        private void OnScenarioDeleted(Popup popup)
        {
            IEnumerator routine = RefreshScenariosAndCreationDataRoutine();
            popup.OpenForRoutineLocalized(_popupRefreshTitle, _popupRefreshText, routine, OnScenariosDownloadedAfterConceptsEdit);
        }

        /// <summary>
        /// Creation data is downloaded as well as scenarios, because duplicate and delete both
        /// change creation data.
        /// </summary>
        private IEnumerator RefreshScenariosAndCreationDataRoutine()
        {
            UserInOrganization user = EchoCreate.authentication.currentUser;
            yield return EchoCreate.scenarios.DownloadScenariosRoutine(user);
            
            yield return EchoCreate.scenarios.DownloadCreationDataRoutine(user);
        }
        #endregion

        #region Templating
        public void TemplateScenario()
        {
            Popup popup = _createMenuManager.defaultPopup;
            if (popup != null)
            {
                popup.OpenWithLocalizedText(_popupTemplateTitle , _popupTemplateText);
                popup.onButtonConfirm += ConfirmTemplateScenario;
            }
            else
            {
                Debug.Log("Popup not found");
                ConfirmTemplateScenario();
            }
        }
        private void ConfirmTemplateScenario()
        {
            ScenarioData data = scenarioInfo.DisplayedEntry.data;
            Popup newPopup = _createMenuManager.defaultPopup;

            // A scenario with no interactables cannot become a template. The warning opens with
            // the false argument and the method returns without uploading.
            if (data.scenarioContent.interactables.Count == 0)
            {
                if (newPopup != null)
                {
                    newPopup.OpenWithLocalizedText(_popupWarningTitle, _popupWarningTemplateText, false);
                }
                return;
            }

            ScenarioData templateData = data;
            _formatTemplate.GetLocalizedStringAsync().Completed += operation =>
            {
                // The template title is the original title followed by the localized suffix, built
                // the same way as for copies.
                string format = "{0}" + operation.Result;
                templateData.scenarioContent.meta.title =
                    String.Format(format, data.scenarioContent.meta.title);

                // A template keeps the source identifier, so it can be found in the template list
                // after the refresh.
                SetScenarioBeingUpdated(templateData.scenarioIdentifier);

                IEnumerator routine = ScenarioTemplatingRoutine(data.scenarioIdentifier, templateData);
                if (newPopup != null)
                    newPopup.OpenForRoutineLocalized(_popupTemplateTitle, _popupTemplatingText, routine,
                        OnScenarioTemplated);
            };
        }

        private IEnumerator ScenarioTemplatingRoutine(string originalIdentifier,ScenarioData templateData)
        {
            UserInOrganization user = EchoCreate.authentication.currentUser;
            
            // The template is uploaded before the source scenario is deleted, so a failure in
            // between never leaves both gone.
            yield return EchoCreate.scenarios.UploadTemplateRoutine(user,templateData);
            
            yield return EchoCreate.scenarios.DeleteScenarioRoutine(user,originalIdentifier);
        }

        private void OnScenarioTemplated(Popup popup)
        {
            IEnumerator routine = ScenarioRefreshAfterTemplatingRoutine();
            popup.OpenForRoutineLocalized(_popupRefreshTitle, _popupRefreshText, routine, OnScenariosDownloadedAfterTemplating);
        }

        private IEnumerator ScenarioRefreshAfterTemplatingRoutine()
        {
            UserInOrganization user = EchoCreate.authentication.currentUser;

            yield return EchoCreate.scenarios.DownloadScenariosRoutine(user);

            yield return EchoCreate.scenarios.DownloadTemplatesRoutine(user);
        }

        private void OnScenariosDownloadedAfterTemplating(Popup popup)
        {
            popup.Close();
            
            ScenarioData[] loadedScenarioData = EchoCreate.scenarios.loadedScenarios;
            ScenarioData[] loadedTemplates = EchoCreate.scenarios.loadedScenarioTemplates;
            ReloadScenarioEntries(loadedScenarioData, loadedTemplates);

            // The panel switches to the template tab only if the new template appears among the
            // reloaded templates.
            if (templateScenarioEntryList.FirstOrDefault(e => e.data.scenarioIdentifier == ScenarioBeingUpdated) != null)
            {
                _templateToggle.isOn = true;
                _scenarioList.SelectListEntryUsingIdentifier(ScenarioBeingUpdated);
            }
        }
        #endregion

        private void OnScenarioConceptsEdited(Popup popup)
        {
            //Refresh Data after successful concept edit
            UserInOrganization user = EchoCreate.authentication.currentUser;
            IEnumerator routine = EchoCreate.scenarios.DownloadScenariosRoutine(user);
            popup.OpenForRoutineLocalized(_popupRefreshTitle, _popupRefreshText, routine, OnScenariosDownloadedAfterConceptsEdit);
        }
        private void OnScenariosDownloadedAfterConceptsEdit(Popup popup)
        {
            popup.Close();
            
            ScenarioData[] loadedScenarioData = EchoCreate.scenarios.loadedScenarios;
            ScenarioData[] loadedTemplates = EchoCreate.scenarios.loadedScenarioTemplates;
            ReloadScenarioEntries(loadedScenarioData, loadedTemplates);
            
            // After edits, duplicates and deletes, the list is filtered to drafts. Reselection
            // happens only if the updated identifier is still a draft.
            _scenarioList.FilterScenarioListByConcept(true);
            
            if (conceptScenarioEntryList.FirstOrDefault(e => e.data.scenarioIdentifier == ScenarioBeingUpdated) != null)
            {
                _scenarioList.SelectListEntryUsingIdentifier(ScenarioBeingUpdated);
            }
        }
        
        private void SetScenarioBeingUpdated(string scenarioIdentifier)
        {
	        ScenarioBeingUpdated = scenarioIdentifier;
        }
    }
}
