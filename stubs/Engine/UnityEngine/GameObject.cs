// Stand-in for UnityEngine.GameObject: components, activation, tags, layers and the scene it lives in.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private Scene _scene;
        internal bool isAsset;
        [SerializeField] private bool m_IsActive = true;
        [SerializeField] private string m_Tag = "Untagged";
        [SerializeField] private int m_Layer;

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, bool asAsset)
        {
            this.name = name;
            isAsset = asAsset;
            AttachComponent(new Transform());
            if (!asAsset)
            {
                SetScene(SceneManager.GetActiveScene());
            }
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => m_IsActive;

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !m_IsActive)
                {
                    return false;
                }

                Transform parent = transform.parent;
                return parent != null ? parent.gameObject.activeInHierarchy : !isAsset;
            }
        }

        public string tag
        {
            get => m_Tag;
            // Any string is stored here, unlike Unity, which throws when the tag is not defined in
            // the tag manager.
            set => m_Tag = value;
        }

        public int layer
        {
            get => m_Layer;
            // Any int is kept here, unlike Unity, which rejects a layer outside 0 to 31 with an
            // error.
            set => m_Layer = value;
        }

        public Scene scene => transform.parent != null ? transform.root.gameObject._scene : _scene;

        public bool CompareTag(string tag) => m_Tag == tag;

        public void SendMessage(string methodName, object value = null)
        {
            foreach (Component component in components.ToList())
            {
                // Disabled behaviours are skipped here, unlike Unity, which also sends the message
                // to disabled scripts.
                if (component is Behaviour behaviour && behaviour.enabled && !component.destroyed)
                {
                    Engine.SendMessage(component, methodName, value, true);
                }
            }
        }

        public void SetActive(bool value)
        {
            if (m_IsActive == value)
            {
                return;
            }

            m_IsActive = value;
            Engine.RefreshActivation(this);
        }

        internal void SetActiveSilently(bool value) => m_IsActive = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType, true);
            if (component is Transform replacement)
            {
                if (components[0].GetType() != typeof(Transform))
                {
                    return null;
                }

                replacement.owner = this;
                transform.MoveTo(replacement);
                components[0] = replacement;
                return replacement;
            }

            AttachComponent(component);
            Engine.RefreshActivation(this);
            return component;
        }

        internal void AttachComponent(Component component)
        {
            component.owner = this;
            components.Add(component);
            Engine.RegisterComponent(component);
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public Component[] GetComponents(Type type) => components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return SelfAndDescendants()
                .Where(g => includeInactive || g.activeInHierarchy)
                .SelectMany(g => g.GetComponents<T>())
                .ToArray();
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform current = transform; current != null; current = current.parent)
            {
                if (!includeInactive && !current.gameObject.activeInHierarchy)
                {
                    continue;
                }

                T found = current.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }

            return default;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // An undefined tag gives an empty array here, unlike Unity, which throws.
            return SceneManager.AllRootObjects()
                .SelectMany(r => r.SelfAndDescendants())
                .Where(g => g.activeInHierarchy && g.CompareTag(tag))
                .ToArray();
        }

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform child in transform.children.ToArray())
            {
                foreach (GameObject descendant in child.gameObject.SelfAndDescendants())
                {
                    yield return descendant;
                }
            }
        }

        internal void SetScene(Scene newScene)
        {
            foreach (GameObject gameObject in SelfAndDescendants())
            {
                gameObject._scene = newScene;
            }
        }
    }
}
