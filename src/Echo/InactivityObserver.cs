/*
 * Watches desktop input and, after a set number of seconds without any, applies the actions of
 * those inactivity relations whose conditions hold; the next input then applies the activity
 * relations. Update owns the timer and the _isInactive flag, and GetDesktopInput decides what
 * counts as input. Both transitions go through the scenario data provider, which is looked up
 * lazily and must allow scenario interaction. Each matching action loads its value into a
 * parameter as a local value.
 */
using Echo.Shared;
using Echo.Scenario;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Echo
{
    public class InactivityObserver : MonoBehaviour
    {
        [Header("Relations On Inactivity")]
        [SerializeField] private RawRelationData[] _inActiveRelations;
        
        [Header("Actions On Activity")]
        [SerializeField] private RawRelationData[] _activeRelations;
        
        [Header("Settings")]
        [SerializeField][InspectorName("Inactive Time Threshold (S)")] private float _inactiveTimeThreshold = 300;

        private float _timeInactive = 0;
        private bool _isInactive;
        private IScenarioDataProvider _dataProvider;

        /// <summary>
        /// Stays true until the first input, so that input only resets the timer and never triggers
        /// the activity relations.
        /// </summary>
        private bool _initialActivity = true;

        private void Update()
        {
            if (GetDesktopInput())
            {
                if (!_initialActivity)
                {
                    if (_isInactive)
                        OnBecameActive();
                }
                
                if (_initialActivity)
                    _initialActivity = false;

                ResetActivity();
            }
            
            // Time is added after this check, so the transition fires on the frame after the
            // threshold is passed. With 300 seconds it fires once more than 300 seconds have gone
            // by without input, and only once until input clears the flag.
            if (!_isInactive && _timeInactive > _inactiveTimeThreshold)
            {
                _isInactive = true;
                OnBecameInactive();
            }

            _timeInactive += Time.deltaTime;
        }

        private void OnBecameInactive()
        {
            if (!InitializeDataProvider())
                return;

            if (!_dataProvider.CanInteractWithScenario())
                return;

            Debug.Log($"Inactivity observer detected inactivity after {_inactiveTimeThreshold} seconds. Evaluating conditional actions.");
            EvaluateRelationData(_inActiveRelations);
        }
        
        private void OnBecameActive()
        {
            if (!InitializeDataProvider())
                return;

            if (!_dataProvider.CanInteractWithScenario())
                return;

            Debug.Log($"Inactivity observer detected activity. Evaluating conditional actions.");
            EvaluateRelationData(_activeRelations);
        }

        private void EvaluateRelationData(RawRelationData[] relations)
        {
            // Every relation is checked, so several can fire, and their actions apply in array
            // order.
            foreach (RawRelationData relation in relations)
            {
                if (relation.EvaluateConditions(_dataProvider))
                {
                    foreach (var action in relation.actions)
                    {
                        // The stored action value is converted to its parameter data type before
                        // it is loaded.
                        JValue actionValue = JValueUtility.ParseToParameterDataType(action.newValue);
                        LoadActionValue(action.parameter, actionValue);
                    }
                }
            }
        }

        private void LoadActionValue(ParameterInfo info, JValue value)
        {
            ParameterInstance parameter = _dataProvider.GetParameter(info.interactableIdentifier, info.parameterTitle);
            
            if (parameter == null)
            {
                // A missing parameter skips only this action; the remaining actions still run.
                Debug.LogError("Failed to load condition action from inactivity observer. Parameter not found. Make sure it is part of the scenario.");
                return;
            }
            
            Debug.Log($"Loading local value {value} for {info.parameterTitle} of interactable {info.interactableIdentifier}.");
            parameter.LoadValue(value, ChangeType.LOCAL_VALUE);
        }

        private bool InitializeDataProvider()
        {
            // The provider is cached after the first successful lookup.
            if (_dataProvider != null)
                return true;

            _dataProvider = TaggedGameObjects.Provider.GetComponent<IScenarioDataProvider>(true);

            if (_dataProvider == null)
                return false;

            ResetActivity();
            return false;
        }

        private void ResetActivity()
        {
            _timeInactive = 0f;
            _isInactive = false;
        }
        
        private bool GetDesktopInput()
        {
            foreach (var key in Keyboard.current.allKeys)
            {
                // Held keys count on every frame, while mouse buttons below count only on the
                // frame they are pressed. Mouse movement alone does not count.
                if (key.isPressed)
                    return true;
            }

            if (Joystick.current != null)
            {
                foreach (var button in Joystick.current.allControls)
                {
                    // Any joystick control away from zero, such as a deflected stick, counts as
                    // input.
                    if (button.magnitude > 0)
                        return true;
                }
            }

            Mouse mouse = Mouse.current;
            if (mouse.rightButton.wasPressedThisFrame || mouse.leftButton.wasPressedThisFrame || mouse.middleButton.wasPressedThisFrame)
                return true;

            return false;
        }
    }
}
