using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario.OutputProviders
{
    /// <summary>
    /// Appends each new value of the watched string parameter to a target string parameter, up to a
    /// character limit.
    /// </summary>
    public class StringParameterAppender : ParameterOutputProvider<StringInstance>
    {
        [Header("Settings")]
        
        [SerializeField] 
        private int _charLimit;
        
        [SerializeField] 
        private ParameterComponent<StringInstance> _target;
        
        protected override void OnInstanceValueChanged(StringInstance instance, ChangeType type)
        {
            var target = _target.Instance;

            // An empty source value clears the target instead of appending, passing on the
            // original change type.
            if (instance.currentValue.Length == 0)
            {
                var resetValue = new JValue(string.Empty);
                target.LoadValue(resetValue, type);
                
                return;
            }

            var fullValue = target.currentValue + instance.currentValue;

            // Appends that would exceed the limit are dropped whole, not truncated; with a limit
            // of 5, "abc" plus "def" leaves "abc".
            if (fullValue.Length > _charLimit)
            {
                return;
            }
                
            var newValue = new JValue(fullValue);
                
            // Appended values are always loaded as user values, whatever change type arrived.
            target.LoadValue(newValue, ChangeType.USER_VALUE);
        }
    }
}
