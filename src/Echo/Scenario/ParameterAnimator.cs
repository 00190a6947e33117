using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// Drives an animator from a string value naming an animator parameter, or "None" to reset.
    /// </summary>
    public class ParameterAnimator : ParameterComponent<StringInstance>
    {
        [Header("Graphic Values")]
        [SerializeField]
        private Animator _animator;
        private float _animatorSpeed;

        private readonly HashSet<AnimatorControllerParameter> _enabledBoolParameters = new HashSet<AnimatorControllerParameter>();
        private readonly Dictionary<string, int> _nameToIdMap = new Dictionary<string, int>();

        private void Awake()
        {
            // Original speed kept so Continue can restore it after Pause sets it to 0.
            _animatorSpeed = _animator.speed;

            foreach (var animatorParameter in _animator.parameters)
            {
                // Add throws on duplicate names, so animator parameter names must be unique.
                _nameToIdMap.Add(animatorParameter.name, Animator.StringToHash(animatorParameter.name));
            }
        }

        private void OnValidate()
        {
            if (_animator == null)
            {
                return;
            }

            if (_animator.parameters.Length == 0)
            {
                return;
            }

            var hasTrigger = _animator.parameters.Any(parameter => parameter.type == AnimatorControllerParameterType.Trigger);

            // A trigger may need the same name set twice in a row, which only works with duplicate
            // value assignment.
            if (hasTrigger && !Instance.AcceptsDuplicateValueAssignment)
            {
                Debug.LogWarning("The animator has trigger parameters. It should accept duplicate value assignment.");
            }
        }

        public override void OnChangeStateRequest()
        {
            UpdateAnimation();
        }

        public override void AddFieldsToJson(JObject json)
        {
            base.AddFieldsToJson(json);

            // "None" is listed first so guides can reset all bools.
            AddEnumValueToJson(json, "None");

            foreach (var parameter in _animator.parameters)
            {
                AddEnumValueToJson(json, parameter.name);
            }
        }

        private void UpdateAnimation()
        {
            var name = Instance.currentValue;

            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            if (ParameterEnumValues.IsNoneString(name))
            {
                ResetAndClearEnabledBoolParameters();
                return;
            }

            var animatorParameter = GetAnimatorControllerParameterUsingCurrentValue();
            if (animatorParameter == null)
            {
                Debug.LogWarning($"[Parameter] {name} not found in parameter animator {Instance.Title}");
                return;
            }

            var id = _nameToIdMap[name];
            var animatorParameterType = animatorParameter.type;

            switch (animatorParameterType)
            {
                case AnimatorControllerParameterType.Bool:
                    // Bools are only ever set true here; they go back to false only through
                    // "None".
                    _animator.SetBool(id, true);
                    _enabledBoolParameters.Add(animatorParameter);
                    return;
                // Float and Int parameters are ignored.
                case AnimatorControllerParameterType.Trigger:
                    _animator.SetTrigger(id);
                    return;
            }
        }

        private void ResetAndClearEnabledBoolParameters()
        {
            foreach (var animatorParameter in _enabledBoolParameters)
            {
                _animator.SetBool(animatorParameter.name, false);
            }
            _enabledBoolParameters.Clear();
        }

        private AnimatorControllerParameter GetAnimatorControllerParameterUsingCurrentValue()
        {
            var value = Instance.currentValue;

            foreach (var parameter in _animator.parameters)
            {
                if (parameter.name == value)
                {
                    return parameter;
                }
            }

            return null;
        }

        public override void OnPause()
        {
            _animator.speed = 0f;
        }

        public override void OnStop()
        {
            // Disabled rather than paused; Continue only restores speed and does not enable it
            // again.
            _animator.enabled = false;
        }

        public override void OnContinue()
        {
            _animator.speed = _animatorSpeed;
        }
    }
}
