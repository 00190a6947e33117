// Stand-in for UnityEngine.AnimationCurve and Keyframe (Unity): Hermite curve through keys, clamped outside them.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        [SerializeField] private float _time;
        [SerializeField] private float _value;
        [SerializeField] private float _inTangent;
        [SerializeField] private float _outTangent;

        internal float time => _time;
        internal float value => _value;
        internal float inTangent => _inTangent;
        internal float outTangent => _outTangent;
    }

    [Serializable]
    public class AnimationCurve
    {
        // The keys as the asset holds them, in time order.
        [SerializeField] private Keyframe[] _keys = new Keyframe[0];

        public float Evaluate(float time)
        {
            if (_keys.Length == 0)
            {
                return 0f;
            }
            if (time <= _keys[0].time)
            {
                return _keys[0].value;
            }
            int next = 1;
            while (next < _keys.Length && _keys[next].time < time)
            {
                next++;
            }
            if (next == _keys.Length)
            {
                return _keys[next - 1].value;
            }
            Keyframe from = _keys[next - 1], to = _keys[next];
            float span = to.time - from.time;
            if (float.IsInfinity(from.outTangent) || float.IsInfinity(to.inTangent))
            {
                return from.value;
            }
            // Cubic Hermite with the tangents as slopes; flat (0) tangents give an ease in and out.
            float t = (time - from.time) / span, t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * from.value + (t3 - 2f * t2 + t) * span * from.outTangent
                + (-2f * t3 + 3f * t2) * to.value + (t3 - t2) * span * to.inTangent;
        }
    }
}
