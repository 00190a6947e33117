using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;

namespace Echo.Shared.Player
{
    /// <summary>
    /// Swaps the UI input module's actions asset for this scene at start.
    /// </summary>
    public class InputActionsAssetOverride : MonoBehaviour
    {
        [SerializeField] private InputActionAsset _actionsAsset;
        
        private void Start()
        {
            SetInputActionAsset();
        }

        private void SetInputActionAsset()
        {
            // With no asset assigned the module keeps its current actions.
            if (_actionsAsset == null) return;

            var eventSystem = EventSystem.current;
            
            if (eventSystem == null)
            {
                Debug.LogWarning("No event system found in scene. Make sure to add an event system to the scene.");
                return;
            }

            // Only works with an event system that uses the Input System UI module; other modules
            // are left alone.
            if (!eventSystem.TryGetComponent(out InputSystemUIInputModule inputModule))
            {
                Debug.LogWarning($"Could not find input system ui input module on {eventSystem.name}");
                return;
            }

            inputModule.actionsAsset = _actionsAsset;
        }
    }
}
