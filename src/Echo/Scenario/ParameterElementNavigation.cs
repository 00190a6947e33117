using System;
using Newtonsoft.Json.Linq;
using Echo.Scenario.InputProviders;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// String setting whose value is the title of the selected element, or "None" when nothing is
    /// selected.
    /// </summary>
    public class ParameterElementNavigation : ParameterComponent<ElementNavigationInstance>
    {
        [Header("Graphic Values")]
        [SerializeField] private Element[] _elements;
        [SerializeField] private ElementNavigationInputProvider _inputProvider;
        
        #region Unity Methods
        /// <summary>
        /// Subscriptions follow enable and disable, so a disabled component sends no values even
        /// while it is still linked.
        /// </summary>
        void OnEnable()
        {
            _inputProvider.Resetting += OnNavigate;
            _inputProvider.NavigatingUp += OnNavigate;
            _inputProvider.NavigatingDown += OnNavigate;
            _inputProvider.NavigatingLeft += OnNavigate;
            _inputProvider.NavigatingRight += OnNavigate;
        }

        void OnDisable()
        {
            _inputProvider.Resetting -= OnNavigate;
            _inputProvider.NavigatingUp -= OnNavigate;
            _inputProvider.NavigatingDown -= OnNavigate;
            _inputProvider.NavigatingLeft -= OnNavigate;
            _inputProvider.NavigatingRight -= OnNavigate;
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

            // none
            AddEnumValueToJson(json, "None");

            // Allowed values are "None" followed by each element title, in inspector order; a
            // duplicate title would resolve to the first element with it.
            foreach (var element in _elements)
                AddEnumValueToJson(json, element.title);
        }

        public override void OnLinkedToInstance(ParameterController controller)
        {
            base.OnLinkedToInstance(controller);
            Instance.ManuallyChanged += SetNavigationManually;
        }

        public override void OnBeforeUnlinkFromInstance()
        {
            base.OnBeforeUnlinkFromInstance();
            Instance.ManuallyChanged -= SetNavigationManually;
        }
        #endregion

        #region Private Methods
        private void SetNavigationManually(string newValue)
        {
            // Skips a value that is already current so input provider events are not echoed back,
            // and does nothing while the current value is still empty.
            if (Instance.currentValue == newValue || Instance.currentValue == string.Empty)
                return;

            // A none value clears the provider selection instead of looking up an element.
            if (ParameterEnumValues.IsNoneString(newValue))
            {
                _inputProvider.OverrideState(null);
                return;
            }

            if (!TryGetElement(newValue, out Element element))
            {
                Debug.LogWarning($"Failed to find element with title {newValue} in {name}");
                return;
            }

            _inputProvider.OverrideState(element.gameObject);
        }

        private bool TryGetElement(string value, out Element element)
        {
            foreach (var e in _elements)
            {
                if (e.title == value)
                {
                    element = e;
                    return true;
                }
            }

            // Returns a default element on failure; callers must check the result before using it.
            element = new Element();
            return false;
        }
        
        private bool TryGetElement(GameObject value, out Element element)
        {
            foreach (var e in _elements)
            {
                if (e.gameObject == value)
                {
                    element = e;
                    return true;
                }
            }

            element = new Element();
            return false;
        }

        /// <summary>
        /// A null selection is sent as "None"; an object that is not listed is logged and dropped,
        /// so the setting keeps its old value.
        /// </summary>
        private void OnNavigate(GameObject newSelectedGameObject)
        {
            int actorNumber = Instance.ControllerActorNumber;
            
            // update with none if game object is null
            if (newSelectedGameObject == null)
            {
                var noneValue = StringValue.User("None", actorNumber);
                Instance.SetValue(noneValue);
                return;
            }

            if (!TryGetElement(newSelectedGameObject, out Element element))
            {
                Debug.LogWarning($"Failed to find element with game object {newSelectedGameObject} in {name}");
                return;
            }

            var userValue = StringValue.User(element.title, actorNumber);
            Instance.SetValue(userValue);
        }
        #endregion

        [Serializable]
        private struct Element
        {
            public string title;
            public GameObject gameObject;
        }
    }
}
