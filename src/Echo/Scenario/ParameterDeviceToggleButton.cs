using Newtonsoft.Json.Linq;
using Echo.Scenario;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Echo.Scenario
{
    /// <summary>
    /// Boolean setting that flips each time the bound input action starts; it only produces user
    /// values and never changes the scene itself.
    /// </summary>
    public class ParameterDeviceToggleButton : ParameterComponent<BooleanInstance>
    {
        [Header("Graphic Values")]
        [SerializeField] private InputAction _inputAction;

        #region Overrides
        public override void OnLinkedToInstance(ParameterController controller)
        {
            base.OnLinkedToInstance(controller);

            // Only the explore and guide-player controllers listen to the device, so other
            // controllers never subscribe or enable the action.
            if (controller != ParameterController.EXPLORE &&
                controller != ParameterController.GUIDE_PLAYER)
                return;

            _inputAction.started += OnButtonPressed;
            _inputAction.Enable();
        }

        public override void OnBeforeUnlinkFromInstance()
        {
            base.OnBeforeUnlinkFromInstance();

            var controller = Instance.Controller;

            // Reads the controller from the instance, which has to still be linked here, so the
            // unsubscribe follows the same rule as the subscribe.
            if (controller != ParameterController.EXPLORE &&
                controller != ParameterController.GUIDE_PLAYER)
                return;

            _inputAction.started -= OnButtonPressed;
            _inputAction.Disable();
        }

        public override void OnChangeStateRequest()
        {
            // does nothing as this component only generates user values and does not need to update anything in this scene
        }

        public override void AddFieldsToJson(JObject json)
        {
            base.AddFieldsToJson(json);

            // generates from user values
            json["generatesUserValues"] = true;

            foreach (string enumValue in ParameterEnumValues.DEFAULT_BOOLEAN_VALUES)
                AddEnumValueToJson(json, enumValue);
        }
        #endregion

        #region Private Methods
        private void OnButtonPressed(InputAction.CallbackContext context)
        {
            // Toggles against the current value, so two presses bring the setting back to where it
            // began.
            bool newValue = !Instance.currentValue;
            int actorNumber = Instance.ControllerActorNumber;

            var booleanValue = BooleanValue.Current(newValue, ChangeType.USER_VALUE, actorNumber);
            Instance.SetValue(booleanValue);
        }

        /// <summary>
        /// Editor menu entry that runs the press path with an empty callback context, which the
        /// handler never reads.
        /// </summary>
        [ContextMenu("SetButtonPressed")]
        private void SetButtonPressed() => OnButtonPressed(default(InputAction.CallbackContext));
        #endregion
    }
}
