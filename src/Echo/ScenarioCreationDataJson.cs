/*
 * Serializable pair of a scenario identifier and its creation content string.
 */
using System;

namespace Echo {
    [Serializable]
    public struct ScenarioCreationDataJson {
        public string scenarioIdentifier;
        public string scenarioContent;
    }
}
