// Stand-in for Photon's wire protocol (not an API of Photon's): typed JSON frames, length-prefixed, so values arrive as the same .NET types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// A value is null, a bool, a string, or [tag, payload]: b/h/i/l/f/d numbers, B byte[], A typed array,
    /// O object[], H Hashtable, D typed dictionary, v2/v3/q vectors; an enum goes as its underlying integer. Other types throw, as Photon's serializer does.
    /// </summary>
    public static class PhotonWire
    {
        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>
        {
            { "b", typeof(byte) }, { "h", typeof(short) }, { "i", typeof(int) }, { "l", typeof(long) },
            { "f", typeof(float) }, { "d", typeof(double) }, { "s", typeof(string) }, { "z", typeof(bool) },
            { "*", typeof(object) }
        };

        public static byte[] Frame(Hashtable message)
        {
            byte[] json = Encoding.UTF8.GetBytes(Encode(message).ToString(Formatting.None));
            byte[] frame = new byte[json.Length + 4];
            frame[0] = (byte)(json.Length >> 24);
            frame[1] = (byte)(json.Length >> 16);
            frame[2] = (byte)(json.Length >> 8);
            frame[3] = (byte)json.Length;
            Buffer.BlockCopy(json, 0, frame, 4, json.Length);
            return frame;
        }

        /// <summary>The next message of the stream; null when the stream ends.</summary>
        public static Hashtable ReadFrame(Stream stream)
        {
            byte[] header = ReadExactly(stream, 4);
            if (header == null)
            {
                return null;
            }

            int length = header[0] << 24 | header[1] << 16 | header[2] << 8 | header[3];
            byte[] body = ReadExactly(stream, length);
            return body == null ? null : (Hashtable)Decode(JToken.Parse(Encoding.UTF8.GetString(body)));
        }

        /// <summary>A deep copy, as the other end of a connection would receive it.</summary>
        public static Hashtable Copy(Hashtable message) => (Hashtable)Decode(JToken.Parse(Encode(message).ToString(Formatting.None)));

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    return null;
                }

                read += n;
            }

            return buffer;
        }

        private static string Tag(Type type) => _types.FirstOrDefault(p => p.Value == type).Key;

        private static JToken Encode(object value)
        {
            switch (value)
            {
                case null:
                    return JValue.CreateNull();
                case string s:
                    return new JValue(s);
                case bool b:
                    return new JValue(b);
                case Enum _:
                    // Photon writes an enum by its type code, which is that of its underlying integer.
                    return Encode(Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType())));
                case byte[] bytes:
                    return new JArray("B", Convert.ToBase64String(bytes));
                case object[] objects when value.GetType() == typeof(object[]):
                    return new JArray("O", new JArray(objects.Select(Encode)));
                case Hashtable table:
                    return new JArray("H", new JArray(table.Select(p => new JArray(Encode(p.Key), Encode(p.Value)))));
                case Vector2 v:
                    return new JArray("v2", new JArray(v.x, v.y));
                case Vector3 v:
                    return new JArray("v3", new JArray(v.x, v.y, v.z));
                case Quaternion q:
                    return new JArray("q", new JArray(q.x, q.y, q.z, q.w));
                case Array array when Tag(array.GetType().GetElementType()) != null:
                    return new JArray("A", Tag(array.GetType().GetElementType()), new JArray(array.Cast<object>().Select(e => new JValue(e))));
                case IDictionary dictionary when value.GetType().IsGenericType:
                    Type[] args = value.GetType().GetGenericArguments();
                    if (Tag(args[0]) != null && Tag(args[1]) != null)
                    {
                        var pairs = new JArray();
                        foreach (DictionaryEntry entry in dictionary)
                        {
                            pairs.Add(new JArray(Encode(entry.Key), Encode(entry.Value)));
                        }

                        return new JArray("D", Tag(args[0]), Tag(args[1]), pairs);
                    }

                    break;
            }

            // Photon also takes types registered with PhotonPeer.RegisterType. This stub has no
            // registration, so any such type throws here.
            string tag = Tag(value.GetType());
            if (tag == null || tag == "*")
            {
                throw new InvalidOperationException($"Photon cannot serialize a value of type {value.GetType()}.");
            }

            return new JArray(tag, new JValue(value));
        }

        private static object Decode(JToken token)
        {
            if (token.Type == JTokenType.Null)
            {
                return null;
            }

            if (token.Type == JTokenType.String || token.Type == JTokenType.Boolean)
            {
                return ((JValue)token).Value;
            }

            var array = (JArray)token;
            string tag = (string)array[0];
            switch (tag)
            {
                case "B":
                    return Convert.FromBase64String((string)array[1]);
                case "O":
                    return array[1].Select(Decode).ToArray();
                case "H":
                    var table = new Hashtable();
                    foreach (JToken pair in array[1])
                    {
                        table[Decode(pair[0])] = Decode(pair[1]);
                    }

                    return table;
                case "v2":
                    return new Vector2((float)array[1][0], (float)array[1][1]);
                case "v3":
                    return new Vector3((float)array[1][0], (float)array[1][1], (float)array[1][2]);
                case "q":
                    return new Quaternion((float)array[1][0], (float)array[1][1], (float)array[1][2], (float)array[1][3]);
                case "A":
                    Type elementType = _types[(string)array[1]];
                    Array values = Array.CreateInstance(elementType, array[2].Count());
                    int index = 0;
                    foreach (JToken element in array[2])
                    {
                        values.SetValue(element.Type == JTokenType.Null ? null : element.ToObject(elementType), index++);
                    }

                    return values;
                case "D":
                    Type dictionaryType = typeof(Dictionary<,>).MakeGenericType(_types[(string)array[1]], _types[(string)array[2]]);
                    var dictionary = (IDictionary)Activator.CreateInstance(dictionaryType);
                    foreach (JToken pair in array[3])
                    {
                        dictionary[Decode(pair[0])] = Decode(pair[1]);
                    }

                    return dictionary;
                default:
                    return array[1].ToObject(_types[tag]);
            }
        }
    }
}
