// Stand-in for UnityEngine.SceneManagement: scenes are not written, so a scene loads as an empty named scene.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene : IEquatable<Scene>
    {
        internal int handle;

        internal Scene(int handle)
        {
            this.handle = handle;
        }

        public string name => SceneManager.Find(handle)?.name;
        public bool isLoaded => SceneManager.Find(handle)?.loaded ?? false;

        public GameObject[] GetRootGameObjects() => SceneManager.RootsOf(this).ToArray();

        public bool Equals(Scene other) => handle == other.handle;
        public override bool Equals(object obj) => obj is Scene other && Equals(other);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
    }

    public static class SceneManager
    {
        internal class SceneRecord
        {
            public int handle;
            public string name;
            public bool loaded;
        }

        private static readonly List<SceneRecord> _scenes = new List<SceneRecord>();
        private static int _nextHandle = 1;
        private static int _activeHandle;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        internal static SceneRecord Find(int handle) => _scenes.FirstOrDefault(s => s.handle == handle);

        internal static void Reset(string firstSceneName)
        {
            _scenes.Clear();
            _activeHandle = CreateScene(firstSceneName).handle;
        }

        /// <summary>Makes a loaded, empty scene at once (the engine's start and Addressables use it).</summary>
        internal static Scene CreateScene(string name)
        {
            var record = new SceneRecord { handle = _nextHandle++, name = name, loaded = true };
            _scenes.Add(record);
            return new Scene(record.handle);
        }

        internal static IEnumerable<GameObject> AllRootObjects()
        {
            return Engine.AllGameObjects().Where(g => g.transform.parent == null && g.scene.isLoaded);
        }

        internal static IEnumerable<GameObject> RootsOf(Scene scene)
        {
            return Engine.AllGameObjects().Where(g => g.transform.parent == null && g.scene == scene);
        }

        internal static int RootIndex(GameObject gameObject) => RootsOf(gameObject.scene).ToList().IndexOf(gameObject);

        public static Scene GetActiveScene() => new Scene(_activeHandle);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded)
            {
                return false;
            }

            _activeHandle = scene.handle;
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            SceneRecord record = _scenes.FirstOrDefault(s => s.loaded && s.name == name);
            return new Scene(record?.handle ?? 0);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var operation = new AsyncOperation();
            Engine.AddProcess(() =>
            {
                if (!operation.allowSceneActivation)
                {
                    operation.progress = 0.9f;
                    return false;
                }

                FinishLoad(sceneName, mode);
                operation.SetDone();
                return true;
            });
            return operation;
        }

        internal static Scene FinishLoad(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneRecord record in _scenes.Where(s => s.loaded).ToList())
                {
                    Unload(new Scene(record.handle));
                }
            }

            Scene scene = CreateScene(sceneName);
            if (mode == LoadSceneMode.Single)
            {
                _activeHandle = scene.handle;
            }

            sceneLoaded?.Invoke(scene, mode);
            return scene;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.isLoaded)
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }

            // Unity refuses to unload the last loaded scene; this stub has no such check, so it
            // unloads it and leaves no active scene.
            var operation = new AsyncOperation();
            Engine.AddProcess(() =>
            {
                Unload(scene);
                operation.SetDone();
                return true;
            });
            return operation;
        }

        internal static void Unload(Scene scene)
        {
            SceneRecord record = Find(scene.handle);
            if (record == null || !record.loaded)
            {
                return;
            }

            foreach (GameObject root in RootsOf(scene).ToList())
            {
                Engine.DestroyNow(root);
            }

            record.loaded = false;
            _scenes.Remove(record);
            if (_activeHandle == scene.handle)
            {
                _activeHandle = _scenes.FirstOrDefault(s => s.loaded)?.handle ?? 0;
            }

            sceneUnloaded?.Invoke(scene);
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent != null || !scene.isLoaded)
            {
                throw new ArgumentException("Only root game objects can be moved to a loaded scene.");
            }

            go.SetScene(scene);
        }
    }
}
