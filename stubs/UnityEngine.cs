// Stand-in for the Unity engine (UnityEngine and its Addressables): a plain tree of GameObjects
// and components with the lifecycle the plug-in relies on. No rendering, no world space, no scenes.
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
        private string objectName = "";
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        // Unity's null check: false for null and for a destroyed object.
        public static implicit operator bool(Object? obj) => obj is not null && !obj.destroyed;

        internal static Object Create(Type type, string name)
        {
            var obj = (Object)Activator.CreateInstance(type);
            obj.name = name;
            return obj;
        }

        /// <summary>
        /// Copies the tree with its components (public fields copied), names the copy
        /// "name(Clone)", and wakes it where it is active in the hierarchy.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            // Start runs in this same call, right after Awake, unlike Unity, which defers Start
            // until just before the component's first frame update.
            var copy = original.Copy();
            copy.name = original.name + "(Clone)";
            copy.transform.SetParent(parent);
            copy.WakeTree();
            return copy;
        }

        /// <summary>
        /// Destruction happens at once, and a GameObject is detached from its parent here. Unity
        /// instead carries out Destroy only at the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            var components = obj is GameObject gameObject
                ? gameObject.GetComponentsInChildren<Component>(true)
                : [(Component)obj];
            foreach (var component in components)
            {
                if (component.awoken)
                    component.Call("OnDestroy");
                component.destroyed = true;
                if (obj is GameObject)
                    component.gameObject.destroyed = true;
            }
            if (obj is GameObject destroyedObject)
                destroyedObject.transform.SetParent(null);
            else
                ((Component)obj).gameObject.components.Remove((Component)obj);
        }

        // No scene is ever unloaded here, so every object already outlives scene loads.
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = [];

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // No OnEnable or OnDisable is ever called here, unlike Unity.
            activeSelf = value;
            WakeTree();
        }

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T));
            Attach(component);
            if (activeInHierarchy)
                component.Wake();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => transform.SelfAndDescendants()
            .Where(t => includeInactive || t.gameObject.activeInHierarchy)
            .SelectMany(t => t.gameObject.components.OfType<T>())
            .ToArray();

        private void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        internal GameObject Copy()
        {
            var copy = new GameObject(name) { activeSelf = activeSelf };
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localScale = transform.localScale;
            foreach (var component in components.Where(c => c is not Transform))
            {
                var type = component.GetType();
                var componentCopy = (Component)Activator.CreateInstance(type);
                // Values are copied as they are, so a reference to an object inside the original
                // tree still points into the original. Unity's Instantiate points such references
                // at the matching copy, and it also copies non-public serialized fields, which
                // this copy skips.
                foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                    field.SetValue(componentCopy, field.GetValue(component));
                copy.Attach(componentCopy);
            }
            for (var i = 0; i < transform.childCount; i++)
                transform.GetChild(i).gameObject.Copy().transform.SetParent(copy.transform);
            return copy;
        }

        // Unity wakes the components that have become active in the hierarchy.
        internal void WakeTree()
        {
            foreach (var component in GetComponentsInChildren<Component>(false))
                component.Wake();
        }
    }

    public class Component : Object
    {
        internal bool awoken;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) is not null;

        public T GetComponentInParent<T>()
        {
            for (var current = transform; current is not null; current = current.parent)
            {
                if (current.GetComponent<T>() is T component)
                    return component;
            }
            return default;
        }

        // Awake, then Start, once, whatever their visibility.
        internal void Wake()
        {
            if (awoken || destroyed)
                return;
            awoken = true;
            Call("Awake");
            Call("Start");
        }

        internal void Call(string method) => GetType()
            .GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
            ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        private readonly List<Transform> children = [];

        public Vector3 localPosition = Vector3.zero;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get; private set; }
        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// Local position and scale are kept as they are, unlike Unity's SetParent(parent), which
        /// by default keeps the world position and adjusts the local values.
        /// </summary>
        public void SetParent(Transform? newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        /// <summary>Finds a descendant by a '/' separated path of child names.</summary>
        public Transform Find(string path)
        {
            var current = this;
            foreach (var childName in path.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.name == childName);
                if (current is null)
                    return null;
            }
            return current;
        }

        internal IEnumerable<Transform> SelfAndDescendants() => children.SelectMany(c => c.SelfAndDescendants()).Prepend(this);
    }

    public struct Vector3(float x, float y, float z)
    {
        public float x = x;
        public float y = y;
        public float z = z;

        public static Vector3 zero => new(0f, 0f, 0f);
        public static Vector3 one => new(1f, 1f, 1f);

        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);

        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Create(typeof(T), "");
    }

    public class Shader : Object
    {
    }

    public class Material : Object
    {
        public Shader shader;
    }

    public class Mesh : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class Renderer : Component
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones = [];
    }

    /// <summary>
    /// A bundle read from a list of asset names, one a line. Each asset is an empty object of the
    /// type asked for, named after its file, the same object every time its name is asked for.
    /// </summary>
    public class AssetBundle : Object
    {
        private static readonly List<AssetBundle> loaded = [];
        private readonly Dictionary<string, Object?> assets = [];

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            using (var reader = new StreamReader(stream))
            {
                for (var line = reader.ReadLine(); line is not null; line = reader.ReadLine())
                {
                    var assetName = line.Trim();
                    if (assetName.Length > 0)
                        bundle.assets[assetName] = null;
                }
            }
            loaded.Add(bundle);
            return bundle;
        }

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => loaded;

        public T LoadAsset<T>(string name) where T : Object
        {
            if (!assets.TryGetValue(name, out var asset))
                return null;
            var fileName = name.Substring(name.LastIndexOfAny(['/', '\\']) + 1);
            return (T)(assets[name] = asset ?? Create(typeof(T), Path.GetFileNameWithoutExtension(fileName)));
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
    }
}

namespace UnityEngine.AddressableAssets
{
    /// <summary>The game's assets: one object per key, named by the key.</summary>
    public static class Addressables
    {
        private static readonly Dictionary<object, Object> assets = [];

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object
        {
            // Any key yields an object here, unlike Unity's Addressables, where an unknown key
            // makes the load fail.
            if (!assets.TryGetValue(key, out var asset))
                assets[key] = asset = Object.Create(typeof(T), key.ToString());
            return new AsyncOperationHandle<T>((T)asset);
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public readonly struct AsyncOperationHandle<T>(T result)
    {
        public T WaitForCompletion() => result;
    }
}
