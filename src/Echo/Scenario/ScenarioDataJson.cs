/*
 * Serializable scenario record: its identifiers, last-updated text, a published flag and the
 * content as a string.
 */
using System;

using UnityEngine;

namespace Echo.Scenario {

    [Serializable]
    public struct ScenarioDataJson {
        public string scenarioIdentifier;
        public string modelIdentifier;
        public string lastUpdated;
        public bool published;
        public string scenarioContent;
    }
}
