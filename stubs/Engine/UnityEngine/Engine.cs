// Stand-in for the Unity player loop (not an API of Unity's): it creates and destroys objects, calls the
// life-cycle messages, runs coroutines and Invoke timers, and advances Time. The start and the tests tick it.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        private class InvokeTimer
        {
            public MonoBehaviour owner;
            public string method;
            public float due;
            public float repeat;
        }

        private static readonly List<GameObject> _gameObjects = new List<GameObject>();
        private static readonly List<Component> _components = new List<Component>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<InvokeTimer> _invokes = new List<InvokeTimer>();
        private static readonly List<Func<bool>> _processes = new List<Func<bool>>();
        private static readonly List<(Object target, float time)> _destroyQueue = new List<(Object, float)>();
        private static readonly ConcurrentQueue<Action> _posted = new ConcurrentQueue<Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();
        private static float _fixedAccumulator;

        /// <summary>Write Debug logs to the console (on by default).</summary>
        public static bool LogToConsole { get; set; } = true;
        public static bool IsQuitting { get; internal set; }

        /// <summary>Raised by Reset so that each stand-in clears its static state.</summary>
        public static event Action Resetting;

        static Engine()
        {
            SceneManager.Reset("Main");
        }

        /// <summary>Destroys every object, clears all state and opens one empty scene of this name.</summary>
        public static void Reset(string sceneName)
        {
            foreach (GameObject gameObject in _gameObjects.Where(g => g.transform.parent == null).ToList())
            {
                DestroyNow(gameObject);
            }

            _gameObjects.Clear();
            _components.Clear();
            _coroutines.Clear();
            _invokes.Clear();
            _processes.Clear();
            _destroyQueue.Clear();
            while (_posted.TryDequeue(out _))
            {
            }

            Time.time = Time.unscaledTime = Time.fixedTime = 0f;
            Time.deltaTime = Time.unscaledDeltaTime = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            _fixedAccumulator = 0f;
            IsQuitting = false;
            Debug.unityLogger = new Logger();
            SceneManager.Reset(sceneName);
            Resetting?.Invoke();
        }

        /// <summary>A prefab: an object outside every scene whose components get no life cycle until it is instantiated.</summary>
        public static GameObject CreatePrefab(string name) => new GameObject(name, true);

        /// <summary>Queues work from any thread to run on the engine's thread at the start of the next tick.</summary>
        public static void Post(Action action) => _posted.Enqueue(action);

        /// <summary>Runs one frame.</summary>
        public static void Tick(float deltaTime = 1f / 60f)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            // Unity caps a frame's delta at Time.maximumDeltaTime, but this stub does not. One
            // long tick therefore owes many fixed steps: Tick(1f) at a fixed step of 0.02 s runs
            // FixedUpdate about 50 times.
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;

            while (_posted.TryDequeue(out Action action))
            {
                Guard(action);
            }

            foreach (Func<bool> process in _processes.ToList())
            {
                bool done = true;
                Guard(() => done = process());
                if (done)
                {
                    _processes.Remove(process);
                }
            }

            foreach (Component component in Running())
            {
                if (!component.started && ShouldRun(component))
                {
                    component.started = true;
                    if (SendMessage(component, "Start") is IEnumerator routine)
                    {
                        ((MonoBehaviour)component).StartCoroutine(routine);
                    }
                }
            }

            _fixedAccumulator += Time.deltaTime;
            while (_fixedAccumulator >= Time.fixedDeltaTime)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                // Inside FixedUpdate, Unity reports Time.deltaTime as fixedDeltaTime. Here it
                // keeps the frame's scaled delta.
                SendToRunning("FixedUpdate");
                StepCoroutines(Phase.FixedUpdate);
            }

            SendToRunning("Update");
            StepCoroutines(Phase.Update);
            RunInvokes();
            SendToRunning("LateUpdate");
            StepCoroutines(Phase.EndOfFrame);
            ProcessDestroyQueue();
        }

        /// <summary>Ticks until the condition holds, sleeping a little each frame so real I/O can finish. False on timeout.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 10f, float deltaTime = 1f / 60f)
        {
            DateTime deadline = DateTime.UtcNow.AddSeconds(maxSeconds);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline)
                {
                    return false;
                }

                Tick(deltaTime);
                Thread.Sleep(1);
            }

            return true;
        }

        /// <summary>Calls the assembly's [RuntimeInitializeOnLoadMethod] static methods, as the player does at start.</summary>
        public static void RunStartupMethods(Assembly assembly)
        {
            foreach (MethodInfo method in assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
            {
                if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false))
                {
                    method.Invoke(null, null);
                }
            }
        }

        /// <summary>Runs the given number of frames.</summary>
        public static void RunFrames(int frames, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < frames; i++)
            {
                Tick(deltaTime);
            }
        }

        internal static IEnumerable<GameObject> AllGameObjects() => _gameObjects.Where(g => !g.destroyed);

        internal static void AddProcess(Func<bool> process) => _processes.Add(process);

        internal static void RegisterComponent(Component component)
        {
            if (component is Transform)
            {
                if (!component.owner.isAsset)
                {
                    _gameObjects.Add(component.owner);
                }

                return;
            }

            FillSerializedDefaults(component, 0);
            if (!component.owner.isAsset)
            {
                int order = ExecutionOrder(component.GetType());
                int index = _components.FindLastIndex(c => ExecutionOrder(c.GetType()) <= order);
                _components.Insert(index + 1, component);
            }
        }

        /// <summary>Unity's serializer leaves no serialized string, list, array or serializable class null.</summary>
        private static void FillSerializedDefaults(object target, int depth)
        {
            // Nested classes are filled down to depth 6 only. Unity's serializer allows ten
            // levels.
            for (Type type = target.GetType(); depth < 7 && type != null && type != typeof(Object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(field) || field.GetValue(target) != null)
                    {
                        continue;
                    }

                    Type fieldType = field.FieldType;
                    object value = null;
                    if (fieldType == typeof(string))
                    {
                        value = "";
                    }
                    else if (fieldType.IsArray)
                    {
                        value = Array.CreateInstance(fieldType.GetElementType(), 0);
                    }
                    else if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>)
                        || fieldType.IsClass && !fieldType.IsAbstract && fieldType.IsSerializable && !typeof(Object).IsAssignableFrom(fieldType)
                            && !typeof(Delegate).IsAssignableFrom(fieldType) && !(fieldType.Namespace ?? "").StartsWith("System"))
                    {
                        value = fieldType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                            ? Activator.CreateInstance(fieldType, true)
                            : null;
                        if (value != null)
                        {
                            FillSerializedDefaults(value, depth + 1);
                        }
                    }

                    if (value != null)
                    {
                        field.SetValue(target, value);
                    }
                }
            }
        }

        private static int ExecutionOrder(Type type) => type.GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;

        private static IEnumerable<Component> Running() => _components.Where(c => !c.destroyed).ToList();

        private static bool ShouldRun(Component component)
        {
            return !component.destroyed && component.enableDelivered && component is Behaviour behaviour && behaviour.enabled;
        }

        private static void SendToRunning(string message)
        {
            foreach (Component component in Running())
            {
                if (component.started && ShouldRun(component))
                {
                    SendMessage(component, message);
                }
            }
        }

        internal static void SendToAll(string message)
        {
            foreach (Component component in Running())
            {
                if (component.awoken)
                {
                    SendMessage(component, message);
                }
            }
        }

        /// <summary>Calls a life-cycle method by name, as Unity does; an exception is logged, not thrown.</summary>
        internal static object SendMessage(object target, string message, object argument = null, bool hasArgument = false)
        {
            MethodInfo method = FindMessage(target.GetType(), message, hasArgument);
            if (method == null)
            {
                return null;
            }

            try
            {
                return method.Invoke(target, hasArgument && method.GetParameters().Length == 1 ? new[] { argument } : null);
            }
            catch (TargetInvocationException exception)
            {
                Debug.LogException(exception.InnerException ?? exception);
                return null;
            }
        }

        private static MethodInfo FindMessage(Type type, string message, bool hasArgument)
        {
            if (_messages.TryGetValue((type, message + hasArgument), out MethodInfo cached))
            {
                return cached;
            }

            MethodInfo found = null;
            for (Type current = type; current != null && current != typeof(Object) && found == null; current = current.BaseType)
            {
                found = current.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == message && m.GetParameters().Length <= (hasArgument ? 1 : 0))
                    .OrderByDescending(m => m.GetParameters().Length)
                    .FirstOrDefault();
            }

            _messages[(type, message + hasArgument)] = found;
            return found;
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        /// <summary>Brings the object's subtree to its activation state: Awake, OnEnable and OnDisable as Unity calls them.</summary>
        internal static void RefreshActivation(GameObject gameObject, bool recurse = true)
        {
            if (gameObject.destroyed)
            {
                return;
            }

            bool active = gameObject.activeInHierarchy;
            foreach (Component component in gameObject.components.ToList())
            {
                if (component.destroyed || component is Transform)
                {
                    continue;
                }

                if (active && !component.awoken)
                {
                    component.awoken = true;
                    SendMessage(component, "Awake");
                }

                bool shouldBeEnabled = gameObject.activeInHierarchy && component.awoken && !component.destroyed && (!(component is Behaviour behaviour) || behaviour.enabled);
                if (shouldBeEnabled && !component.enableDelivered)
                {
                    component.enableDelivered = true;
                    SendMessage(component, "OnEnable");
                }
                else if (!shouldBeEnabled && component.enableDelivered)
                {
                    component.enableDelivered = false;
                    SendMessage(component, "OnDisable");
                }
            }

            if (!gameObject.activeInHierarchy)
            {
                _coroutines.RemoveAll(c => c.owner.owner == gameObject);
            }

            if (recurse)
            {
                foreach (Transform child in gameObject.transform.children.ToList())
                {
                    RefreshActivation(child.gameObject);
                }
            }
        }

        internal static void ScheduleDestroy(Object target, float delay)
        {
            _destroyQueue.Add((target, Time.time + delay));
        }

        private static void ProcessDestroyQueue()
        {
            foreach ((Object target, float time) entry in _destroyQueue.ToList())
            {
                if (entry.time <= Time.time)
                {
                    _destroyQueue.Remove(entry);
                    DestroyNow(entry.target);
                }
            }
        }

        internal static void DestroyNow(Object target)
        {
            if (target.destroyed)
            {
                return;
            }

            switch (target)
            {
                case GameObject gameObject:
                    foreach (Transform child in gameObject.transform.children.ToList())
                    {
                        DestroyNow(child.gameObject);
                    }

                    foreach (Component component in gameObject.components.Skip(1).Reverse().ToList())
                    {
                        DestroyComponent(component);
                    }

                    gameObject.transform.DetachFromParent();
                    gameObject.transform.destroyed = true;
                    gameObject.destroyed = true;
                    _gameObjects.Remove(gameObject);
                    break;
                case Transform transform:
                    DestroyNow(transform.gameObject);
                    break;
                case Component component:
                    DestroyComponent(component);
                    component.owner.components.Remove(component);
                    break;
                default:
                    SendMessage(target, "OnDestroy");
                    target.destroyed = true;
                    break;
            }
        }

        private static void DestroyComponent(Component component)
        {
            if (component.enableDelivered)
            {
                component.enableDelivered = false;
                SendMessage(component, "OnDisable");
            }

            if (component.awoken)
            {
                SendMessage(component, "OnDestroy");
            }

            component.destroyed = true;
            _components.Remove(component);
            _coroutines.RemoveAll(c => c.owner == component);
            _invokes.RemoveAll(i => i.owner == component);
        }

        #region Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            _coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine coroutine)
        {
            if (coroutine != null && coroutine.owner == owner)
            {
                coroutine.finished = true;
                _coroutines.Remove(coroutine);
            }
        }

        private enum Phase
        {
            FixedUpdate,
            Update,
            EndOfFrame
        }

        private static bool IsDue(Coroutine coroutine, Phase phase)
        {
            switch (coroutine.waitingFor)
            {
                case WaitForFixedUpdate _:
                    return phase == Phase.FixedUpdate;
                case WaitForEndOfFrame _:
                    return phase == Phase.EndOfFrame;
                case WaitForSeconds _:
                    return phase == Phase.Update && Time.time >= coroutine.resumeAt;
                case AsyncOperation operation:
                    return phase == Phase.Update && operation.isDone;
                case Coroutine other:
                    return phase == Phase.Update && other.finished;
                default:
                    return phase == Phase.Update && coroutine.lastStepFrame < Time.frameCount;
            }
        }

        private static void StepCoroutines(Phase phase)
        {
            foreach (Coroutine coroutine in _coroutines.ToList())
            {
                if (coroutine.finished || coroutine.owner.destroyed || !coroutine.owner.gameObject.activeInHierarchy)
                {
                    _coroutines.Remove(coroutine);
                }
                else if (IsDue(coroutine, phase))
                {
                    Step(coroutine);
                }
            }
        }

        private static void Step(Coroutine coroutine)
        {
            coroutine.lastStepFrame = Time.frameCount;
            while (true)
            {
                IEnumerator top = coroutine.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                    more = false;
                    coroutine.stack.Clear();
                }

                if (!more)
                {
                    if (coroutine.stack.Count > 0)
                    {
                        coroutine.stack.Pop();
                    }

                    if (coroutine.stack.Count == 0)
                    {
                        coroutine.finished = true;
                        _coroutines.Remove(coroutine);
                        return;
                    }

                    continue;
                }

                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    coroutine.stack.Push(nested);
                    continue;
                }

                coroutine.waitingFor = yielded;
                if (yielded is WaitForSeconds wait)
                {
                    coroutine.resumeAt = Time.time + wait.seconds;
                }

                return;
            }
        }

        #endregion

        #region Invoke

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            _invokes.Add(new InvokeTimer { owner = owner, method = method, due = Time.time + time, repeat = repeat });
        }

        private static void RunInvokes()
        {
            foreach (InvokeTimer timer in _invokes.ToList())
            {
                if (timer.due > Time.time || !timer.owner.gameObject.activeInHierarchy)
                {
                    continue;
                }

                if (timer.repeat > 0f)
                {
                    timer.due += timer.repeat;
                }
                else
                {
                    _invokes.Remove(timer);
                }

                SendMessage(timer.owner, timer.method);
            }
        }

        #endregion

        #region Instantiate

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }

            GameObject sourceObject = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceObject == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<object, object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<object, object>();
            GameObject root = CopyHierarchy(sourceObject, map);
            root.name = sourceObject.name + "(Clone)";
            foreach (KeyValuePair<object, object> pair in map.ToList())
            {
                if (pair.Key is Component sourceComponent)
                {
                    CopyFields(sourceComponent, pair.Value, map);
                }
            }

            if (parent != null)
            {
                root.transform.SetParent(parent, worldPositionStays);
            }

            if (position.HasValue)
            {
                root.transform.position = position.Value;
                root.transform.rotation = rotation.Value;
            }

            RefreshActivation(root);
            return (Object)map[original];
        }

        private static GameObject CopyHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name, false);
            copy.SetActiveSilently(source.activeSelf);
            copy.tag = source.tag;
            copy.layer = source.layer;
            map[source] = copy;
            if (!(source.transform.GetType() == typeof(Transform)))
            {
                copy.AddComponent(source.transform.GetType());
            }

            map[source.transform] = copy.transform;
            foreach (Component component in source.components.Skip(1))
            {
                var componentCopy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.AttachComponent(componentCopy);
                map[component] = componentCopy;
            }

            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CopyHierarchy(child.gameObject, map);
                childCopy.transform.SetParentSilently(copy.transform);
            }

            return copy;
        }

        private static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            for (Type type = source.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value;
                    if (IsSerialized(field) && (value = CopyValue(field.GetValue(source), map)) != NotCopied)
                    {
                        field.SetValue(target, value);
                    }
                }
            }
        }

        private static bool IsSerialized(FieldInfo field)
        {
            if (field.IsInitOnly || field.IsNotSerialized || field.Name == "m_Name")
            {
                return false;
            }

            return field.IsPublic || field.IsDefined(typeof(SerializeField), false);
        }

        private static readonly object NotCopied = new object();

        /// <summary>A copy as Unity's serializer makes it; NotCopied for what Unity does not serialize (the field keeps its initial value).</summary>
        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object unityObject:
                    return map.TryGetValue(unityObject, out object mapped) ? mapped : unityObject;
                case string _:
                    return value;
                // Unity's serializer skips nested collections, such as an array of arrays or a
                // list of lists. Here every level is copied.
                case Array array:
                    Array arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                    }

                    return arrayCopy;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        listCopy.Add(CopyValue(item, map));
                    }

                    return listCopy;
            }

            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is decimal)
            {
                return value;
            }

            if (!type.IsSerializable || type.Namespace != null && type.Namespace.StartsWith("System") || value is Delegate)
            {
                return type.IsValueType ? value : NotCopied;
            }

            // Without SerializeReference, Unity rebuilds a plain serializable field as its
            // declared type, which drops a subclass. This copy keeps the value's runtime type.
            object copy = type.IsValueType ? value : Activator.CreateInstance(type, true);
            CopyFields(value, copy, map);
            return copy;
        }

        #endregion
    }
}
