/*
 * Moves the scenario's controlling player to this node's position plus an offset and to the node's
 * rotation, either at once or eased over a short time. MovePlayer first resolves the scenario data
 * provider and the player controller whose actor number matches the scenario's controller, caching
 * both. It then either sets the transform directly or starts MovePlayerRoutine.
 */
using System.Collections;
using Echo.Shared;
using Echo.Shared.Player;
using UnityEngine;

namespace Echo.Scenario
{
    public class ScenarioWalkNode : MonoBehaviour
    {
        [Header("Interpolation")]
        [SerializeField] private bool _interpolate;
        [SerializeField] private float _interpolationTime = 0.25f;
        [SerializeField] private EasingType _easingType;

        /// <summary>
        /// _offset is added in world space and is not rotated with the node.
        /// </summary>
        [Header("Positioning")]
        [SerializeField] private Vector3 _offset;
        
        private IPlayerController _playerController;
        private IScenarioDataProvider _scenarioDataProvider;
        private bool _interpolating;
        
        public void MovePlayer()
        {
            if (!Initialize())
                return;

            if (_interpolate)
            {
                // Calls made while an interpolation runs are ignored, not restarted.
                if (_interpolating)
                    return;
                
                _interpolating = true;
                StartCoroutine(MovePlayerRoutine());
            }
            else
            {
                Transform playerTransform = _playerController.transform;
                
                Vector3 targetPosition = transform.position + _offset;
                playerTransform.position = targetPosition;
                playerTransform.rotation = transform.rotation;
            }
        }

        private IEnumerator MovePlayerRoutine()
        {
            float elapsedTime = 0f;
            
            Transform playerTransform = _playerController.transform;
            
            Vector3 startPosition = playerTransform.position;
            Quaternion startRotation = playerTransform.rotation;
            
            // The target is read once at the start, so moving the node during the interpolation
            // does not change where the player ends.
            Vector3 targetPosition = transform.position + _offset;
            Quaternion targetRotation = transform.rotation;

            while (elapsedTime < _interpolationTime)
            {
                elapsedTime += Time.deltaTime;
                // Clamping makes the last step land exactly on the target; with 0.25 seconds and
                // 0.1 second frames the normalized times are 0.4, 0.8 and 1.0. With a time of 0 or
                // less the loop never runs and the player does not move.
                if (elapsedTime > _interpolationTime)
                    elapsedTime = _interpolationTime;

                float normalizedTime = elapsedTime / _interpolationTime;
                float easedTime = EasingFunctions.GetFunction(_easingType).Invoke(normalizedTime);

                Vector3 newPosition = Vector3.Lerp(startPosition, targetPosition, easedTime);
                Quaternion newRotation = Quaternion.Slerp(startRotation, targetRotation, easedTime);

                playerTransform.position = newPosition;
                playerTransform.rotation = newRotation;

                yield return null;
            }

            _interpolating = false;
        }

        private bool Initialize()
        {
            // A destroyed Unity object compares equal to null through UnityEngine.Object, so a
            // destroyed player controller forces a fresh lookup.
            if (_scenarioDataProvider != null && _playerController != null
                && !(_playerController is UnityEngine.Object playerObject && playerObject == null))
                return true;

            // The provider is looked up again whenever the cache check fails, even if it was found
            // before.
            _scenarioDataProvider = TaggedGameObjects.Provider.GetComponent<IScenarioDataProvider>(true);

            if (_scenarioDataProvider == null)
            {
                Debug.LogWarning($"Could not find scenario data provider on walk node.");
                return false;
            }

            int controllerActorNumber = _scenarioDataProvider.GetControllerActorNumber();
            
            _playerController = TaggedGameObjects.Player.GetComponent<IPlayerController>((controller) => controller.Proxy.ControllerActorNumber == controllerActorNumber, true);

            if (_playerController == null)
            {
                Debug.LogWarning($"Could not find player controller of actor number {controllerActorNumber} on walk node.");
            }
            
            return _playerController != null;
        }
    }
}
