// Stand-in for UnityEngine.XR.Management (XR Plugin Management): no XR device is here, so no loader ever becomes active.
using System.Collections;

namespace UnityEngine.XR.Management
{
    public abstract class XRLoader : ScriptableObject
    {
    }

    public sealed class XRManagerSettings : ScriptableObject
    {
        public XRLoader activeLoader { get; private set; }

        /// <summary>No loader finds a device, so activeLoader stays null.</summary>
        public IEnumerator InitializeLoader()
        {
            activeLoader = null;
            yield break;
        }

        public void StartSubsystems()
        {
        }

        public void StopSubsystems()
        {
        }

        public void DeinitializeLoader() => activeLoader = null;
    }

    public sealed class XRGeneralSettings : ScriptableObject
    {
        private static XRGeneralSettings _instance;
        private XRManagerSettings _manager;

        public static XRGeneralSettings Instance => _instance != null ? _instance : _instance = CreateInstance<XRGeneralSettings>();

        public XRManagerSettings Manager
        {
            get => _manager != null ? _manager : _manager = CreateInstance<XRManagerSettings>();
            set => _manager = value;
        }
    }
}
