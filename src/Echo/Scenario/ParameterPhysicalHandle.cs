using System;
using Newtonsoft.Json.Linq;
using Echo.Scenario.InputProviders;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// String setting that reports which end a handle has reached; the allowed values are the
    /// HandleState names.
    /// </summary>
    public class ParameterPhysicalHandle : ParameterComponent<PhysicalHandleInstance>
    {
        [Header("Graphic Values")]
        [SerializeField] private HandleInputProvider _handle;
        
        #region Unity Methods
        /// <summary>
        /// Only the min and max end events are heard, so moving between the ends sends no value.
        /// </summary>
        private void OnEnable()
        {
            _handle.onMinEvent.AddListener(OnHandleAtMin);
            _handle.onMaxEvent.AddListener(OnHandleAtMax);
        }

        private void OnDisable()
        {
            _handle.onMinEvent.RemoveListener(OnHandleAtMin);
            _handle.onMaxEvent.RemoveListener(OnHandleAtMax);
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

            // get all enum values in string form
            foreach (string enumValue in Enum.GetNames(typeof(HandleState))) 
                AddEnumValueToJson(json, enumValue);
        }

        public override void OnLinkedToInstance(ParameterController controller)
        {
            base.OnLinkedToInstance(controller);
            Instance.ManuallyChanged += SetHandleStateManually;
        }

        public override void OnBeforeUnlinkFromInstance()
        {
            base.OnBeforeUnlinkFromInstance();
            Instance.ManuallyChanged -= SetHandleStateManually;
        }
        #endregion

        #region Private Methods
        private void SetHandleStateManually(string newValue)
        {
            // Skips a value that is already current so provider events are not echoed back, and
            // does nothing while the current value is still empty.
            if (Instance.currentValue == newValue || Instance.currentValue == string.Empty)
                return;

            // Only "AtMin" and "AtMax" are applied; other HandleState names are listed in the JSON
            // but are ignored here.
            switch (newValue)
            {
                case "AtMin":
                    _handle.OverrideState(HandleState.AtMin);
                    break;

                case "AtMax":
                    _handle.OverrideState(HandleState.AtMax);
                    break;
            }
        }

        private void OnHandleAtMax()
        {
            int actorNumber = Instance.ControllerActorNumber;
            var userValue = StringValue.User("AtMax", actorNumber);
            Instance.SetValue(userValue);
        }

        private void OnHandleAtMin()
        {
            int actorNumber = Instance.ControllerActorNumber;
            var userValue = StringValue.User("AtMin", actorNumber);
            Instance.SetValue(userValue);
        }

        [ContextMenu("SetHandleAtMax")]
        private void SetHandleAtMax()
        {
            SetHandleStateManually("AtMax");
            OnHandleAtMax();
        }

        [ContextMenu("SetHandleAtMin")]
        private void SetHandleAtMin()
        {
            SetHandleStateManually("AtMin");
            OnHandleAtMin();
        }
        #endregion
    }
}
