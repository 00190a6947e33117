using Echo.Scenario;
using UnityEngine;

namespace Echo.Shared.Player
{
    /// <summary>
    /// Overrides the default desktop controls with the specified controls.
    /// </summary>
    public class DesktopPlayerControlsOverride : MonoBehaviour
    {
        /// <summary>
        /// Applies scenario-specific desktop controls and restores the defaults when destroyed.
        /// </summary>
        [Header("Options")]
        [SerializeField] private DesktopPlayerControls _controls;
        
        private IDesktopPlayerController _playerController;
        
        private IPlatformDataProvider _platformDataProvider;
        private IScenarioDataProvider _scenarioDataProvider;
        
        /// <summary>
        /// Subscribes in Awake so callbacks raised before Start are not missed.
        /// </summary>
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
            _playerController.ResetDesktopControls();
        }

        private void OnScenarioLoaded(IPlatformDataProvider platformDataProvider)
        {
            _platformDataProvider = platformDataProvider;
        }

        /// <summary>
        /// The override runs only once scenario data arrives; platform data may still be unset, in
        /// which case the GUIDE check passes.
        /// </summary>
        private void OnScenarioDataProvided(IScenarioDataProvider scenarioDataProvider)
        {
            _scenarioDataProvider = scenarioDataProvider;
            Override();
        }

        /// <summary>
        /// Overrides the player's controls to be either keyboard, or keyboard and mouse.
        /// </summary>
        public void Override()
        {
            // A null provider compares unequal to GUIDE, so the override goes ahead.
            if (_platformDataProvider?.GetAppType() == EchoAppType.GUIDE) return;
            if (!Initialize()) return;
            
            Debug.Log($"[DesktopPlayerControlsOverride] Overriding desktop controls with {_controls}.");
            _playerController.OverrideDesktopControls(_controls);
        }

        /// <summary>
        /// The controller is looked up once and cached; a failed lookup is retried on the next
        /// Override call.
        /// </summary>
        private bool Initialize()
        {
            if (_playerController != null) return true;

            // Requires scenario data first, so calling Override before ScenarioDataProvided fails
            // on the null provider.
            var actorNumber = _scenarioDataProvider.GetControllerActorNumber();
            
            // Find the local player controller of the specified actor number
            _playerController = TaggedGameObjects.Player.GetComponent<IDesktopPlayerController>(controller => controller.Proxy.ControllerActorNumber == actorNumber, true);
            var result = _playerController != null;

            if (!result)
            {
                Debug.LogWarning($"Could not find player controller of actor number {actorNumber} on  desktop player controls override.");
            }
            
            return result;
        }
    }
}
