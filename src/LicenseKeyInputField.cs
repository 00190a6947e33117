using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class LicenseKeyInputField : MonoBehaviour {
    TMP_InputField inputField;
    AxisEventData inputEventData;

    void Start() {
        inputField = GetComponent<TMP_InputField>();
    }

    // Move to the next input field when the character limit is filled
    public void MoveOnCharacterLimit() {
        if (inputField.text.Length == inputField.characterLimit) {
            inputEventData = new AxisEventData(EventSystem.current);
            inputEventData.moveDir = MoveDirection.Down; // move to next input field
            
            // Moving down follows the field's Selectable navigation settings, so the next key
            // field has to be its down neighbour.
            ExecuteEvents.Execute(inputField.gameObject, inputEventData, ExecuteEvents.moveHandler);
        }
    }
}
