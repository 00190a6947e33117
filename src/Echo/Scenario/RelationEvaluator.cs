using System.Collections.Generic;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// Base for evaluators that fire or reset relation actions on the given scenario instances
    /// after parameter changes.
    /// </summary>
    public abstract class RelationEvaluator
    {
        protected readonly List<InteractableInstance> _interactableInstances;

        public RelationEvaluator(List<InteractableInstance> interactableInstances)
        {
            _interactableInstances = interactableInstances;
        }

        public abstract void EvaluateConditionsForParameters(ICollection<ParameterInfo> parameters,
            RelationData[] relations);

        public abstract void EvaluateChangeCancelation(ChangeCancelationInfo change, RelationData[] relations);
    }

    /// <summary>
    /// Evaluator for explore mode; every triggered action runs as a user condition trigger with
    /// this evaluator's owner actor.
    /// </summary>
    public class ExploreRelationEvaluator : RelationEvaluator
    {
        private readonly int _ownerActorNumber;
        private readonly List<RelationData> _relationsThatAreTrue = new List<RelationData>();
        private readonly List<RelationData> _relationsThatAreFalse = new List<RelationData>();

        public ExploreRelationEvaluator(List<InteractableInstance> interactableInstances, int ownerActorNumber) :
            base(interactableInstances)
        {
            _ownerActorNumber = ownerActorNumber;
        }

        /// <summary>
        /// Order matters: relations are sorted into true and false first, true ones fire, and false
        /// ones reset. The lists are cleared afterwards so the next call starts empty.
        /// </summary>
        public override void EvaluateConditionsForParameters(
            ICollection<ParameterInfo> parameters,
            RelationData[] relations
        )
        {
            if (relations.Length == 0)
            {
                return;
            }

            EvaluateConditions(relations);
            TriggerConditionActionData(parameters);
            ResetParametersThatWouldBeChanged(parameters);

            _relationsThatAreTrue.Clear();
            _relationsThatAreFalse.Clear();
        }


        /// <summary>
        /// Cancels running actions from relations touched by the cancelled parameter, but only
        /// where CanCancelActionInRelation allows it.
        /// </summary>
        public override void EvaluateChangeCancelation(
            ChangeCancelationInfo change,
            RelationData[] relations
        )
        {
            if (relations.Length == 0)
            {
                return;
            }

            List<RelationData> relationsToEvaluate = new List<RelationData>();
            ParameterInfo parameter = new ParameterInfo(change);
            ScenarioUtility.AddRelationsToEvaluate(relations, parameter, relationsToEvaluate);

            foreach (RelationData relation in relationsToEvaluate)
            {
                if (ScenarioUtility.CanCancelActionInRelation(relation, change))
                {
                    foreach (ConditionActionData actionData in relation.actions)
                    {
                        if (!InteractableUtility.GetInteractableInstanceUsingData(
                                actionData,
                                _interactableInstances,
                                out InteractableInstance instance))
                        {
                            Debug.LogWarning(
                                $"[Scenario] Could not find interactable instance with identifier " +
                                $"{actionData.interactableIdentifier}. " +
                                $"Make sure the interactable is in the scenario."
                            );
                            // A missing instance skips only this action; the remaining actions
                            // still get cancelled.
                            continue;
                        }

                        instance.CancelParameterValueUpdate(actionData);
                    }
                }
            }
        }

        /// <summary>
        /// Appends to the shared lists, which the public entry points clear after each pass.
        /// </summary>
        private void EvaluateConditions(RelationData[] relations)
        {
            foreach (RelationData relation in relations)
            {
                if (RelationUtility.EvaluateCondition(relation, _interactableInstances))
                {
                    _relationsThatAreTrue.Add(relation);
                }
                else
                {
                    _relationsThatAreFalse.Add(relation);
                }
            }
        }

        /// <summary>
        /// Only relations with a condition on one of the changed parameters fire, so unrelated true
        /// relations are not retriggered.
        /// </summary>
        private void TriggerConditionActionData(ICollection<ParameterInfo> parameters)
        {
            for (int i = 0; i < _relationsThatAreTrue.Count; i++)
            {
                RelationData relation = _relationsThatAreTrue[i];
                if (!ScenarioUtility.ContainsConditionForParameters(relation, parameters))
                {
                    continue;
                }

                for (int j = 0; j < relation.actions.Count; j++)
                {
                    ConditionActionData actionData = relation.actions[j];

                    if (!InteractableUtility.GetInteractableInstanceUsingData(
                            actionData,
                            _interactableInstances,
                            out InteractableInstance instance))
                    {
                        Debug.LogWarning(
                            $"[Scenario] Could not find interactable instance with identifier " +
                            $"{actionData.interactableIdentifier}. " +
                            $"Make sure the interactable is in the scenario.");
                        continue;
                    }

                    // A relation containing a control signal marks its actions as user actions.
                    bool containsControlSignal = ControlSignal.ContainsControlSignal(relation);
                    ActionLoadContext actionLoadContext = new ActionLoadContext
                    {
                        isUserAction = containsControlSignal,
                        ownerActorNumber = _ownerActorNumber
                    };

                    instance.OnUserConditionTrigger(actionData, actionLoadContext);
                }
            }
        }


        /// <summary>
        /// Actions of relations that are now false and depend on the changed parameters go back to
        /// their default values. Relations are collected first and reset afterwards.
        /// </summary>
        private void ResetParametersThatWouldBeChanged(ICollection<ParameterInfo> parameters)
        {
            List<ParameterInfo> resets = new List<ParameterInfo>();
            for (int i = 0; i < _relationsThatAreFalse.Count; i++)
            {
                RelationData relation = _relationsThatAreFalse[i];
                if (!ScenarioUtility.ContainsConditionForParameters(relation, parameters))
                {
                    continue;
                }

                for (int j = 0; j < relation.actions.Count; j++)
                {
                    resets.Add(new ParameterInfo(relation.actions[j]));
                }
            }

            for (int i = 0; i < resets.Count; i++)
            {
                ParameterInfo reset = resets[i];

                InteractableInstance instance = InteractableUtility.FindInteractableInstance(_interactableInstances,
                    reset.interactableIdentifier);

                if (instance == null)
                {
                    Debug.LogWarning($"[Scenario] Could not find interactable instance with identifier " +
                                     $"{reset.interactableIdentifier}. " +
                                     $"Make sure the interactable is in the scenario.");
                    continue;
                }

                instance.ResetParameterToDefaultValue(reset.parameterTitle);
            }
        }
    }

    /// <summary>
    /// Evaluator for guide mode; how actions fire depends on whether the scenario was loaded
    /// without explores.
    /// </summary>
    public class GuideRelationEvaluator : RelationEvaluator
    {
        private ScenarioLoadContext _loadContext;
        private readonly List<RelationData> _relationsThatAreTrue = new List<RelationData>();
        private readonly List<RelationData> _relationsThatAreFalse = new List<RelationData>();

        public GuideRelationEvaluator(
            ScenarioLoadContext loadContext,
            List<InteractableInstance> interactableInstances
        ) : base(interactableInstances)
        {
            _loadContext = loadContext;
        }

        public override void EvaluateConditionsForParameters(
            ICollection<ParameterInfo> parameters,
            RelationData[] relations
        )
        {
            if (relations.Length == 0)
            {
                return;
            }

            EvaluateConditions(relations);
            TriggerConditionActionData(parameters);
            ResetParametersThatWouldBeChanged(parameters);

            _relationsThatAreTrue.Clear();
            _relationsThatAreFalse.Clear();
        }

        /// <summary>
        /// Same pass as EvaluateConditionsForParameters for a single change, but with no empty
        /// check, and actions are credited to the change's owner actor.
        /// </summary>
        public void EvaluateConditionsForChange(ChangeInfo change, RelationData[] relations)
        {
            ParameterInfo parameter = new ParameterInfo(change);
            ICollection<ParameterInfo> parameters = new List<ParameterInfo> { parameter };

            EvaluateConditions(relations);
            TriggerConditionActionData(parameters, change.ownerActorNumber);
            ResetParametersThatWouldBeChanged(parameters);

            _relationsThatAreTrue.Clear();
            _relationsThatAreFalse.Clear();
        }

        public override void EvaluateChangeCancelation(
            ChangeCancelationInfo change,
            RelationData[] relations
        )
        {
            if (relations.Length == 0)
            {
                return;
            }

            List<RelationData> relationsToEvaluate = new List<RelationData>();
            ParameterInfo parameter = new ParameterInfo(change);
            ScenarioUtility.AddRelationsToEvaluate(relations, parameter, relationsToEvaluate);

            foreach (RelationData relation in relationsToEvaluate)
            {
                if (ScenarioUtility.CanCancelActionInRelation(relation, change))
                {
                    foreach (ConditionActionData actionData in relation.actions)
                    {
                        if (!InteractableUtility.GetInteractableInstanceUsingData(
                                actionData,
                                _interactableInstances,
                                out InteractableInstance instance))
                        {
                            Debug.LogWarning(
                                $"[Scenario] Could not find interactable instance with identifier " +
                                $"{actionData.interactableIdentifier}. " +
                                $"Make sure the interactable is in the scenario."
                            );
                            continue;
                        }

                        instance.CancelParameterValueUpdate(actionData);
                    }
                }
            }
        }

        private void EvaluateConditions(RelationData[] relations)
        {
            foreach (RelationData relation in relations)
            {
                if (RelationUtility.EvaluateCondition(relation, _interactableInstances))
                {
                    _relationsThatAreTrue.Add(relation);
                }
                else
                {
                    _relationsThatAreFalse.Add(relation);
                }
            }
        }

        private void TriggerConditionActionData(ICollection<ParameterInfo> parameters)
        {
            for (int i = 0; i < _relationsThatAreTrue.Count; i++)
            {
                RelationData relation = _relationsThatAreTrue[i];
                if (!ScenarioUtility.ContainsConditionForParameters(relation, parameters))
                {
                    continue;
                }

                bool containsControlSignal = ControlSignal.ContainsControlSignal(relation);
                // Relations with a control signal run only when the scenario is loaded without
                // explores; otherwise they are skipped entirely.
                bool loadedInScenarioScene = _loadContext.IsLoadedWithoutExplores;
                if (containsControlSignal && !loadedInScenarioScene)
                {
                    continue;
                }

                foreach (ConditionActionData actionData in relation.actions)
                {
                    if (!InteractableUtility.GetInteractableInstanceUsingData(
                            actionData,
                            _interactableInstances,
                            out InteractableInstance instance))
                    {
                        Debug.LogWarning(
                            $"[Scenario] Could not find interactable instance with identifier " +
                            $"{actionData.interactableIdentifier}. " +
                            $"Make sure the interactable is in the scenario.");
                        continue;
                    }

                    // Loaded without explores, actions go through the user trigger path; otherwise
                    // they go through the scenario trigger path. Both use owner actor 1.
                    if (loadedInScenarioScene)
                    {
                        ActionLoadContext actionLoadContext = new ActionLoadContext
                        {
                            isUserAction = containsControlSignal,
                            ownerActorNumber = 1
                        };

                        instance.OnUserConditionTrigger(actionData, actionLoadContext);
                    }
                    else
                    {
                        ActionLoadContext actionLoadContext =
                            ActionLoadContext.ScenarioAction(1);
                        instance.OnConditionTrigger(actionData, actionLoadContext);
                    }
                }
            }
        }

        /// <summary>
        /// Same as the overload above, but the owner actor comes from the caller instead of the
        /// fixed value 1.
        /// </summary>
        private void TriggerConditionActionData(ICollection<ParameterInfo> parameters, int ownerActorNumber)
        {
            for (int i = 0; i < _relationsThatAreTrue.Count; i++)
            {
                RelationData relation = _relationsThatAreTrue[i];
                if (!ScenarioUtility.ContainsConditionForParameters(relation, parameters))
                {
                    continue;
                }

                bool containsControlSignal = ControlSignal.ContainsControlSignal(relation);
                bool loadedInScenarioScene = _loadContext.IsLoadedWithoutExplores;
                if (containsControlSignal && !loadedInScenarioScene)
                {
                    continue;
                }

                foreach (ConditionActionData actionData in relation.actions)
                {
                    if (!InteractableUtility.GetInteractableInstanceUsingData(
                            actionData,
                            _interactableInstances,
                            out InteractableInstance instance))
                    {
                        Debug.LogWarning(
                            $"[Scenario] Could not find interactable instance with identifier " +
                            $"{actionData.interactableIdentifier}. " +
                            $"Make sure the interactable is in the scenario.");
                        continue;
                    }


                    if (loadedInScenarioScene)
                    {
                        ActionLoadContext actionLoadContext = new ActionLoadContext
                        {
                            isUserAction = containsControlSignal,
                            ownerActorNumber = ownerActorNumber
                        };

                        instance.OnUserConditionTrigger(actionData, actionLoadContext);
                    }
                    else
                    {
                        ActionLoadContext actionLoadContext = ActionLoadContext.ScenarioAction(ownerActorNumber);
                        instance.OnConditionTrigger(actionData, actionLoadContext);
                    }
                }
            }
        }

        /// <summary>
        /// Same reset rule as in the explore evaluator: actions of false relations tied to the
        /// changed parameters return to their defaults.
        /// </summary>
        private void ResetParametersThatWouldBeChanged(ICollection<ParameterInfo> parameters)
        {
            List<ParameterInfo> resets = new List<ParameterInfo>();
            for (int i = 0; i < _relationsThatAreFalse.Count; i++)
            {
                RelationData relation = _relationsThatAreFalse[i];
                if (!ScenarioUtility.ContainsConditionForParameters(relation, parameters))
                {
                    continue;
                }

                for (int j = 0; j < relation.actions.Count; j++)
                {
                    resets.Add(new ParameterInfo(relation.actions[j]));
                }
            }

            for (int i = 0; i < resets.Count; i++)
            {
                ParameterInfo reset = resets[i];

                InteractableInstance instance = InteractableUtility.FindInteractableInstance(_interactableInstances,
                    reset.interactableIdentifier);

                if (instance == null)
                {
                    Debug.LogWarning($"[Scenario] Could not find interactable instance with identifier " +
                                     $"{reset.interactableIdentifier}. " +
                                     $"Make sure the interactable is in the scenario.");
                    continue;
                }

                instance.ResetParameterToDefaultValue(reset.parameterTitle);
            }
        }
    }
}
