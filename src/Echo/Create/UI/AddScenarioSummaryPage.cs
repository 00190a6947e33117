/*
 * Builds a preview ScenarioEntry from the wizard's collected data each time the summary page is
 * enabled. It shows the entry's title, model name, description and thumbnail, then refills the
 * interactables tab. The preview starts from the chosen template's scenario data, or from the
 * default scenario data with empty interactables and relations when no template matches. It is
 * then given a fresh GUID, the chosen model and the typed title and description. Two tab handlers
 * swap between the summary panel and the interactables list, and the built entry stays readable
 * through DisplayedEntry.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    public class AddScenarioSummaryPage : MonoBehaviour, ICreateScenarioDisplay
    {
        [Header("Pages")]
        [SerializeField] private GameObject _scenarioSummaryPage;
        [SerializeField] private CreateScenarioInteractablesList _scenarioInteractablesList;

        [Header("Tabs")]
        [SerializeField] private Toggle _scenarioSummaryToggle;
        [SerializeField] private Toggle _scenarioInteractablesToggle;

        [Header("Summary Elements")]
        [SerializeField] private TMP_InputField _scenarioTitleText;
        [SerializeField] private TMP_Text _modelTitleText;
        [SerializeField] private RawImage _modelThumbnailImage;
        [SerializeField] private TMP_InputField _descriptionText;

        [Header("Manager references")]
        [SerializeField] AddScenarioWizard _wizard;

        public ScenarioEntry DisplayedEntry { get; private set; }

        private void OnEnable()
        {
            // Each enable opens on the summary tab.
            _scenarioSummaryToggle.isOn = true;

            // A new entry, with a new identifier, is built on every enable, so changes made on
            // earlier wizard pages are picked up.
            ScenarioEntry scenarioEntry = CreateScenarioEntryFromAddScenarioData(_wizard.Data);
            SetInfo(scenarioEntry);

            ReloadInteractableEntries();
        }

        private void ReloadInteractableEntries()
        {
            // Clearing first keeps tiles from piling up across repeated enables.
            _scenarioInteractablesList.ClearCachedEntries();

            // The tiles come from every interactable loaded in EchoCreate, not from the
            // interactables of the previewed scenario.
            Echo.Scenario.InteractableData[] interactableDatas = EchoCreate.interactables.loadedInteractables;
            if (interactableDatas.Length < 1) return;

            for (int i = 0; i < interactableDatas.Length; i++)
            {
                Texture2D thumbnailTexture = EchoCreate.images.GetTexture(interactableDatas[i].interactableContent.imageFileName);
                _scenarioInteractablesList.AddTileEntry(interactableDatas[i], thumbnailTexture);
            }
        }

        private void SetInfo(ScenarioEntry scenarioEntry)
        {
            DisplayedEntry = scenarioEntry;

            Echo.Scenario.ScenarioContent scenarioContent = scenarioEntry.data.scenarioContent;
            _scenarioTitleText.text = scenarioContent.meta.title;
            _modelTitleText.text = scenarioEntry.modelName;
            _descriptionText.text = scenarioContent.meta.description;
            // Only an exactly empty description gets the fixed placeholder text; a null
            // description does not match this test.
            if (scenarioContent.meta.description == "")
            {
                _descriptionText.text = "Geen beschrijving beschikbaar.";
            }
            _modelThumbnailImage.texture = scenarioEntry.thumbnail;
        }

        public void ShowScenarioSummary(bool enabled)
        {
            // A false value is ignored, so only a call with true switches panels;
            // ShowScenarioInteractables follows the same rule.
            if (!enabled) return;

            _scenarioSummaryPage.SetActive(true);
            _scenarioInteractablesList.gameObject.SetActive(false);
        }

        public void ShowScenarioInteractables(bool enabled)
        {
            if (!enabled) return;

            _scenarioSummaryPage.SetActive(false);
            _scenarioInteractablesList.gameObject.SetActive(true);
        }

        private ScenarioEntry CreateScenarioEntryFromAddScenarioData(AddScenarioData addData)
        {
            ScenarioEntry output = new ScenarioEntry();

            // Both lookups give null when nothing matches; a null template selects the default
            // branch below.
            ModelEntry modelEntry = _wizard.modelEntries.Find(e => e.data.modelIdentifier == addData.modelIdentifier);
            ScenarioEntry templateEntry = _wizard.templateEntries.Find(e => e.data.scenarioIdentifier == addData.templateIdentifier);

            output.modelName = modelEntry.data.modelContent.title;

            if (templateEntry != null)
            {
                Echo.Scenario.ScenarioData outputScenarioData = templateEntry.data;
                // A fresh GUID on each build means the preview never carries the template's own
                // identifier.
                outputScenarioData.scenarioIdentifier = Guid.NewGuid().ToString();
                outputScenarioData.modelIdentifier = addData.modelIdentifier;
                // Each level is read out, edited and written back, so the new title and
                // description hold whether these members are structs or classes.
                Echo.Scenario.ScenarioContent outputContent = outputScenarioData.scenarioContent;
                Echo.Scenario.ScenarioMetaData outputMeta = outputContent.meta;
                outputMeta.title = addData.scenarioTitle;
                outputMeta.description = addData.scenarioDescription;
                outputContent.meta = outputMeta;
                outputScenarioData.scenarioContent = outputContent;
                output.data = outputScenarioData;

                // A templated scenario reuses the template's thumbnail, while the default branch
                // loads the model's image by file name.
                output.thumbnail = templateEntry.thumbnail;
            } else
            {
                Echo.Scenario.ScenarioData outputScenarioData = Echo.Scenario.ScenarioData.Default;
                outputScenarioData.scenarioIdentifier = Guid.NewGuid().ToString();
                outputScenarioData.modelIdentifier = addData.modelIdentifier;
                Echo.Scenario.ScenarioContent outputContent = outputScenarioData.scenarioContent;
                Echo.Scenario.ScenarioMetaData outputMeta = outputScenarioData.scenarioContent.meta;
                outputMeta.title = addData.scenarioTitle;
                outputMeta.description = addData.scenarioDescription;
                outputContent.meta = outputMeta;
                // The default data gets new empty collections, so the new scenario starts with no
                // interactables or relations.
                outputContent.interactables = new List<Echo.Scenario.InteractableData>();
                outputContent.relations = Array.Empty<Echo.Scenario.RelationData>();
                outputScenarioData.scenarioContent = outputContent;
                output.data = outputScenarioData;

                Texture2D modelThumbnailTexture = EchoCreate.images.GetTexture((modelEntry.data.modelContent.imageFileName));
                output.thumbnail = modelThumbnailTexture;
            }

            return output;
        }
    }
}
