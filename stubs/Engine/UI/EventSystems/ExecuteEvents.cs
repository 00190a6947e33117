// Stand-in for UnityEngine.EventSystems.ExecuteEvents and the handler interfaces: calls a handler on a target's components.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public interface IDropHandler : IEventSystemHandler
    {
        void OnDrop(PointerEventData eventData);
    }

    public interface IMoveHandler : IEventSystemHandler
    {
        void OnMove(AxisEventData eventData);
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        /// <summary>
        /// Only the move functor is given; Unity's ExecuteEvents also has functors for the pointer,
        /// drag and drop handlers.
        /// </summary>
        public static EventFunction<IMoveHandler> moveHandler { get; } = (handler, data) => handler.OnMove(ValidateEventData<AxisEventData>(data));

        private static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            if (!(data is T valid))
            {
                throw new ArgumentException($"Invalid type: {data?.GetType()} passed to event expecting {typeof(T)}");
            }

            return valid;
        }

        /// <summary>Calls the handler on each active and enabled component of the target that implements it; true if any did.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy)
            {
                return false;
            }

            var handlers = new List<T>();
            foreach (T handler in target.GetComponents<T>())
            {
                if (!(handler is Behaviour behaviour) || behaviour.isActiveAndEnabled)
                {
                    handlers.Add(handler);
                }
            }

            foreach (T handler in handlers)
            {
                try
                {
                    functor(handler, eventData);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }

            return handlers.Count > 0;
        }
    }
}
