using System;

namespace Echo.Shared
{
    /// <summary>
    /// A fixed ring of values: each stored update overwrites the oldest slot.
    /// </summary>
    public class OverwriteArray<T>
    {
        /// <summary>
        /// Gets the stored values and the new one; returning true rejects the new value.
        /// </summary>
        public Func<T[], T, bool> condition;

        private readonly T[] _values;
        private int _oldestIndex;

        public OverwriteArray(int count, T initialValue)
        {
            _values = new T[count];

            for (int i = 0; i < count; i++)
            {
                _values[i] = initialValue;
            }
        }

        /// <summary>
        /// The oldest stored value.
        /// </summary>
        public T First => _values[_oldestIndex];

        public void Update(T value)
        {
            if (condition != null && condition(_values, value))
            {
                return;
            }

            _values[_oldestIndex] = value;
            _oldestIndex = (_oldestIndex + 1) % _values.Length;
        }
    }
}
