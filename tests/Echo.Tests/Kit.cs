using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Echo.Create.UI;
using Echo.Scenario;
using EchoStart;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Echo.Tests
{
    /// <summary>
    /// Shared helpers: the server's seed data, and objects built as a scene or prefab holds them (the project's serialized
    /// references wired), with access to their private fields.
    /// </summary>
    internal static class Kit
    {
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // The seed's pump, valve and display.
        public const string Pump = "e066c614-d33a-4bdf-bbd0-aec772f1b8d2", Valve = "a392a43c-1344-4fcd-94c7-3f25c799f184", Display = "0f5aee35-3c97-481d-adf7-80f2c8c6ff04";

        /// <summary>The seed organisation's database (stubs/Server/data, copied next to the tests).</summary>
        public static JObject Seed => JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ServerSeed", "databases", "echo_demo.json")));

        /// <summary>The seed's first user in its organisation, as Authenticate answers it.</summary>
        public static UserInOrganization DemoUser
        {
            get
            {
                JObject seed = Seed;
                var user = seed.ToObject<UserInOrganization>();
                JsonConvert.PopulateObject(seed["users"][0].ToString(), user);
                return user;
            }
        }

        /// <summary>
        /// Fills the component's unset serialized references of the project's types as a scene would: with the component of
        /// that type on its object or above it, else with a new child holding one (wired in turn); an unset object or empty
        /// array gets a new child. Call it while the object is inactive.
        /// </summary>
        public static T Wire<T>(T component, int depth = 0) where T : Component
        {
            for (Type type = component.GetType(); type != null && type.Assembly == typeof(EchoApp).Assembly; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(Fields | BindingFlags.DeclaredOnly))
                {
                    if (field.IsPublic || field.IsDefined(typeof(SerializeField)))
                    {
                        Type element = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
                        object value = field.GetValue(component);
                        bool unset = value is Array array ? array.Length == 0 : value as UnityEngine.Object == null;
                        if (unset && depth < 4 && (element == typeof(GameObject) || typeof(Component).IsAssignableFrom(element)))
                        {
                            object made = Make(component.transform, field.Name, element, depth);
                            if (made != null)
                            {
                                field.SetValue(component, field.FieldType.IsArray ? MakeArray(element, made) : made);
                            }
                        }
                    }
                }
            }

            return component;
        }

        private static object Make(Transform parent, string name, Type type, int depth)
        {
            for (Transform above = parent; type != typeof(GameObject) && type.Assembly == typeof(EchoApp).Assembly && above != null; above = above.parent)
            {
                if (above.GetComponent(type) is Component existing && existing)
                {
                    return existing;
                }
            }

            // An abstract type (TMP_Text) gets the first concrete one of its library (TextMeshProUGUI).
            type = !type.IsAbstract ? type : type.Assembly == typeof(EchoApp).Assembly ? null : Array.Find(type.Assembly.GetTypes(), t => !t.IsAbstract && type.IsAssignableFrom(t));
            if (type == null)
            {
                return null;
            }

            var child = new GameObject(name, typeof(RectTransform));
            child.transform.SetParent(parent, false);
            return type == typeof(GameObject) ? child : typeof(Transform).IsAssignableFrom(type) ? child.transform : Wire(child.AddComponent(type), depth + 1);
        }

        private static Array MakeArray(Type element, object item)
        {
            Array array = Array.CreateInstance(element, 1);
            array.SetValue(item, 0);
            return array;
        }

        /// <summary>
        /// A new child (a UI object; parent null makes a root) holding a component of the type, wired while inactive and then
        /// activated unless asked not to.
        /// </summary>
        public static T Add<T>(Component parent, string name = null, bool active = true) where T : Component
        {
            var child = new GameObject(name ?? typeof(T).Name, typeof(RectTransform));
            child.SetActive(false);
            child.transform.SetParent(parent ? parent.transform : null, false);
            T component = child.GetComponent<T>() ?? Wire(child.AddComponent<T>());
            child.SetActive(active);
            return component;
        }

        /// <summary>A menu (left inactive) with its default popup and one page, its start page; the test puts its screen on the page.</summary>
        public static TPage Menu<TMenu, TPage>(out TMenu menu) where TMenu : MenuManager<TPage> where TPage : MenuPage
        {
            menu = Add<TMenu>(null, active: false);
            menu.defaultPopup = Popup(menu);
            var page = Add<TPage>(menu, "Page");
            Set(menu, "_pages", new System.Collections.Generic.List<TPage> { page });
            return page;
        }

        /// <summary>
        /// Echo Create's scenario editor on a menu page, opened on the selected scenario; its library information and relation
        /// panels start closed, as in the scene.
        /// </summary>
        public static ScenarioEditorUIManager ScenarioEditor(out CreateMenuManager menu)
        {
            CreateMenuPage page = Menu<CreateMenuManager, CreateMenuPage>(out menu);
            ScenarioEditorUIManager editor = Add<ScenarioEditorUIManager>(page, active: false);
            editor.gameObject.AddComponent<ToggleGroup>();
            editor.RelationEditor.gameObject.SetActive(false);
            Get<CreateLibraryUIManager>(editor, "_libraryUIManager").Information.gameObject.SetActive(false);
            editor.gameObject.SetActive(true);
            menu.gameObject.SetActive(true);
            return editor;
        }

        /// <summary>The relation row prefab: a condition and an action entry of its own, and prefabs of both for the entries it adds.</summary>
        public static RelationListEntry RelationRow()
        {
            RelationListEntry row = Prefab<RelationListEntry>();
            row.gameObject.AddComponent<LayoutElement>();
            Add<RelationConditionListEntry>(Get<Transform>(row, "_conditionsList"));
            Add<RelationActionListEntry>(Get<Transform>(row, "_actionsList"));
            Set(row, "_conditionEntry", Prefab<RelationConditionListEntry>().gameObject);
            Set(row, "_actionEntry", Prefab<RelationActionListEntry>().gameObject);
            return row;
        }

        /// <summary>A prefab (a UI object outside the scene) holding a wired component of the type; the other components are added first.</summary>
        public static T Prefab<T>(params Type[] others) where T : Component
        {
            GameObject prefab = Engine.CreatePrefab(typeof(T).Name);
            prefab.AddComponent<RectTransform>();
            foreach (Type type in others)
            {
                prefab.AddComponent(type);
            }

            return Wire(prefab.AddComponent<T>());
        }

        /// <summary>A scroll view whose content lays out its rows vertically.</summary>
        public static ScrollRect Scroll(ScrollRect scroll)
        {
            scroll.content = Add<VerticalLayoutGroup>(scroll).GetComponent<RectTransform>();
            scroll.viewport = (RectTransform)scroll.transform;
            return scroll;
        }

        /// <summary>A popup that fades itself, as the scenes' popups do.</summary>
        public static Popup Popup(Component parent)
        {
            var popup = new GameObject("Popup", typeof(RectTransform), typeof(CanvasGroup)).AddComponent<Popup>();
            popup.transform.SetParent(parent.transform, false);
            Set(popup, "popupObject", popup.gameObject);
            return Wire(popup);
        }

        /// <summary>An interactable in the loaded scene with one setting shown by a parameter component of the type.</summary>
        public static T Interactable<T>(string identifier, string setting) where T : ParameterComponentBase =>
            Interactable(identifier, identifier, null, (setting, typeof(T))).GetComponentInChildren<T>();

        public static InteractableComponent Interactable(string identifier, string title, params (string setting, Type component)[] settings) =>
            Interactable(identifier, title, null, settings);

        /// <summary>
        /// A tagged interactable as a model scene holds it, with one parameter component per child, wired as a scene would be;
        /// prepare sets what the wiring leaves (an input provider of an abstract type) before the interactable wakes.
        /// </summary>
        public static InteractableComponent Interactable(string identifier, string title, Action<ParameterComponentBase> prepare,
            params (string setting, Type component)[] settings)
        {
            var root = new GameObject(title) { tag = InteractableComponent.TAG_NAME };
            root.SetActive(false);
            var interactable = root.AddComponent<InteractableComponent>();
            Set(interactable.Instance, "_interactableIdentifier", identifier);
            Set(interactable.Instance, "_title", title);
            ParameterComponentBase[] components = settings.Select(s =>
            {
                var child = new GameObject(s.setting);
                child.transform.SetParent(root.transform, false);
                var component = (ParameterComponentBase)child.AddComponent(s.component);
                // A bare composite holds no children; wiring would hand it itself.
                if (!s.component.IsGenericType)
                {
                    Wire(component);
                }

                Set(component.GetBaseInstance(), "title", s.setting);
                prepare?.Invoke(component);
                return component;
            }).ToArray();
            Set(interactable, "_parameterComponents", components);
            root.SetActive(true);
            return interactable;
        }

        public static void Set(object target, string field, object value) => Field(target.GetType(), field).SetValue(target, value);

        public static T Get<T>(object target, string field) => (T)Field(target.GetType(), field).GetValue(target);

        private static FieldInfo Field(Type type, string name) => AppScene.SerializedField(type, name);
    }
}
