using UnityEngine;
using System;
using System.Collections.Generic;

namespace Echo.Scenario
{
    /// <summary>
    /// Lookup and filtering helpers that match interactables by InteractableIdentifier.
    /// </summary>
    public static class InteractableUtility
    {
        public static void LoadInteractableComponents(List<InteractableComponent> interactableComponents)
        {
            // Only objects tagged "Interactable" that also have an InteractableComponent are
            // collected. Results are appended, so existing entries are kept.
            GameObject[] gameObjectsWithComponent = GameObject.FindGameObjectsWithTag("Interactable");
            foreach (GameObject gameObject in gameObjectsWithComponent)
            {
                InteractableComponent interactableComponent = gameObject.GetComponent<InteractableComponent>();
                if (interactableComponent != null)
                {
                    interactableComponents.Add(interactableComponent);
                }
            }
        }

        /// <summary>
        /// Initializes a list of instances that can be used by a specific scenario.
        /// Instances are filtered from the inputted list of all instances, using the input scenario data.
        /// If there are no entries in the scenario data, no instances are added.
        /// </summary>
        public static void InitializeScenarioInteractableList(
            ScenarioData scenarioData,
            List<InteractableInstance> allInstances,
            List<InteractableInstance> scenarioInstances
        )
        {
            bool IsScenarioInteractable(InteractableInstance interactableInstance)
            {
                for (int i = 0; i < scenarioData.scenarioContent.interactables.Count; i++)
                {
                    if (scenarioData.scenarioContent.interactables[i].interactableIdentifier ==
                        interactableInstance.InteractableIdentifier)
                    {
                        return true;
                    }
                }

                return false;
            }

            // An empty scenario interactable list adds nothing and does not mean "all instances".
            if (scenarioData.scenarioContent.interactables.Count == 0)
            {
                return;
            }

            foreach (InteractableInstance interactableInstance in allInstances)
            {
                if (IsScenarioInteractable(interactableInstance))
                {
                    scenarioInstances.Add(interactableInstance);
                }
            }
        }

        public static void FindInteractableComponents(List<InteractableComponent> interactableComponents)
        {
            GameObject[] gameObjectsWithComponent = GameObject.FindGameObjectsWithTag("Interactable");
            foreach (GameObject gameObject in gameObjectsWithComponent)
            {
                InteractableComponent interactableComponent = gameObject.GetComponent<InteractableComponent>();
                if (interactableComponent != null)
                {
                    interactableComponents.Add(interactableComponent);
                }
            }
        }

        /// <summary>
        /// Initializes a list of instances that can be used by a specific scenario.
        /// Instances are filtered from the inputted list of all instances, using the input scenario data.
        /// If there are no entries in the scenario data, no instances are added.
        /// </summary>
        public static void InitializeScenarioInteractableList(
            ScenarioData scenarioData,
            List<InteractableComponent> allInteractables,
            List<InteractableComponent> scenarioInteractables
        )
        {
            bool IsScenarioInteractable(InteractableComponent interactableComponent)
            {
                for (int i = 0; i < scenarioData.scenarioContent.interactables.Count; i++)
                {
                    if (scenarioData.scenarioContent.interactables[i].interactableIdentifier ==
                        interactableComponent.Instance.InteractableIdentifier)
                    {
                        return true;
                    }
                }

                return false;
            }

            if (scenarioData.scenarioContent.interactables.Count == 0)
            {
                return;
            }

            foreach (InteractableComponent interactableComponent in allInteractables)
            {
                if (IsScenarioInteractable(interactableComponent))
                {
                    scenarioInteractables.Add(interactableComponent);
                }
            }
        }

        /// <summary>
        /// A null or empty identifier array adds nothing.
        /// </summary>
        public static void InitializeScenarioInteractableList(
            string[] interactableIdentifiers,
            List<InteractableComponent> allInteractables,
            List<InteractableComponent> scenarioInteractables
        )
        {
            bool IsScenarioInteractable(InteractableComponent interactableComponent)
            {
                for (int i = 0; i < interactableIdentifiers.Length; i++)
                {
                    if (interactableIdentifiers[i] == interactableComponent.Instance.InteractableIdentifier)
                    {
                        return true;
                    }
                }

                return false;
            }

            if (interactableIdentifiers == null || interactableIdentifiers.Length == 0)
            {
                return;
            }

            foreach (InteractableComponent interactableComponent in allInteractables)
            {
                if (IsScenarioInteractable(interactableComponent))
                {
                    scenarioInteractables.Add(interactableComponent);
                }
            }
        }

        public static void InitializeScenarioInteractableList(string[] interactableIdentifiers,
            List<InteractableInstance> allInteractables,
            List<InteractableInstance> scenarioInteractables)
        {
            bool IsScenarioInteractable(InteractableInstance interactableInstance)
            {
                for (int i = 0; i < interactableIdentifiers.Length; i++)
                {
                    if (interactableIdentifiers[i] == interactableInstance.InteractableIdentifier)
                    {
                        return true;
                    }
                }

                return false;
            }

            if (interactableIdentifiers == null || interactableIdentifiers.Length == 0)
            {
                return;
            }

            foreach (InteractableInstance interactableInstance in allInteractables)
            {
                if (IsScenarioInteractable(interactableInstance))
                {
                    scenarioInteractables.Add(interactableInstance);
                }
            }
        }


        /// <summary>
        /// Returns the first match; with duplicate identifiers, later components are never found.
        /// </summary>
        public static bool GetInteractableComponentUsingData(
            InteractableData data,
            List<InteractableComponent> interactableComponents,
            out InteractableComponent foundComponent
        )
        {
            foundComponent = null;

            foreach (InteractableComponent component in interactableComponents)
            {
                if (component.Instance.InteractableIdentifier == data.interactableIdentifier)
                {
                    foundComponent = component;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Skips null entries, unlike the GetInteractableInstanceUsingData overloads.
        /// </summary>
        public static InteractableInstance FindInteractableInstance(IEnumerable<InteractableInstance> instances,
            string interactableIdentifier)
        {
            foreach (InteractableInstance instance in instances)
            {
                if (instance != null && instance.InteractableIdentifier == interactableIdentifier)
                {
                    return instance;
                }
            }

            return null;
        }

        public static bool GetInteractableInstanceUsingData(
            ConditionActionData data,
            List<InteractableInstance> instances,
            out InteractableInstance foundInstance
        )
        {
            foundInstance = null;

            foreach (InteractableInstance instance in instances)
            {
                if (instance.InteractableIdentifier == data.interactableIdentifier)
                {
                    foundInstance = instance;
                    return true;
                }
            }

            return false;
        }

        public static bool GetInteractableInstanceUsingData(
            ChangeInfo data,
            List<InteractableInstance> instances,
            out InteractableInstance foundInstance
        )
        {
            foundInstance = null;

            foreach (InteractableInstance instance in instances)
            {
                if (instance.InteractableIdentifier == data.interactableIdentifier)
                {
                    foundInstance = instance;
                    return true;
                }
            }

            return false;
        }

        public static bool GetInteractableInstanceUsingData(
            ScenarioActionData data,
            List<InteractableInstance> instances,
            out InteractableInstance foundInstance
        )
        {
            foundInstance = null;

            foreach (InteractableInstance instance in instances)
            {
                if (instance.InteractableIdentifier == data.interactableIdentifier)
                {
                    foundInstance = instance;
                    return true;
                }
            }

            return false;
        }

        public static bool GetInteractableInstanceUsingData(
            InteractableData data,
            List<InteractableInstance> instances,
            out InteractableInstance foundInstance
        )
        {
            foundInstance = null;

            foreach (InteractableInstance instance in instances)
            {
                if (instance.InteractableIdentifier == data.interactableIdentifier)
                {
                    foundInstance = instance;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// An interactable without matching create data gets the default struct, and its groupId is
        /// then compared as it stands.
        /// </summary>
        public static InteractableData[] OfGroup(this InteractableData[] interactables, InteractableGroup group,
            InteractableCreateData[] createData)
        {
            InteractableCreateData GetCreateData(InteractableData interactable)
            {
                foreach (InteractableCreateData create in createData)
                {
                    if (create.interactableIdentifier == interactable.interactableIdentifier)
                    {
                        return create;
                    }
                }

                return default;
            }

            List<InteractableData> interactablesInGroup = new List<InteractableData>();

            foreach (InteractableData interactable in interactables)
            {
                InteractableCreateData create = GetCreateData(interactable);
                if (create.interactableContent.groupId == group.id)
                {
                    interactablesInGroup.Add(interactable);
                }
            }

            return interactablesInGroup.ToArray();
        }

        /// <summary>
        /// An interactable is listed once if any of its parameters generates user values.
        /// </summary>
        public static InteractableData[] UsedByUser(this InteractableData[] interactables)
        {
            List<InteractableData> interactablesUsedByUser = new List<InteractableData>();

            for (int i = 0; i < interactables.Length; i++)
            {
                InteractableData interactable = interactables[i];
                for (int j = 0; j < interactable.interactableContent.parameters.Count; j++)
                {
                    if (interactable.interactableContent.parameters[j].GeneratesUserValues())
                    {
                        interactablesUsedByUser.Add(interactable);
                        break;
                    }
                }
            }

            return interactablesUsedByUser.ToArray();
        }
    }

    public static class ParameterCompositeUtility
    {
        /// <summary>
        /// Only the direct base type is checked, so a class deriving further from
        /// ParameterComponentComposite&lt;&gt; is not recognised.
        /// </summary>
        public static bool IsCompositeParameterComponent(Component component, Type typeOfParameterInstance)
        {
            Type baseType = component.GetType().BaseType;
            if (!baseType.IsGenericType)
            {
                return false;
            }

            if (baseType.GetGenericTypeDefinition() != typeof(ParameterComponentComposite<>))
            {
                return false;
            }

            return baseType.GetGenericArguments()[0] == typeOfParameterInstance;
        }

        public static bool IsCompositeParameterComponent(Component component)
        {
            Type baseType = component.GetType().BaseType;
            if (!baseType.IsGenericType)
            {
                return false;
            }

            return baseType.GetGenericTypeDefinition() == typeof(ParameterComponentComposite<>);
        }

        /// <summary>
        /// Assumes the component's direct base type is generic; the search starts at the parent, so
        /// the component's own object is not checked.
        /// </summary>
        public static bool HasCompositeParameterAsAncestor(Component parameterComponent,
            out string compositeGameObjectName)
        {
            compositeGameObjectName = null;

            Type componentType = parameterComponent.GetType().BaseType.GetGenericArguments()[0];
            for (Transform parent = parameterComponent.transform.parent;
                 parent != null;
                 parent = parent.parent)
            {
                Component[] parentComponents = parent.GetComponents(typeof(Component));
                foreach (Component parentComponent in parentComponents)
                {
                    if (IsCompositeParameterComponent(parentComponent, componentType))
                    {
                        compositeGameObjectName = parentComponent.name;
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
