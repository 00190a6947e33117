using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace Echo.Networking
{
    /// <summary>
    /// Groups change strings into batches of at most 50 and hands them out oldest first.
    /// </summary>
    public class ScenarioChangeCache
    {
        private const int MAX_CHANGE_COUNT = 50;

        public bool IsEmpty
        {
            get
            {
                return _buffer.Count == 0 && _changeList.Count == 0;
            }
        }

        private readonly Queue<string[]> _buffer = new();
        private readonly List<string> _changeList = new();

        /// <summary>
        /// A full list is moved to the queue exactly when it reaches 50 items, so no stored batch
        /// is ever larger than that.
        /// </summary>
        public void Add(string change)
        {
            _changeList.Add(change);
            if (_changeList.Count == MAX_CHANGE_COUNT)
            {
                var array = _changeList.ToArray();
                _buffer.Enqueue(array);
                _changeList.Clear();
            }
        }

        public void Clear()
        {
            _buffer.Clear();
            _changeList.Clear();
        }

        /// <summary>
        /// Full batches go out before the partial list. An empty cache returns an empty byte array,
        /// not a JSON array.
        /// </summary>
        public byte[] GetChangeBytes()
        {
            if (_buffer.TryDequeue(out var array))
            {
                var changeString = JsonConvert.SerializeObject(array);
                return Encoding.UTF8.GetBytes(changeString);
            }

            if (_changeList.Count == 0)
            {
                return System.Array.Empty<byte>();
            }

            array = _changeList.ToArray();
            _changeList.Clear();

            var str = JsonConvert.SerializeObject(array);
            return Encoding.UTF8.GetBytes(str);
        }
    }
}
