using System;
using System.Linq;
using Newtonsoft.Json;

namespace Echo.Scenario
{
    /// <summary>
    /// Turns the API's list answers, JSON arrays whose content fields hold JSON text, into the data
    /// structs. Empty text gives an empty array.
    /// </summary>
    public static class ScenarioJsonUtility
    {
        /// <summary>
        /// Each answer is parsed twice: once for the outer array, then once for each entry's
        /// content string.
        /// </summary>
        public static ModelData[] GetModelListFromJson(string json)
        {
            return FromList(json, (ModelDataJson entry) => new ModelData
            {
                modelIdentifier = entry.modelIdentifier,
                modelContent = FromContent<ModelContent>(entry.modelContent)
            });
        }

        public static ScenarioData[] GetScenarioListFromJson(string json)
        {
            return FromList(json, (ScenarioDataJson entry) => new ScenarioData
            {
                scenarioIdentifier = entry.scenarioIdentifier,
                modelIdentifier = entry.modelIdentifier,
                lastUpdated = entry.lastUpdated,
                published = entry.published,
                scenarioContent = FromContent<ScenarioContent>(entry.scenarioContent)
            });
        }

        public static ScenarioCreationData[] GetScenarioCreationDataFromJson(string json)
        {
            return FromList(json, (ScenarioCreationDataJson entry) => new ScenarioCreationData
            {
                scenarioIdentifier = entry.scenarioIdentifier,
                scenarioContent = FromContent<ScenarioCreationContent>(entry.scenarioContent)
            });
        }

        public static InteractableData[] GetInteractableListFromJson(string json)
        {
            return FromList(json, (InteractableDataJson entry) => new InteractableData
            {
                interactableIdentifier = entry.interactableIdentifier,
                modelIdentifier = entry.modelIdentifier,
                interactableContent = FromContent<InteractableContent>(entry.interactableContent)
            });
        }

        public static InteractableGroup[] GetInteractableGroupsFromJson(string json)
        {
            return FromList(json, (InteractableGroupJson entry) => new InteractableGroup
            {
                id = entry.id,
                modelIdentifier = entry.modelIdentifier,
                groupContent = FromContent<InteractableGroupContent>(entry.groupContent)
            });
        }

        public static InteractableCreateData[] GetInteractableCreateDataFromJson(string json)
        {
            return FromList(json, (InteractableCreateDataJson entry) => new InteractableCreateData
            {
                interactableIdentifier = entry.interactableIdentifier,
                interactableContent = FromContent<InteractableCreateContent>(entry.interactableContent)
            });
        }

        /// <summary>
        /// Malformed text is not caught here, so the deserializer's exception reaches the caller.
        /// </summary>
        private static TData[] FromList<TJson, TData>(string json, Func<TJson, TData> convert)
        {
            // Null or empty text never reaches the deserializer.
            if (string.IsNullOrEmpty(json))
            {
                return Array.Empty<TData>();
            }

            // The text "null" deserializes to null, and that also gives an empty array.
            TJson[] entries = JsonConvert.DeserializeObject<TJson[]>(json) ?? Array.Empty<TJson>();
            return entries.Select(convert).ToArray();
        }

        private static T FromContent<T>(string content)
        {
            // An entry with missing or empty content keeps default(T) in its content field instead
            // of failing the whole list.
            return string.IsNullOrEmpty(content) ? default : JsonConvert.DeserializeObject<T>(content);
        }
    }
}
