// Stand-in for the XR Interaction Toolkit (com.unity.xr.interaction.toolkit): interactors, controllers and teleportation with no XR device; select events are raised by whoever invokes them.
using System;
using UnityEngine.Events;

namespace UnityEngine.XR.Interaction.Toolkit
{
    public interface IXRGroupMember
    {
    }

    public interface IXRSelectInteractor
    {
        Transform transform { get; }
    }

    public class SelectEnterEventArgs
    {
        public IXRSelectInteractor interactorObject { get; set; }
    }

    public class SelectExitEventArgs
    {
    }

    [Serializable]
    public sealed class SelectEnterEvent : UnityEvent<SelectEnterEventArgs>
    {
    }

    [Serializable]
    public sealed class SelectExitEvent : UnityEvent<SelectExitEventArgs>
    {
    }

    public abstract class XRBaseInteractor : MonoBehaviour, IXRSelectInteractor, IXRGroupMember
    {
        [SerializeField] private SelectEnterEvent m_SelectEntered = new SelectEnterEvent();
        [SerializeField] private SelectExitEvent m_SelectExited = new SelectExitEvent();

        public SelectEnterEvent selectEntered
        {
            get => m_SelectEntered;
            set => m_SelectEntered = value;
        }

        public SelectExitEvent selectExited
        {
            get => m_SelectExited;
            set => m_SelectExited = value;
        }
    }

    public abstract class XRBaseControllerInteractor : XRBaseInteractor
    {
        public XRBaseController xrController { get; set; }

        /// <summary>Finds the controller in its parents, as the toolkit does.</summary>
        protected virtual void Awake()
        {
            if (xrController == null)
            {
                xrController = GetComponentInParent<XRBaseController>(true);
            }
        }
    }

    public class XRDirectInteractor : XRBaseControllerInteractor
    {
    }

    public class XRRayInteractor : XRBaseControllerInteractor
    {
    }

    public class XRPokeInteractor : XRBaseInteractor
    {
    }

    public class XRInteractionGroup : MonoBehaviour, IXRGroupMember
    {
    }

    public class XRBaseController : MonoBehaviour
    {
        [SerializeField] private Transform m_Model;

        public Transform model
        {
            get => m_Model;
            set => m_Model = value;
        }

        /// <summary>No device takes the impulse.</summary>
        public virtual bool SendHapticImpulse(float amplitude, float duration) => false;
    }

    public struct TeleportRequest
    {
        public Vector3 destinationPosition;
        public Quaternion destinationRotation;
    }

    /// <summary>With no XR Origin, a queued request moves this provider's own transform on its next Update; the facing is kept.</summary>
    public class TeleportationProvider : MonoBehaviour
    {
        private TeleportRequest _request;
        private bool _hasRequest;

        public virtual bool QueueTeleportRequest(TeleportRequest teleportRequest)
        {
            _request = teleportRequest;
            _hasRequest = true;
            return true;
        }

        private void Update()
        {
            if (_hasRequest)
            {
                _hasRequest = false;
                transform.position = _request.destinationPosition;
            }
        }
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Filtering
{
    using Unity.XR.CoreUtils.Bindings.Variables;

    public struct PokeStateData
    {
        public Vector3 axisAlignedPokeInteractionPoint { get; set; }
        public Transform target { get; set; }
    }

    /// <summary>Nothing pokes by itself: a test sets the state through (BindableVariable&lt;PokeStateData&gt;)pokeStateData.</summary>
    public class XRPokeFilter : MonoBehaviour
    {
        private readonly BindableVariable<PokeStateData> _pokeStateData = new BindableVariable<PokeStateData>();

        public IReadOnlyBindableVariable<PokeStateData> pokeStateData => _pokeStateData;
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Utilities.Tweenables
{
    using Unity.XR.CoreUtils.Bindings.Variables;

    public abstract class TweenableVariableBase<T> : BindableVariableBase<T>, IDisposable
    {
        public T target { get; set; }

        /// <summary>Moves Value toward target by the fraction tweenTarget (1 or more: onto it).</summary>
        public void HandleTween(float tweenTarget)
        {
            Value = tweenTarget >= 1f ? target : Lerp(Value, target, tweenTarget);
        }

        protected abstract T Lerp(T from, T to, float t);

        public virtual void Dispose()
        {
        }
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Utilities.Tweenables.Primitives
{
    using Unity.Mathematics;

    public class Vector3TweenableVariable : TweenableVariableBase<float3>
    {
        protected override float3 Lerp(float3 from, float3 to, float t) => Vector3.Lerp(from, to, t);
    }
}
