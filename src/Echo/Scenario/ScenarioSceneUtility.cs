using UnityEngine;
using UnityEngine.SceneManagement;

namespace Echo.Scenario
{
    public static class ScenarioSceneUtility
    {
        /// <summary>
        /// Destroys the root game objects of a scenario scene that hold a camera, so the app's own
        /// cameras stay the only ones once the scene is active.
        /// </summary>
        public static void CleanRootGameObjectsFromCameras(Scene scene)
        {
            foreach (GameObject rootGameObject in scene.GetRootGameObjects())
            {
                if (rootGameObject.GetComponent<Camera>() != null)
                {
                    Debug.Log($"[ScenarioScene] Removing camera {rootGameObject.name} from scene {scene.name}.");
                    Object.Destroy(rootGameObject);
                }
            }
        }
    }
}
