// Stand-in for UnityEngine.WWWForm (Unity): fields encoded as application/x-www-form-urlencoded.
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            _fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }

        public Dictionary<string, string> headers => new Dictionary<string, string> { ["Content-Type"] = "application/x-www-form-urlencoded" };

        public byte[] data
        {
            get
            {
                var text = new StringBuilder();
                foreach (KeyValuePair<string, string> field in _fields)
                {
                    if (text.Length > 0)
                    {
                        text.Append('&');
                    }

                    text.Append(WebUtility.UrlEncode(field.Key)).Append('=').Append(WebUtility.UrlEncode(field.Value));
                }

                return Encoding.UTF8.GetBytes(text.ToString());
            }
        }
    }
}
