using UnityEngine;
using UnityEngine.UI;

namespace Echo.Networking
{
    /// <summary>
    /// Enables/disables the specified component when the explore joins/leaves a PUN session.
    /// </summary>
    public class EnableInSession : MonoBehaviour
    {
        private enum EnableTarget
        {
            SelectableUIElement,
            GameObject
        }

        [SerializeField] private EnableTarget _targetType;
        
        /// <summary>
        /// Remains default when the app type is unsupported or no multiplayer system exists, so the
        /// handlers are never attached.
        /// </summary>
        private EnableTargetAdapter _target;
        
        private void Awake()
        {
            if (!IsSupportedAppType())
            {
                return;
            }
            
            var multiplayerSystem = EchoApp.GetSharedSystem<EchoMultiplayerSystem>();
            if (multiplayerSystem == null)
            {
                Debug.LogWarning($"Could not find multiplayer system on app type {EchoApp.Type}");
                return;
            }
            
            multiplayerSystem.JoinedRoom += OnJoinedRoom;
            multiplayerSystem.LeftRoom += OnLeftRoom;

            _target = EnableTargetAdapter.Create(this, _targetType);
            // Applies the current room state at once, so the target is correct even when created
            // mid-session.
            _target.Enable(Photon.Pun.PhotonNetwork.InRoom);
        }

        /// <summary>
        /// Unsubscribes to avoid callbacks on a destroyed object. Removing a handler that was never
        /// added does nothing.
        /// </summary>
        private void OnDestroy()
        {
            EchoMultiplayerSystem multiplayerSystem = EchoApp.GetSharedSystem<EchoMultiplayerSystem>();
            if (multiplayerSystem == null)
            {
                Debug.LogWarning($"Could not find multiplayer system on app type {EchoApp.Type}");
                return;
            }

            multiplayerSystem.JoinedRoom -= OnJoinedRoom;
            multiplayerSystem.LeftRoom -= OnLeftRoom;
        }

        private void OnJoinedRoom()
        {
            _target.Enable(true);
        }

        private void OnLeftRoom()
        {
            _target.Enable(false);
        }

        private bool IsSupportedAppType()
        {
            switch (EchoApp.Type)
            {
                case EchoAppType.GUIDE:
                    // supported
                    return true;
                case EchoAppType.EXPLORE:
                    // supported
                    return true;
                default:
                    // not supported
                    return false;
            }
        }
        
        /// <summary>
        /// Utility for enabling functionality on components that can be enabled/disabled.
        /// </summary>
        private struct EnableTargetAdapter
        {
            // Object that is sometimes a GameObject, and sometimes the component specified by GetComponent 
            private readonly Object _target;
            private readonly EnableTarget _type;

            /// <summary>
            /// _target can be null when no Selectable is on the object. Enable then does nothing,
            /// because the type checks fail.
            /// </summary>
            private EnableTargetAdapter(Object target, EnableTarget type)
            {
                _target = target;
                _type = type;
            }
            
            /// <summary>
            /// Selectables are made non-interactable rather than hidden. GameObject targets are
            /// shown or hidden.
            /// </summary>
            public void Enable(bool value)
            {
                switch (_type)
                {
                    case EnableTarget.SelectableUIElement:
                        if (_target is Selectable selectable)
                        {
                            selectable.interactable = value;
                        }
                        break;
                    case EnableTarget.GameObject:
                        if (_target is GameObject gameObject)
                        {
                            gameObject.SetActive(value);
                        }
                        break;
                }
            }
            
            public static EnableTargetAdapter Create(MonoBehaviour component, EnableTarget type)
            {
                switch (type)
                {
                    case EnableTarget.SelectableUIElement:
                        var targetComponent = component.GetComponent(typeof(Selectable));
                        return new EnableTargetAdapter(targetComponent, type);
                    case EnableTarget.GameObject:
                        return new EnableTargetAdapter(component.gameObject, type);
                    default:
                        // The default adapter has a null target, so Enable does nothing.
                        return new EnableTargetAdapter();
                }
            }
        }
    }
}
