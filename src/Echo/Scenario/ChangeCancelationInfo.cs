/*
 * Value type holding a scenario instance index, an interactable identifier, a parameter title and
 * a JSON field value, with a validity check and a readable string form.
 */
using Newtonsoft.Json.Linq;

namespace Echo.Scenario
{
    public struct ChangeCancelationInfo
    {
        public int scenarioInstanceIndex;
        public string interactableIdentifier;
        public string parameterTitle;
        public JValue fieldValue;

        /// <summary>
        /// Valid when both the identifier and the parameter title are non-empty. Neither
        /// scenarioInstanceIndex nor fieldValue is checked, so a null fieldValue still passes.
        /// </summary>
        public bool CheckValidity()
        {
            if (string.IsNullOrEmpty(interactableIdentifier))
            {
                return false;
            }
            if (string.IsNullOrEmpty(parameterTitle))
            {
                return false;
            }

            return true;
        }

        public override string ToString()
        {
            return string.Format("CancelationInfo: scenarioInstance: {0},  interactable:{1}, parameter:{2}, fieldValue:{3}",
                scenarioInstanceIndex, interactableIdentifier, parameterTitle, fieldValue);
        }
    }
}
