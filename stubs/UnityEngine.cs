// A plain stand-in of the Unity engine: only the members that the plug-in, the example and the
// tests call. The engine's first frame is played by AddComponent, and the asset bundle is a text
// list of asset paths whose assets are blank.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        public static implicit operator bool(Object exists) => exists is not null;
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        /// <summary>
        /// Attaches a new component and, standing in for the engine's first frame, runs its Awake
        /// and Start, private ones included.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { name = name, gameObject = this };
            components.Add(component);
            Run(component, "Awake");
            Run(component, "Start");
            return component;
        }

        internal static void Run(object target, string methodName)
        {
            target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// The object's own components, then each child's in the order it was parented, depth
        /// first. Nothing here is inactive, so includeInactive changes nothing.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            return components.OfType<T>()
                .Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive)))
                .ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parent;

        public void SetParent(Transform parent)
        {
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Renderer : Component
    {
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Makes the object and runs its Awake at once, as the engine does.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            var instance = new T();
            GameObject.Run(instance, "Awake");
            return instance;
        }
    }

    public class Shader : Object
    {
    }

    public class Mesh : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class Material : Object
    {
        public Shader shader { get; set; }
    }

    /// <summary>
    /// The bundle's art is missing: its stream is a text list of asset paths, one a line, and each
    /// listed path loads as a blank asset named by the path.
    /// </summary>
    public class AssetBundle : Object
    {
        private readonly HashSet<string> paths;
        private readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        private AssetBundle(IEnumerable<string> paths)
        {
            this.paths = new HashSet<string>(paths);
        }

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var lines = new StreamReader(stream).ReadToEnd().Split('\n');
            return new AssetBundle(lines.Select(line => line.TrimEnd('\r')).Where(line => line.Length > 0));
        }

        /// <summary>
        /// The same asset on every call for one path; null for a path that isn't in the bundle.
        /// </summary>
        public T LoadAsset<T>(string name) where T : Object, new()
        {
            if (!paths.Contains(name))
            {
                return null;
            }
            if (!loaded.TryGetValue(name, out var asset))
            {
                loaded[name] = asset = new T { name = name };
            }
            return asset as T;
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly Dictionary<object, Object> gameAssets = new Dictionary<object, Object>();

        /// <summary>
        /// The game's asset for the key: a blank one named by the key, the same one for the same key.
        /// </summary>
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object, new()
        {
            if (!gameAssets.TryGetValue(key, out var asset))
            {
                gameAssets[key] = asset = new T { name = key.ToString() };
            }
            return new AsyncOperationHandle<T>((T)asset);
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public readonly struct AsyncOperationHandle<TObject>
    {
        private readonly TObject result;

        internal AsyncOperationHandle(TObject result)
        {
            this.result = result;
        }

        public TObject WaitForCompletion() => result;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On
    }
}
