using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.Scenario
{
    /// <summary>
    /// Sets its parameter to "Pressed" as a user value when the UI button is clicked; state changes
    /// from elsewhere are not shown.
    /// </summary>
    public class ParameterUIButton : ParameterComponent<UIButtonInstance>
    {
        [SerializeField] private Button _button;
        
        private void OnEnable()
        {
            // The listener is added and removed with the component's enabled state, so a disabled
            // component never reacts and clicks are not counted twice.
            _button.onClick.AddListener(OnButtonClicked);
        }

        private void OnDisable()
        {
            _button.onClick.RemoveListener(OnButtonClicked);
        }

        public override void OnChangeStateRequest() {}
        
        public override void AddFieldsToJson(JObject json)
        {
            base.AddFieldsToJson(json);
            
            // Marks the parameter as one whose values come from users.
            json["generatesUserValues"] = true;
            
            foreach (var value in new[] {"Released", "Pressed"})
            {
                AddEnumValueToJson(json, value);   
            }
        }

        private void OnButtonClicked()
        {
            var controllerActorNumber = Instance.ControllerActorNumber;
            // The value is tagged with the controller's actor number, so it counts as input from
            // that user.
            var state = StringValue.User("Pressed", controllerActorNumber);
            
            Instance.SetValue(state, true);
        }
        
        [ContextMenu(nameof(SetButtonClicked))]
        private void SetButtonClicked()
        {
            OnButtonClicked();
        }
    }
}
