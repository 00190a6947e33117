/*
 * Contract to a running scenario: events raised on evaluation and on reset, the number of the
 * controlling actor, reload requests, and whether interaction is allowed. Parameters are looked
 * up, or compared with a ComparisonOperator against a JValue, by interactable identifier plus
 * parameter title.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Scenario {
    public interface IScenarioDataProvider {
        public event Action<SimulationType> ScenarioEvaluated;
        public event Action ScenarioReset;

        public int GetControllerActorNumber();
        public void RequestReload();
        public bool CanInteractWithScenario();
        public bool CompareToScenarioValue(string interactableIdentifier, string parameterTitle, ComparisonOperator comparison, JValue value);
        public ParameterInstance GetParameter(string interactableIdentifier, string parameterTitle);
    }
}
