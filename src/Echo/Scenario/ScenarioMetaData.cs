/*
 * Serializable scenario metadata: title, description, intro text and spectator location.
 */
using System;

namespace Echo.Scenario {

    [Serializable]
    public struct ScenarioMetaData {
        public string title;
        public string description;
        public string introText;
        public string spectatorLocation;
    }
}
