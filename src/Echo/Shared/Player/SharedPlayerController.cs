using System;
using UnityEngine;

namespace Echo.Shared.Player
{
    /// <summary>
    /// Base player exposing a proxy of its tracked transforms, configured in the inspector.
    /// </summary>
    public class SharedPlayerController : MonoBehaviour
    {
        [Serializable]
        private class GuidePlayerProxy : IPlayerProxy
        {
            [SerializeField] private Transform _head;
            [SerializeField] private Transform _leftHand;
            [SerializeField] private Transform _rightHand;
            [SerializeField] private Transform _body;
            [SerializeField] private Transform _transform;

            public Transform Head => _head;
            public Transform LeftHand => _leftHand;
            public Transform RightHand => _rightHand;
            public Transform Body => _body;
            public Transform Transform => _transform;
            /// <summary>
            /// Fixed to 1, so the override components only find this controller when the scenario
            /// asks for actor 1.
            /// </summary>
            public int ControllerActorNumber => 1;
            
            public void OverrideVisibility(PlayerVisibility visibility)
            {
                
            }

            public void ResetVisibility()
            {
                
            }
        }

        [SerializeField] private GuidePlayerProxy _proxySettings;

        public IPlayerProxy Proxy => _proxySettings;
    }
}
