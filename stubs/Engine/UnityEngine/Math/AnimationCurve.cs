// Stand-in for UnityEngine.AnimationCurve and Keyframe (Unity): Hermite curve through keys, clamped outside them.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        private float _time;
        private float _value;
        private float _inTangent;
        private float _outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            _time = time;
            _value = value;
            _inTangent = inTangent;
            _outTangent = outTangent;
        }

        public float time { get => _time; set => _time = value; }
        public float value { get => _value; set => _value = value; }
        public float inTangent { get => _inTangent; set => _inTangent = value; }
        public float outTangent { get => _outTangent; set => _outTangent = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] _keys = new Keyframe[0];

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get => (Keyframe[])_keys.Clone();
            set
            {
                _keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(_keys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length => _keys.Length;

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
