// Stand-in for UnityEngine.WWWForm (Unity): the project posts only empty forms, so a form has no body, only its content type.
using System.Collections.Generic;

namespace UnityEngine
{
    public class WWWForm
    {
        public Dictionary<string, string> headers => new Dictionary<string, string> { ["Content-Type"] = "application/x-www-form-urlencoded" };
    }
}
