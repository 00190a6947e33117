/*
 * Sets which of the edit, live and template buttons on a scenario entry can be used, based on
 * whether creation data exists for that scenario.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    public class ScenarioConceptButtonLayout : MonoBehaviour
    {
        [SerializeField]
        private Button _editButton;
        [SerializeField]
        private Button _liveButton;
        [SerializeField]
        private Button _templateButton;

        public void SetInteractAbilityForScenario(ScenarioEntry scenarioEntry)
        {
            // An empty scenarioIdentifier in the returned creation data is read as having no
            // creation data, so only Live stays usable. Otherwise all three buttons are enabled.
            // Live is enabled in both branches.
            if (string.IsNullOrEmpty(EchoCreate.scenarios.GetCreationDataByIdentifier(scenarioEntry.data.scenarioIdentifier).scenarioIdentifier))
            {
                _editButton.interactable = false;
                _liveButton.interactable = true;
                _templateButton.interactable = false;
            }
            else
            {
                _editButton.interactable = true;
                _liveButton.interactable = true;
                _templateButton.interactable = true;
            }
        }
    }
}
