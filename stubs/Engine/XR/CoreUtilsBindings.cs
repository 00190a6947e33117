// Stand-in for Unity.XR.CoreUtils.Bindings (XR Core Utilities): bindable variables that notify subscribers, and groups of bindings.
using System;
using System.Collections.Generic;

namespace Unity.XR.CoreUtils.Bindings
{
    public interface IEventBinding
    {
        void ClearBinding();
    }

    internal sealed class EventBinding : IEventBinding
    {
        private Action _bind;
        private Action _unbind;

        public EventBinding(Action bind, Action unbind)
        {
            _bind = bind;
            _unbind = unbind;
        }

        private bool _bound;

        public void Bind()
        {
            if (!_bound && _bind != null)
            {
                _bind();
                _bound = true;
            }
        }

        public void ClearBinding()
        {
            if (_bound)
            {
                _unbind();
                _bound = false;
            }

            _bind = null;
            _unbind = null;
        }
    }

    public class BindingsGroup
    {
        private readonly List<IEventBinding> _bindings = new List<IEventBinding>();

        public void AddBinding(IEventBinding binding) => _bindings.Add(binding);

        /// <summary>Unbinds every binding and forgets them.</summary>
        public void Clear()
        {
            foreach (IEventBinding binding in _bindings)
            {
                binding.ClearBinding();
            }

            _bindings.Clear();
        }
    }
}

namespace Unity.XR.CoreUtils.Bindings.Variables
{
    public interface IReadOnlyBindableVariable<T>
    {
        T Value { get; }
        IEventBinding SubscribeAndUpdate(Action<T> callback);
    }

    public abstract class BindableVariableBase<T> : IReadOnlyBindableVariable<T>
    {
        private T _value;
        private Action<T> _valueUpdated;

        protected BindableVariableBase(T initialValue = default)
        {
            _value = initialValue;
        }

        /// <summary>Setting a different value notifies the subscribers.</summary>
        public T Value
        {
            get => _value;
            set
            {
                // Equal values are always skipped here, while the real class can be built to
                // notify on every set.
                if (EqualityComparer<T>.Default.Equals(_value, value))
                {
                    return;
                }

                _value = value;
                _valueUpdated?.Invoke(value);
            }
        }

        public IEventBinding Subscribe(Action<T> callback)
        {
            var binding = new EventBinding(() => _valueUpdated += callback, () => _valueUpdated -= callback);
            binding.Bind();
            return binding;
        }

        public IEventBinding SubscribeAndUpdate(Action<T> callback)
        {
            IEventBinding binding = Subscribe(callback);
            callback(_value);
            return binding;
        }
    }

    public class BindableVariable<T> : BindableVariableBase<T>
    {
        public BindableVariable(T initialValue = default) : base(initialValue)
        {
        }
    }
}
