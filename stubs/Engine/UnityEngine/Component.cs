// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: lookups, enabling, coroutines and Invoke.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject owner;
        internal bool awoken;
        internal bool enableDelivered;
        internal bool started;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;

        public override string name
        {
            get => owner != null ? owner.name : base.name;
            set
            {
                if (owner != null)
                {
                    owner.name = value;
                }
            }
        }

        public bool CompareTag(string tag) => owner.CompareTag(tag);
        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public Component[] GetComponents(Type type) => owner.GetComponents(type);
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => owner.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }

                m_Enabled = value;
                if (owner != null)
                {
                    Engine.RefreshActivation(owner, false);
                }
            }
        }

        public bool isActiveAndEnabled => m_Enabled && enableDelivered && owner != null && owner.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }

            if (owner == null || !owner.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }

            return Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutine(this, routine);

        public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.AddInvoke(this, methodName, time, repeatRate);
    }
}
