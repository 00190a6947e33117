using Echo.Scenario;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Echo.Shared.Player
{
    /// <summary>
    /// Overrides the default menu action with the provided action.
    /// </summary>
    public class MenuInputActionOverride : MonoBehaviour
    {
        /// <summary>
        /// Gives the scenario a menu action, reset when this object is destroyed.
        /// </summary>
        [SerializeField] private InputAction _inputAction;
        
        private IPlayerController _playerController;
        
        private IPlatformDataProvider _platformDataProvider;
        private IScenarioDataProvider _scenarioDataProvider;
        
        private void Awake()
        {
            SharedCallbacks.ScenarioLoaded += OnScenarioLoaded;
            SharedCallbacks.ScenarioDataProvided += OnScenarioDataProvided;
        }

        private void OnDestroy()
        {
            SharedCallbacks.ScenarioLoaded -= OnScenarioLoaded;
            SharedCallbacks.ScenarioDataProvided -= OnScenarioDataProvided;
            
            if (_playerController == null) return;
            _playerController.ResetMenuAction();
        }

        private void OnScenarioLoaded(IPlatformDataProvider platformDataProvider)
        {
            _platformDataProvider = platformDataProvider;
        }

        private void OnScenarioDataProvided(IScenarioDataProvider scenarioDataProvider)
        {
            _scenarioDataProvider = scenarioDataProvider;
            Override();
        }
        
        public void Override()
        {
            // A missing platform provider does not count as GUIDE, so the override still runs.
            if (_platformDataProvider?.GetAppType() == EchoAppType.GUIDE) return;
            if (!Initialize()) return;
            
            // The log shares its tag with the desktop controls override, so both components show
            // under that name.
            Debug.Log($"[DesktopPlayerControlsOverride] Overriding menu action with {_inputAction.name}.");
            _playerController.OverrideMenuAction(_inputAction);
        }
        
        /// <summary>
        /// Caches the controller after the first successful lookup and retries on later calls if
        /// none was found.
        /// </summary>
        private bool Initialize()
        {
            if (_playerController != null) return true;

            // The scenario provider must already be set, which only OnScenarioDataProvided does.
            var actorNumber = _scenarioDataProvider.GetControllerActorNumber();
            
            // Find the local player controller of the specified actor number
            _playerController = TaggedGameObjects.Player.GetComponent<IPlayerController>(controller => controller.Proxy.ControllerActorNumber == actorNumber, true);
            var result = _playerController != null;

            if (!result)
            {
                Debug.LogWarning($"Could not find player controller of actor number {actorNumber} on menu input action override.");
            }
            
            return result;
        }
    }
}
