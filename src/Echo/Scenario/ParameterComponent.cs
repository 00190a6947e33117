using System;
using UnityEngine;

namespace Echo.Scenario
{
    /// <summary>
    /// Typed base that stores the instance and notifies listeners on link and unlink.
    /// </summary>
    public abstract class ParameterComponent<T> : ParameterComponentBase
        where T: ParameterInstance
    {
        [SerializeField]
        private T _instance;

        public event Action<T> LinkedToInstance;
        public event Action<T> BeforeUnlinkFromInstance;

        public override ParameterInstance GetBaseInstance()
        {
            return _instance;
        }

        public T Instance => _instance;

        public override void SetInstance(ParameterInstance instance)
        {
            // The cast throws when given an instance of another parameter type.
            _instance = (T)instance;

            LinkedToInstance?.Invoke(_instance);
        }

        public override void ResetInstance()
        {
            // Listeners run while the old instance is still set, before it is cleared.
            BeforeUnlinkFromInstance?.Invoke(_instance);
            _instance = default(T);
        }
    }
}
