using Newtonsoft.Json.Linq;
using Echo.Scenario.InputProviders;
using UnityEngine;
using ButtonState = Echo.Scenario.InputProviders.ButtonState;

namespace Echo.Scenario
{
    /// <summary>
    /// String setting that reports "Released", "Pressed" or "Held" from a physical button provider,
    /// and can push a value set by hand back onto that provider.
    /// </summary>
    public class ParameterPhysicalButton : ParameterComponent<PhysicalButtonInstance>
    {
        [Header("Graphic Values")]
        [SerializeField] private ButtonInputProvider _button;
        
        #region Unity Methods
        private void OnEnable()
        {
            _button.AddHoldListener(OnButtonHeld);
            _button.AddPressListener(OnButtonPressed);
            _button.AddReleaseListener(OnButtonReleased);
        }

        private void OnDisable()
        {
            _button.RemoveHoldListener(OnButtonHeld);
            _button.RemovePressListener(OnButtonPressed);
            _button.RemoveReleaseListener(OnButtonReleased);
        }
        #endregion

        #region Overrides
        public override void OnChangeStateRequest()
        {
            // does nothing as this component only generates user values and does not need to update anything in this scene
        }

        public override void AddFieldsToJson(JObject json)
        {
            base.AddFieldsToJson(json);
            
            // generates from user values
            json["generatesUserValues"] = true;
            
            // "Held" is sent by OnButtonHeld and accepted by SetButtonStateManually but is not
            // listed as an allowed value.
            foreach (string enumValue in new[] { "Released", "Pressed" })
                AddEnumValueToJson(json, enumValue);
        }

        public override void OnLinkedToInstance(ParameterController controller)
        {
            base.OnLinkedToInstance(controller);
            Instance.ManuallyChanged += SetButtonStateManually;
        }

        public override void OnBeforeUnlinkFromInstance()
        {
            base.OnBeforeUnlinkFromInstance();
            Instance.ManuallyChanged -= SetButtonStateManually;
        }
        #endregion

        #region Private Methods
        private void SetButtonStateManually(string newValue)
        {
            // Ignores a value that is already current, so the provider's own events do not loop
            // back, and ignores any value while the current one is still empty.
            if (Instance.currentValue == newValue || Instance.currentValue == string.Empty)
                return;

            // Unknown strings fall through without any effect.
            switch (newValue)
            {
                case "Released":
                    _button.OverrideState(ButtonState.Released);
                    break;

                case "Pressed":
                    _button.OverrideState(ButtonState.Pressed);
                    break;

                case "Held":
                    _button.OverrideState(ButtonState.Held);
                    break;
            }
        }
        
        private void OnButtonReleased()
        {
            int actorNumber = Instance.ControllerActorNumber;
            var userValue = StringValue.User("Released", actorNumber);
            Instance.SetValue(userValue);
        }

        private void OnButtonPressed()
        {
            int actorNumber = Instance.ControllerActorNumber;
            var userValue = StringValue.User("Pressed", actorNumber);
            Instance.SetValue(userValue);
        }
        
        private void OnButtonHeld()
        {
            int actorNumber = Instance.ControllerActorNumber;
            var userValue = StringValue.User("Held", actorNumber);
            Instance.SetValue(userValue);
        }

        /// <summary>
        /// The editor entries override the provider first and then report the value, which matches
        /// what a real press would do.
        /// </summary>
        [ContextMenu("SetButtonReleased")]
        private void SetButtonReleased()
        {
            SetButtonStateManually("Released");
            OnButtonReleased();
        }
        
        [ContextMenu("SetButtonPressed")]
        private void SetButtonPressed()
        {
            SetButtonStateManually("Pressed");
            OnButtonPressed();
        }
        
        [ContextMenu("SetButtonHold")]
        private void SetButtonHold()
        {
            SetButtonStateManually("Held");
            OnButtonHeld();
        }
        #endregion
    }
}
