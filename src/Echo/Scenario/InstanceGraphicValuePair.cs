using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario
{
    [Serializable]
    public struct InstanceGraphicValuePair
    {
        /// <summary>
        /// Both fields are floats and default to zero in an unset pair.
        /// </summary>
        public float instanceValue; 
        public float graphicValue;
    }

    /// <summary>
    /// Holds one list of value pairs, so a parameter can be mapped in segments.
    /// </summary>
    [Serializable]
    public class InstanceGraphicValueSegment
    {
        public InstanceGraphicValuePair[] values;
    }

    public static class InstanceGraphicValuePairExtensions
    {
        /// <summary>
        /// Looks for two neighbours around the value and returns the graphic value of the nearer
        /// one; a tie goes to the lower one. The pairs must be sorted ascending by instanceValue.
        /// </summary>
        public static float GetClosestGraphicValue(this InstanceGraphicValuePair[] pairs, float instanceValue)
        {
            for (var i = 0; i < pairs.Length; ++i)
            {
                // On the last index there is no right neighbour, so a value beyond the last pair
                // logs a warning and returns 0.
                if (i + 1 == pairs.Length || instanceValue < pairs[i].instanceValue || instanceValue > pairs[i + 1].instanceValue)
                {
                    continue;
                }
                
                var leftDelta = Math.Abs(instanceValue - pairs[i].instanceValue);
                var rightDelta = Math.Abs(instanceValue - pairs[i + 1].instanceValue);
                
                return leftDelta <= rightDelta ? pairs[i].graphicValue : pairs[i + 1].graphicValue;
            }

            Debug.LogWarning($"Failed to find graphic value for instance value {instanceValue}.");
            return 0;
        }
        
        /// <summary>
        /// The inverse lookup, which needs the pairs sorted ascending by graphicValue.
        /// </summary>
        public static float GetClosestInstanceValue(this InstanceGraphicValuePair[] pairs, float graphicValue)
        {
            for (var i = 0; i < pairs.Length; ++i)
            {
                if (i + 1 == pairs.Length || graphicValue < pairs[i].graphicValue || graphicValue > pairs[i + 1].graphicValue)
                {
                    continue;
                }
                
                var leftDelta = Math.Abs(graphicValue - pairs[i].graphicValue);
                var rightDelta = Math.Abs(graphicValue - pairs[i + 1].graphicValue);
                
                return leftDelta <= rightDelta ? pairs[i].instanceValue : pairs[i + 1].instanceValue;
            }

            Debug.LogWarning($"Failed to find instance value for graphic value {graphicValue}.");
            return 0;
        }

        /// <summary>
        /// Steps to the next pair; the last value is returned unchanged so the step stops at the
        /// top end.
        /// </summary>
        public static float GetNextInstanceValue(this InstanceGraphicValuePair[] pairs, float instanceValue)
        {
            // Values are compared with exact float equality, so the value has to be one of the
            // pair values exactly or the lookup fails and returns it unchanged.
            if (instanceValue == pairs[^1].instanceValue)
            {
                return instanceValue;
            }

            for (var i = 0; i < pairs.Length; i++)
            {
                if (pairs[i].instanceValue == instanceValue)
                {
                    return pairs[i + 1].instanceValue;
                }
            }
            
            Debug.LogWarning($"Failed to find next instance value for instance value {instanceValue}.");
            return instanceValue;
        }
        
        /// <summary>
        /// Steps to the previous pair; the first value is returned unchanged so the step stops at
        /// the bottom end.
        /// </summary>
        public static float GetPreviousInstanceValue(this InstanceGraphicValuePair[] pairs, float instanceValue)
        {
            if (instanceValue == pairs[0].instanceValue)
            {
                return instanceValue;
            }

            for (var i = 0; i < pairs.Length; i++)
            {
                if (pairs[i].instanceValue == instanceValue)
                {
                    return pairs[i - 1].instanceValue;
                }
            }

            Debug.LogWarning($"Failed to find previous instance value for instance value {instanceValue}.");
            return instanceValue;
        }
    }
}
