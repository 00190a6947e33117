using System;
using System.Collections.Generic;
using System.Linq;
using Echo.Scenario;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Echo.Tests.ScenarioRuntime
{
    /// <summary>
    /// The seed's scenario data as the API lists hold it, and interactables built as a model scene holds them.
    /// </summary>
    internal static class ScenarioScene
    {
        /// <summary>A seed list as the server answers it: each content field as JSON text.</summary>
        public static string ApiList(string list, string contentField)
        {
            var entries = (JArray)Kit.Seed[list];
            foreach (JObject entry in entries)
            {
                entry[contentField] = entry[contentField].ToString(Newtonsoft.Json.Formatting.None);
            }

            return entries.ToString();
        }

        public static InteractableData[] Interactables => ScenarioJsonUtility.GetInteractableListFromJson(ApiList("interactables", "interactableContent"));

        /// <summary>A seed scenario by title; updatesDefault sets every action's updatesDefaultBehaviour.</summary>
        public static ScenarioData Scenario(string title, bool updatesDefault = true)
        {
            ScenarioData scenario = ScenarioJsonUtility.GetScenarioListFromJson(ApiList("scenarios", "scenarioContent"))
                .First(s => s.scenarioContent.meta.title == title);
            foreach (RelationData relation in scenario.scenarioContent.relations)
            {
                for (int i = 0; i < relation.actions.Count; i++)
                {
                    ConditionActionData action = relation.actions[i];
                    action.updatesDefaultBehaviour = updatesDefault;
                    relation.actions[i] = action;
                }
            }

            return scenario;
        }

        /// <summary>Each seed interactable in the scene, one bare parameter component of the setting's data type per child.</summary>
        public static InteractableComponent[] BuildSeedInteractables()
        {
            Type[] byDataType = { typeof(FloatInstance), typeof(IntegerInstance), typeof(BooleanInstance), typeof(StringInstance) };
            return Interactables.Select(data => Kit.Interactable(data.interactableIdentifier, data.interactableContent.title, data.interactableContent.parameters
                .Select(p => (p.title, typeof(ParameterComponentComposite<>).MakeGenericType(byDataType[(int)p.fields["dataType"]]))).ToArray())).ToArray();
        }

        /// <summary>The started Guide's player with the seed interactables in the scene, the scenario loaded and started.</summary>
        public static ScenarioPlayer Play(ScenarioData scenario, int players = 2)
        {
            BuildSeedInteractables();
            ScenarioPlayer player = EchoGuide.scenarioPlaying;
            player.CurrentPlayMode = ScenarioPlayMode.GROUP;
            player.Initialize(scenario, Interactables, players);
            player.SetLinkedScenarioInstance(0);
            player.LoadScenario();
            player.StartScenario();
            return player;
        }

        public static ParameterInstance Setting(this ScenarioPlayer player, string interactable, string setting) =>
            player.ScenarioInteractableComponents.Concat(player.loadedInteractableComponents)
                .First(c => c.Instance.InteractableIdentifier == interactable).Instance.GetParameter(setting);

        /// <summary>A participant's change of a setting, as the Guide receives it.</summary>
        public static ChangeInfo UserValue(string interactable, string setting, JToken value, int actor = 2) =>
            Change(interactable, setting, ChangeType.USER_VALUE, value, actor: actor);

        /// <summary>A change of a setting's field as it travels between the apps.</summary>
        public static ChangeInfo Change(string interactable, string setting, ChangeType type, JToken value,
            string field = ParameterInstance.CURRENT_VALUE_FIELD_NAME, int actor = 1) => new ChangeInfo
        {
            interactableIdentifier = interactable, parameterTitle = setting, fieldName = field, changeType = type, value = value, ownerActorNumber = actor
        };

        /// <summary>A relation's action on a setting, as the Guide sends it to the participants.</summary>
        public static ChangeInfo ActionChange(ChangeType type, ConditionActionData action) =>
            Change(action.interactableIdentifier, action.parameterTitle, type, JObject.FromObject(action));

        public static ConditionActionData Action(string interactable, string setting, JValue value, float duration, float speed = 1,
            bool updatesDefault = false, float fallbackDuration = 1) => new ConditionActionData
        {
            interactableIdentifier = interactable, parameterTitle = setting, newEndValue = value, duration = duration, speed = speed,
            updatesDefaultBehaviour = updatesDefault, fallbackDuration = fallbackDuration
        };

        /// <summary>
        /// A participant's side of the built interactables, wired as the explore's synchronizer wires them: linked for the
        /// participant, user values evaluated against the user relations, cancellations passed back.
        /// </summary>
        public static List<InteractableInstance> Explore(int actor, RelationData[] relations, params InteractableComponent[] components)
        {
            // The scene has had its first frame when the participant's scenario links it.
            Engine.Tick();
            List<InteractableInstance> instances = components.Select(InteractableInstance.FromComponent).ToList();
            var evaluator = new ExploreRelationEvaluator(instances, actor);
            foreach (InteractableInstance instance in instances)
            {
                instance.Link(ParameterController.EXPLORE);
                instance.InitializeParametersForExplore(actor);
                instance.ParameterChanged += change =>
                {
                    if ((ChangeType)(int)change["changeType"] == ChangeType.USER_VALUE)
                    {
                        evaluator.EvaluateConditionsForParameters(new List<ParameterInfo> { new ParameterInfo(change) }, relations);
                    }
                };
                instance.ParameterCanceledFieldChange += info => evaluator.EvaluateChangeCancelation(info.ToObject<ChangeCancelationInfo>(), relations);
            }

            return instances;
        }

        /// <summary>Ticks the player loop, updating the participant's instances each frame as the synchronizer does.</summary>
        public static void Run(this List<InteractableInstance> instances, float seconds)
        {
            for (int frame = 0; frame < Mathf.RoundToInt(seconds * 60); frame++)
            {
                Engine.Tick();
                instances.ForEach(instance => instance.Update());
            }
        }

        public static ParameterInstance Setting(this List<InteractableInstance> instances, string interactable, string setting) =>
            instances.First(i => i.InteractableIdentifier == interactable).GetParameter(setting);

        /// <summary>What the Guide sends a participant for a setting as it loads and starts the scenario: its default, then its start.</summary>
        public static void Started(this InteractableInstance instance, string setting, JValue value)
        {
            instance.OnParameterUpdateReceivedForExplore(Change(instance.InteractableIdentifier, setting, ChangeType.INITIALIZATION_VALUE, value,
                ParameterInstance.DEFAULT_VALUE_FIELD_NAME));
            instance.OnParameterUpdateReceivedForExplore(Change(instance.InteractableIdentifier, setting, ChangeType.SCENARIO_ACTION, JObject.FromObject(
                new ScenarioActionData { interactableIdentifier = instance.InteractableIdentifier, parameterTitle = setting, startValue = value, endValue = value })));
        }

        public static float Float(this ParameterInstance setting) => setting.GetCurrentJValue().Value<float>();
    }
}
