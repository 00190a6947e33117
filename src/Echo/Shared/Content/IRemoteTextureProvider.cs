/*
 * Contract that returns a Texture2D for a file name, so callers need not know how the texture is
 * obtained.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

using Newtonsoft.Json.Linq;

namespace Echo.Shared.Content {
    public interface IRemoteTextureProvider {
        public Texture2D GetTexture(string fileName);
    }
}
