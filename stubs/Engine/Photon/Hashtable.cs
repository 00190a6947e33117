// Stand-in for ExitGames.Client.Photon's Hashtable, EventData and SendOptions (Photon's client library).
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        /// <summary>As Photon's: a missing key reads as null.</summary>
        public new object this[object key]
        {
            get => TryGetValue(key, out object value) ? value : null;
            set => base[key] = value;
        }

        public override string ToString()
        {
            var parts = new List<string>();
            foreach (KeyValuePair<object, object> pair in this)
            {
                parts.Add($"({pair.Key.GetType().Name}){pair.Key}=({pair.Value?.GetType().Name}){pair.Value}");
            }

            return "{" + string.Join(", ", parts) + "}";
        }
    }

    public class EventData
    {
        public byte Code;
        public int Sender;
        public object CustomData;

        public override string ToString() => $"Event {Code} from {Sender}";
    }

    public struct SendOptions
    {
        /// <summary>Every message on the relay is reliable.</summary>
        public static readonly SendOptions SendReliable = new SendOptions();
    }
}
