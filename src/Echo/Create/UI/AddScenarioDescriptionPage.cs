/*
 * Fills a wizard page's title and description inputs. On the first enable after a reset, it copies
 * both from the matching template entry, or restores the inputs' starting text when no template is
 * chosen. A wizard reset clears both inputs and the initialized flag, so the next enable fills
 * them again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    public class AddScenarioDescriptionPage : MonoBehaviour
    {
        [Header("Renderers")]
        [SerializeField] private TMP_InputField _titleInput;
        [SerializeField] private TMP_InputField _descriptionInput;

        [Header("Manager references")]
        [SerializeField] AddScenarioWizard _wizard;
        [SerializeField] ScenarioBrowserManager _scenarioBrowserManager;

        private string _defaultTitle = null;
        private string _defaultDescription = null;

        private bool _hasTextInitialized = false;
        public bool HasTextInitialized => _hasTextInitialized;

        private void Awake()
        {
            // Captured before OnEnable can overwrite the inputs, so the starting text survives as
            // the no-template fallback.
            _defaultTitle = _titleInput.text;
            _defaultDescription = _descriptionInput.text;
            // Subscribed once for the page's life, so a reset while the page is disabled still
            // clears it.
            _wizard.OnResetWizard += ResetPage;
        }

        private void OnDestroy()
        {
            _wizard.OnResetWizard -= ResetPage;
        }

        private void OnEnable()
        {
            _titleInput.Select();

            // The flag keeps user edits across disable/enable cycles, and only ResetPage clears
            // it.
            if (!_hasTextInitialized)
            {
                string templateIdentifier = _wizard.Data.templateIdentifier;
                // An empty identifier and the literal "[NO TEMPLATE]" both mean no template was
                // chosen.
                if (string.IsNullOrEmpty(templateIdentifier) || templateIdentifier == "[NO TEMPLATE]")
                {
                    _titleInput.text = _defaultTitle;
                    _descriptionInput.text = _defaultDescription;
                    _hasTextInitialized = true;
                    return;
                }

                ScenarioEntry templateEntry = _scenarioBrowserManager.templateScenarioEntryList.Find(entry => entry.data.scenarioIdentifier == templateIdentifier);
                if (templateEntry != null)
                {
                    _titleInput.text = templateEntry.data.scenarioContent.meta.title;
                    _descriptionInput.text = templateEntry.data.scenarioContent.meta.description;
                }
                else
                {
                    Debug.LogError("Could not find template entry with identifier " + templateIdentifier);
                }
                // Set even when the lookup fails, so a missing template is logged once rather than
                // on every enable.
                _hasTextInitialized = true;
            }
        }

        private void ResetPage()
        {
            // Cleared to empty rather than to the defaults; the defaults come back on the next
            // enable when no template is set.
            _titleInput.text = "";
            _descriptionInput.text = "";
            _hasTextInitialized = false;
        }
    }
}
