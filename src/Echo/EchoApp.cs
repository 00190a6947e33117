using System;
using System.Collections;
using UnityEngine;

namespace Echo
{
    /// <summary>
    /// Only one instance may exist; later ones log an error and destroy their own component in
    /// Awake.
    /// </summary>
    public abstract class EchoApp : MonoBehaviour
    {
        public const string DEFAULT_LOBBY_SCENE_NAME = "DefaultLobby";

        #region STATIC FIELDS/PROPERTIES

        private static EchoApp _instance;
        
        public static EchoAppType Type
        {
            get
            {
                if(EchoGuide.IsGuideApplication) return EchoAppType.GUIDE;
                if(EchoCreate.IsCreateApplication) return EchoAppType.CREATE;
                if(EchoExplore.IsExploreApplication) return EchoAppType.EXPLORE;
                
                return EchoAppType.UNKNOWN;
            }
        }

        protected static EchoApp Instance => _instance;
        public static bool IsAvailable => _instance != null;

        #endregion //STATIC FIELDS/PROPERTIES
        
        protected virtual void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
            else if (_instance != this)
            {
                Debug.LogError("Multiple EchoApp instances detected. Destroying duplicate.");
                // This removes only the component, not its game object, so any sibling systems on
                // that object stay alive.
                Destroy(this);
            }
        }

        private void OnDestroy()
        {
            if (_instance == this)
            {
                _instance = null;
            }
        }

        public static string GetVersionString(string prefix)
        {
            // The build number is fixed at "0", so "Guide" gives "Guide v1.2b0" when
            // Application.version is "1.2".
            string buildNumber = "0";
            return string.Concat(prefix, " v", Application.version, "b", buildNumber);
        }

        protected static void EnableInteraction(bool value)
        {
            EchoPhysics.Enable(value);
            // Throws if no instance is registered, since _instance is dereferenced for the log
            // prefix.
            Debug.Log($"[{_instance.GetType().Name}] Physics simulation {(value ? "enabled" : "disabled")}.");
        }

        public static Coroutine Coroutine(IEnumerator routine)
        {
            if (_instance == null)
            {
                Debug.LogWarning("Cannot start coroutine on EchoApp instance because it is not available.");
                return null;
            }
            
            return _instance.StartCoroutine(routine);
        }

        /// <summary>
        /// Returns null when no app exists but throws when the app exists without the system, so
        /// callers can tell "too early" from "misconfigured".
        /// </summary>
        public static T GetSharedSystem<T>() where T : EchoSystem
        {
            if (_instance == null)
            {
                return null;
            }

            T sharedSystem = _instance.GetComponentInChildren<T>();
            if (sharedSystem == null)
            {
                throw new InvalidOperationException($"{_instance.GetType().Name} does not expose a shared system of type {typeof(T).Name} on the game object.");
            }

            return sharedSystem;
        }
    }
}
