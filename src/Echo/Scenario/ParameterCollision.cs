using System;
using System.Linq;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// Reports collision as a user value: "Colliding" when any provider collides, "None" only when
    /// all are clear.
    /// </summary>
    public class ParameterCollision : ParameterComponent<CollisionInstance>
    {
        [Header("Graphic Values")]
        [SerializeField]
        private CollisionStateProvider[] _stateProviders;

        private void OnEnable()
        {
            foreach (var stateProvider in _stateProviders)
            {
                stateProvider.CollisionStateChanged.AddListener(OnCollisionStateChanged);
            }
        }

        private void OnDisable()
        {
            foreach (var stateProvider in _stateProviders)
            {
                stateProvider.CollisionStateChanged.RemoveListener(OnCollisionStateChanged);
            }
        }

        public override void OnChangeStateRequest()
        { }

        public override void AddFieldsToJson(Newtonsoft.Json.Linq.JObject json)
        {
            base.AddFieldsToJson(json);

            json["generatesUserValues"] = true;

            var names = Enum.GetNames(typeof(CollisionState));
            foreach (var name in names)
            {
                AddEnumValueToJson(json, name);
            }
        }

        private void OnCollisionStateChanged(CollisionState newState)
        {
            // State changes arriving while unlinked are dropped.
            if (!Instance.IsLinked)
            {
                return;
            }

            int actorNumber = Instance.ControllerActorNumber;
            switch (newState)
            {
                case CollisionState.None:
                    // One provider leaving does not clear the state while another still collides.
                    var allProvidersClear = _stateProviders.All(sp => sp.CurrentState == CollisionState.None);
                    if (allProvidersClear)
                    {
                        var noneValue = StringValue.User("None", actorNumber);
                        Instance.SetValue(noneValue, true);
                    }
                    break;
                case CollisionState.Colliding:
                    var collidingValue = StringValue.User("Colliding", actorNumber);
                    Instance.SetValue(collidingValue, true);
                    break;
            }
        }

        [ContextMenu("SetColliding")]
        private void SetColliding()
        {
            OnCollisionStateChanged(CollisionState.Colliding);
        }

        [ContextMenu("SetNoCollision")]
        private void SetNoCollision()
        {
            OnCollisionStateChanged(CollisionState.None);
        }
    }
}
