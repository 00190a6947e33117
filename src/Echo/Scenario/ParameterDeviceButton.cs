using Echo.Scenario.InputProviders;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// Turns device button presses, holds and releases into user values.
    /// </summary>
    public class ParameterDeviceButton : ParameterComponent<ButtonInstance>
    {
        [Header("Graphic Values")]
        [SerializeField]
        private DeviceButtonInputProvider _inputProvider;

        public override void OnLinkedToInstance(ParameterController controller)
        {
            base.OnLinkedToInstance(controller);

            // Input is only listened to when explore users or the guide as player control the
            // button.
            if (controller != ParameterController.EXPLORE && controller != ParameterController.GUIDE_PLAYER)
            {
                return;
            }

            _inputProvider.AddPressListener(OnButtonPressed);
            _inputProvider.AddHoldListener(OnButtonHeld);
            _inputProvider.AddReleaseListener(OnButtonReleased);
        }

        public override void OnBeforeUnlinkFromInstance()
        {
            base.OnBeforeUnlinkFromInstance();

            // Uses the instance's controller since the one passed at link time is not kept here;
            // if it changed in between, listeners may stay attached.
            var controller = Instance.Controller;

            if (controller != ParameterController.EXPLORE && controller != ParameterController.GUIDE_PLAYER)
            {
                return;
            }

            _inputProvider.RemovePressListener(OnButtonPressed);
            _inputProvider.RemoveHoldListener(OnButtonHeld);
            _inputProvider.RemoveReleaseListener(OnButtonReleased);
        }

        public override void OnChangeStateRequest()
        { }

        public override void AddFieldsToJson(JObject json)
        {
            base.AddFieldsToJson(json);

            json["generatesUserValues"] = true;

            // These strings must match the ones sent by the handlers below.
            string[] buttonValues = { "Released", "Held", "Pressed" };

            foreach (var value in buttonValues)
            {
                AddEnumValueToJson(json, value);
            }
        }

        private void OnButtonPressed()
        {
            var actorNumber = Instance.ControllerActorNumber;
            var pressValue = ButtonValue.User("Pressed", actorNumber);

            Instance.SetValue(pressValue, true);
        }

        private void OnButtonHeld()
        {
            var actorNumber = Instance.ControllerActorNumber;
            var heldValue = ButtonValue.User("Held", actorNumber);

            Instance.SetValue(heldValue, true);
        }

        private void OnButtonReleased()
        {
            var actorNumber = Instance.ControllerActorNumber;
            var releasedValue = ButtonValue.User("Released", actorNumber);

            Instance.SetValue(releasedValue, true);
        }

        [ContextMenu("SetButtonPressed")]
        private void SetButtonPressed()
        {
            OnButtonPressed();
        }

        [ContextMenu("SetButtonHold")]
        private void SetButtonHold()
        {
            OnButtonHeld();
        }

        [ContextMenu("SetButtonReleased")]
        private void SetButtonReleased()
        {
            OnButtonReleased();
        }
    }
}
