// Stand-in for UnityEngine.Object: names, Unity's "a destroyed object equals null", Destroy, Instantiate and Find.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextInstanceId;
        private readonly int _instanceId = Interlocked.Increment(ref _nextInstanceId);
        [SerializeField] private string m_Name = "";
        internal bool destroyed;

        public virtual string name
        {
            // Still readable after destruction here; Unity throws MissingReferenceException for a
            // destroyed object's name.
            get => m_Name;
            set => m_Name = value;
        }

        public override string ToString() => $"{name} ({GetType().FullName})";

        public override int GetHashCode() => _instanceId;

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return IsNull(this);
            }

            return other is Object otherObject && this == otherObject;
        }

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull)
            {
                return aNull && bNull;
            }

            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj))
            {
                Engine.ScheduleDestroy(obj, t);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj))
            {
                Engine.DestroyNow(obj);
            }
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, false, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Engine.Clone(original, parent, worldPositionStays, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Engine.Clone(original, null, false, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Engine.Clone(original, parent, false, position, rotation);
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            return FindObjectsOfType<T>(includeInactive).FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var found = new List<T>();
            foreach (GameObject root in SceneManagement.SceneManager.AllRootObjects())
            {
                foreach (GameObject gameObject in root.SelfAndDescendants())
                {
                    if (!includeInactive && !gameObject.activeInHierarchy)
                    {
                        continue;
                    }

                    if (gameObject is T asT)
                    {
                        found.Add(asT);
                    }

                    foreach (Component component in gameObject.components)
                    {
                        if (component is T match && !component.destroyed)
                        {
                            found.Add(match);
                        }
                    }
                }
            }

            return found.ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.name = "";
            Engine.SendMessage(instance, "Awake");
            Engine.SendMessage(instance, "OnEnable");
            return instance;
        }
    }
}
