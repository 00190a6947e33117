/*
 * Duration and target JSON value for a fallback action, with a string form listing both.
 */
using Newtonsoft.Json.Linq;

namespace Echo.Scenario
{
    public struct FallbackActionData
    {
        public float duration;
        public JValue newEndValue;
        
        public override string ToString()
        {
            return string.Format("duration: {0}, newEndValue: {1}", duration, newEndValue);
        }
    }
}
