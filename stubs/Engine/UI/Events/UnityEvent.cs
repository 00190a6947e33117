// Stand-in for UnityEngine.Events (UnityAction, UnityEvent and UnityEvent<T0>): runtime listeners only.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Runtime listeners are not serialized, so a copy made by Instantiate starts with none, as in Unity.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] private List<Delegate> _calls = new List<Delegate>();

        protected void AddCall(Delegate call) => _calls.Add(call);

        protected void RemoveCall(Delegate call) => _calls.RemoveAll(c => c.Equals(call));

        /// <summary>A snapshot, so listeners may change the listeners while the event runs; as in Unity, a
        /// listener whose target is a destroyed Object is skipped.</summary>
        protected Delegate[] Calls() => _calls.FindAll(c => !(c.Target is Object target) || target != null).ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);

        public void Invoke()
        {
            foreach (Delegate call in Calls())
            {
                ((UnityAction)call)();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate call in Calls())
            {
                ((UnityAction<T0>)call)(arg0);
            }
        }
    }
}
