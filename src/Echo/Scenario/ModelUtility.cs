/*
 * Helpers that find the ModelData a scenario uses, read its spectator location with a fallback,
 * and fetch a ModelComponent from the loaded scene. The file also declares three empty
 * PropertyAttribute subclasses used to mark serialized fields.
 */
using UnityEngine;

namespace Echo.Scenario
{
    public static class ModelUtility
    {
        /// <summary>
        /// Returns the first entry whose modelIdentifier equals the scenario's. With no match it
        /// returns a new ModelData whose fields hold their defaults. A null array throws in the
        /// foreach.
        /// </summary>
        public static ModelData FindModelOfScenario(ModelData[] modelData, ScenarioData scenarioData)
        {
            foreach (ModelData data in modelData)
            {
                if (data.modelIdentifier == scenarioData.modelIdentifier)
                {
                    return data;
                }
            }

            return new ModelData();
        }

        /// <summary>
        /// Extension method. A null or empty spectatorLocation logs a warning naming the model
        /// title and returns ModelData.DEFAULT_SPECTATOR_CAMERA_POSITION.
        /// </summary>
        public static string GetSpectatorLocation(this ModelData modelData)
        {
            if (string.IsNullOrEmpty(modelData.modelContent.spectatorLocation))
            {
                Debug.LogWarning($"Found model {modelData.modelContent.title} with no spectator location. Using default.");
                return ModelData.DEFAULT_SPECTATOR_CAMERA_POSITION;
            }
            return modelData.modelContent.spectatorLocation;
        }

        /// <summary>
        /// Returns null when the scene has no ModelComponent. When there are several, only the
        /// first element of the array Unity returns is used.
        /// </summary>
        public static ModelComponent FindModelComponentInScene()
        {
            ModelComponent[] components = GameObject.FindObjectsOfType<ModelComponent>();
            
            if(components.Length == 0)
            {
                return null;
            }

            return components[0];
        }
    }
    
    public class GeneratableGuidAttribute : PropertyAttribute
    {
    }

    public class ReferenceIdAttribute : PropertyAttribute
    {
    }

    public class SpectatorLocationAttribute : PropertyAttribute
    {
    }
}
