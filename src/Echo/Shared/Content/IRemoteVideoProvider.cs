/*
 * Contract that turns a video file name into a playable file path.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Shared.Content {
    public interface IRemoteVideoProvider {
        public string GetFilePathOfVideo(string fileName);
    }
}
