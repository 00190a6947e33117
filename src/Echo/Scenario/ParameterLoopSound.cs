using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{

    /// <summary>
    /// Boolean setting that turns looping on the audio source on or off; it neither starts nor
    /// stops playback.
    /// </summary>
    public class ParameterLoopSound : ParameterComponent<BooleanInstance>
    {
        [Header("Graphic Values")]
        [SerializeField] private AudioSource _audioSource;

        #region Overrides
        public override void OnChangeStateRequest()
        {
            bool newState = Instance.currentValue;

            _audioSource.loop = newState;
        }

        public override void AddFieldsToJson(JObject json)
        {
            base.AddFieldsToJson(json);

            foreach (string value in ParameterEnumValues.DEFAULT_BOOLEAN_VALUES)
                AddEnumValueToJson(json, value);
        }
        #endregion

    }

}
