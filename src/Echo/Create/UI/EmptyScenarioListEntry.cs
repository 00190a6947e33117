using UnityEngine;
using TMPro;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Echo.Create.UI
{
    public class EmptyScenarioListEntry : MonoBehaviour
    {
        [Header("Entry Components")]
        public TMP_Text tileText;

        [SerializeField] private LocalizedString _noscenarios;

        public void SetStyleFromListIndex(int scenarioCount, int index)
        {
            // When no localized string is assigned, the first row stays blank as well.
            if (scenarioCount == 0 && index == 0 && !_noscenarios.IsEmpty)
            {
                LocalizationUtility.SetLocalizedString(tileText, _noscenarios);
                return;
            }
            tileText.text = "";
        }
        public void SetEntryHeight(float height)
        {
            GetComponent<LayoutElement>().preferredHeight = height;
        }

    }
}
