using System;
using System.Collections.Generic;
using UnityEngine;

namespace Echo.Shared
{
    /// <summary>
    /// Finds components on the active game objects of a tag and their children: Provider on the
    /// objects that provide data to scenario content (the app object with its systems, the
    /// scenario synchronizer), Player on the player rigs and player proxies.
    /// </summary>
    public static class TaggedGameObjects
    {
        private const string PROVIDER_TAG = "Provider";

        public static class Provider
        {
            public static T GetComponent<T>(bool includeInactive)
            {
                return Find<T>(PROVIDER_TAG, null, includeInactive);
            }
        }

        public static class Player
        {
            public static T GetComponent<T>(Func<T, bool> predicate, bool includeInactive = false)
            {
                return Find(EchoExplore.PLAYER_TAG, predicate, includeInactive);
            }

            public static T[] GetComponents<T>(bool includeInactive)
            {
                return FindAll<T>(EchoExplore.PLAYER_TAG, includeInactive).ToArray();
            }
        }

        private static T Find<T>(string tag, Func<T, bool> predicate, bool includeInactive)
        {
            foreach (T component in FindAll<T>(tag, includeInactive))
            {
                if (predicate == null || predicate(component))
                {
                    return component;
                }
            }

            return default;
        }

        private static List<T> FindAll<T>(string tag, bool includeInactive)
        {
            var components = new List<T>();
            foreach (GameObject taggedObject in GameObject.FindGameObjectsWithTag(tag))
            {
                foreach (T component in taggedObject.GetComponentsInChildren<T>(includeInactive))
                {
                    // A tagged object below another tagged object is found twice.
                    if (!components.Contains(component))
                    {
                        components.Add(component);
                    }
                }
            }

            return components;
        }
    }
}
