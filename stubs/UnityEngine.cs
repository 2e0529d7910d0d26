// Stand-in for the Unity engine (UnityEngine), which can't be had outside the game: a plain object
// model with the members the plugin calls, not the engine. AddComponent calls Awake; the host
// sends Start with GameObject.SendMessage("Start").
// An asset bundle is read from plain UTF-8 text, one asset a line:
//   <id> <name> <Type> [<Type>...]
// A ScriptableObject type makes that one asset; other types are the components of one GameObject.
// Types are found by full name among the loaded assemblies. Each object or component with an
// Entity field gets the line's id as Entity.GUID and its name as Entity.Name. A stream that does
// not parse gives null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
        public static void DontDestroyOnLoad(Object target) { }
    }

    public class ScriptableObject : Object { }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled;
    }

    public class MonoBehaviour : Behaviour { }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        readonly List<GameObject> children = new List<GameObject>();
        GameObject parentObject;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            foreach (var component in components.Select(Attach).ToList()) Call(component, "Awake");
        }

        public GameObject parent
        {
            get => parentObject;
            set { parentObject?.children.Remove(this); parentObject = value; value?.children.Add(this); }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = Attach(type);
            Call(component, "Awake");
            return component;
        }

        Component Attach(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInParent<T>()
        {
            for (var target = this; target != null; target = target.parent)
            {
                var component = target.GetComponent<T>();
                if (component != null) return component;
            }
            return default(T);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() =>
            components.OfType<T>().Concat(children.SelectMany(child => child.GetComponentsInChildren<T>())).ToArray();

        public void SendMessage(string methodName)
        {
            foreach (var component in components.ToList()) Call(component, methodName);
        }

        static void Call(Component component, string methodName) =>
            component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(component, null);
    }

    public static class Application
    {
        public static bool isPlaying => true;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message, Object context) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public class Rigidbody : Component
    {
        const float fixedDeltaTime = .02f;
        public Vector3 velocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (mode == ForceMode.Force || mode == ForceMode.Impulse) force = force * (1f / mass);
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) force = force * fixedDeltaTime;
            velocity = velocity + force;
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public float sqrMagnitude => x * x + y * y + z * z;

        public Vector3 normalized
        {
            get { float magnitude = (float)Math.Sqrt(sqrMagnitude); return magnitude > 1e-5f ? this * (1f / magnitude) : new Vector3(); }
        }

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp((value - a) / (b - a), 0f, 1f) : 0f;

        public static float SmoothStep(float from, float to, float t)
        {
            t = Clamp(t, 0f, 1f);
            t = -2f * t * t * t + 3f * t * t;
            return to * t + from * (1f - t);
        }
    }

    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        readonly List<Object> assets = new List<Object>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var lines = new List<(int id, string name, Type[] types)>();
            foreach (var line in new StreamReader(stream, Encoding.UTF8).ReadToEnd().Split('\n'))
            {
                var parts = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0) continue;
                var types = parts.Skip(2).Select(FindType).ToArray();
                bool asset = types.Length == 1 && typeof(ScriptableObject).IsAssignableFrom(types[0]);
                bool components = types.Length > 0 && types.All(type => typeof(Component).IsAssignableFrom(type));
                if (!int.TryParse(parts[0], out int id) || !(asset || components)) return null;
                lines.Add((id, parts[1], types));
            }
            var bundle = new AssetBundle();
            foreach (var (id, name, types) in lines)
            {
                Object asset = typeof(ScriptableObject).IsAssignableFrom(types[0]) ? (Object)Activator.CreateInstance(types[0]) : new GameObject(name, types);
                asset.name = name;
                foreach (var carrier in asset is GameObject gameObject ? gameObject.components.ToArray<Object>() : new[] { asset })
                {
                    var entity = carrier.GetType().GetField("Entity")?.GetValue(carrier);
                    if (entity == null) continue;
                    var guid = entity.GetType().GetField("GUID");
                    guid.SetValue(entity, Activator.CreateInstance(guid.FieldType, id));
                    entity.GetType().GetField("Name").SetValue(entity, name);
                }
                bundle.assets.Add(asset);
            }
            loaded.Add(bundle);
            return bundle;
        }

        static Type FindType(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetType(name)).FirstOrDefault(type => type != null);

        public T[] LoadAllAssets<T>() where T : Object => assets.OfType<T>().ToArray();

        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (var bundle in loaded) bundle.assets.Clear();
            loaded.Clear();
        }
    }

    public sealed class DisallowMultipleComponent : Attribute { }

    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    public sealed class MinAttribute : Attribute
    {
        public MinAttribute(float min) { }
    }

    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }
}
