/*
 * Bundles what is needed to load a scenario: its title, intro text, model identifier, and whether
 * it plays as a group or per individual.
 */
using UnityEngine;
using Photon.Realtime;
using Photon.Pun;
using Newtonsoft.Json.Linq;
using Photon.Utilities;
using Photon.Pun.StructWrapping;
using Echo.Scenario;

namespace Echo.Networking {
    public struct ScenarioLoadInfo {
        public string scenarioTitle;
        public string scenarioIntroText;
        public string modelIdentifier;
        public Echo.Scenario.ScenarioPlayMode playMode;
    }
}
