using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace Echo.Networking
{
    /// <summary>
    /// Encapsulates an asynchronous operation that loads the scenario's interactable scene and model scene.
    /// </summary>
    public class ScenarioSceneLoadOperation
    {
        /// <summary>
        /// Raised once with both loaded scene instances, after the model scene has finished
        /// loading.
        /// </summary>
        public delegate void SceneLoadCompleted(SceneInstance interactableSceneInstance, SceneInstance modelSceneInstance);
        public event SceneLoadCompleted OnComplete;
        
        public float InteractableSceneLoadPercentage { get; private set; }
        public float ModelSceneLoadPercentage { get; private set; }
        /// <summary>
        /// Goes to 1 when the interactable scene starts loading and to 2 when the model scene
        /// starts.
        /// </summary>
        public long CurrentStep { get; private set; }
        public bool IsDone { get; private set; }
        
        private AsyncOperationHandle<SceneInstance> _interactableSceneLoadHandle;
        private AsyncOperationHandle<SceneInstance> _modelSceneLoadHandle;
        
        private readonly ScenarioLoadInfo _loadInfo;

        public ScenarioSceneLoadOperation(ScenarioLoadInfo loadInfo)
        {
            _loadInfo = loadInfo;
            
            // Loading starts inside the constructor. Handlers added to OnComplete after
            // construction still run, because completion takes at least one frame.
            EchoApp.Coroutine(LoadScenarioScenes());
        }

        public IEnumerator LoadScenarioScenes()
        {
            // Load interactable scene
            CurrentStep++;
            var interactableSceneName = ContentSystem.GetFullCatalogInteractableSceneKey(_loadInfo);
            _interactableSceneLoadHandle = Addressables.LoadSceneAsync(
                interactableSceneName,
                LoadSceneMode.Additive,
                activateOnLoad: true,
                priority: 100);

            // The percentage is sampled only while loading, so its last value can stay below 1.
            while (!_interactableSceneLoadHandle.IsDone)
            {
                InteractableSceneLoadPercentage = _interactableSceneLoadHandle.PercentComplete;
                yield return null;
            }
            
            // Load model scene
            CurrentStep++;
            var modelSceneName = ContentSystem.GetFullCatalogModelSceneKey(_loadInfo);
            _modelSceneLoadHandle = Addressables.LoadSceneAsync(
                modelSceneName,
                LoadSceneMode.Additive,
                activateOnLoad: true,
                priority: 100);

            while (!_modelSceneLoadHandle.IsDone)
            {
                ModelSceneLoadPercentage = _modelSceneLoadHandle.PercentComplete;
                yield return null;
            }
            
            // A failed load still sets IsDone and invokes OnComplete, without checking the handle
            // status.
            IsDone = true;
            
            OnComplete?.Invoke(_interactableSceneLoadHandle.Result, _modelSceneLoadHandle.Result);
        }
    }
}
