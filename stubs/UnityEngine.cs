/*
 * Stand-in for the Unity engine, not the engine itself: the members that src/OilGuages.cs calls,
 * plus the few that the host's part (example/, tests/) needs to play the engine's role. There is
 * no rendering, no physics and no clock; the host steps a frame with Frame.Step().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Base of everything the engine owns. As in the engine, a destroyed object compares equal to
    /// null.
    /// </summary>
    public class Object
    {
        public string name;
        [NonSerialized] internal bool destroyed;
        static readonly List<Object> toDestroy = new List<Object>();

        public static bool operator ==(Object a, Object b)
        {
            return ReferenceEquals(a, b)
                || (a is null || a.destroyed) && (b is null || b.destroyed);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// A copy of the whole hierarchy at the given place, as a root. The copy's behaviours
        /// start in a later frame step.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation)
            where T : Object
        {
            var copy = Copy((GameObject)(Object)original);
            copy.transform.localPosition = position;
            copy.transform.localRotation = rotation;
            return (T)(Object)copy;
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays)
            where T : Object
        {
            var copy = Copy((GameObject)(Object)original);
            copy.transform.SetParent(parent, worldPositionStays);
            return (T)(Object)copy;
        }

        /// <summary>
        /// Takes effect at the end of the frame step.
        /// </summary>
        public static void Destroy(Object obj)
        {
            toDestroy.Add(obj);
        }

        /// <summary>
        /// There is no clock here, so any delay ends with the current frame step.
        /// </summary>
        public static void Destroy(Object obj, float t)
        {
            Destroy(obj);
        }

        internal static void DestroyPending()
        {
            foreach (var obj in toDestroy.ToList()) obj.DestroyNow();
            toDestroy.Clear();
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
        }

        // Copies every object and component first, so that the field copy can point references
        // that lead inside the original at their copies.
        static GameObject Copy(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(original, map);
            foreach (var pair in map)
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CopyTree(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name);
            copy.SetActive(original.activeSelf);
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (var component in original.components.Where(c => !(c is Transform)))
                map[component] = copy.Add(component.GetType());
            foreach (var child in original.transform.children)
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        // Copies what the engine serializes: every field not marked NonSerialized.
        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var type = from.GetType(); type != null; type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public
                        | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!field.IsNotSerialized)
                        field.SetValue(to, CopyValue(field.GetValue(from), map));
        }

        // Engine objects inside the copied hierarchy become their copies, those outside it (such
        // as materials) stay shared; arrays and plain classes are copied with their contents.
        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType) return value;
            if (value is Object obj) return map.TryGetValue(obj, out var copy) ? copy : obj;
            if (value is Array array)
            {
                var copied = (Array)array.Clone();
                for (var i = 0; i < array.Length; i++)
                    copied.SetValue(CopyValue(array.GetValue(i), map), i);
                return copied;
            }
            var plain = Activator.CreateInstance(value.GetType(), true);
            CopyFields(value, plain, map);
            return plain;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
            transform = (Transform)Add(typeof(Transform));
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy =>
            activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component => (T)Add(typeof(T));

        internal Component Add(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.owner = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponents<T>() where T : Component => components.OfType<T>().ToArray();

        /// <summary>
        /// The object itself always, then its children that are active in the hierarchy (or all,
        /// with includeInactive), depth first.
        /// </summary>
        public T GetComponentInChildren<T>(bool includeInactive = false) where T : Component
        {
            return GetComponent<T>() ?? transform.children
                .Where(child => includeInactive || child.gameObject.activeInHierarchy)
                .Select(child => child.gameObject.GetComponentInChildren<T>(includeInactive))
                .FirstOrDefault(found => found != null);
        }

        internal override void DestroyNow()
        {
            base.DestroyNow();
            all.Remove(this);
            transform.parent?.children.Remove(transform);
            foreach (var child in transform.children.ToList()) child.gameObject.DestroyNow();
            foreach (var component in components) component.destroyed = true;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;

        public T GetComponent<T>() where T : Component => owner.GetComponent<T>();

        /// <summary>
        /// The object itself, then its parents.
        /// </summary>
        public T GetComponentInParent<T>() where T : Component
        {
            return GetComponent<T>() ?? transform.parent?.GetComponentInParent<T>();
        }

        public bool TryGetComponent<T>(out T component) where T : Component
        {
            component = GetComponent<T>();
            return component != null;
        }

        internal override void DestroyNow()
        {
            base.DestroyNow();
            owner.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        [NonSerialized] internal bool startCalled;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    /// <summary>
    /// The host's frame: the engine's own loop, stepped by hand.
    /// </summary>
    public static class Frame
    {
        /// <summary>
        /// Start on each enabled behaviour of an active object that has not started, then Update
        /// on each started one, then the destroys of the frame. What is made during the step
        /// starts in the next one.
        /// </summary>
        public static void Step()
        {
            var behaviours = GameObject.all.SelectMany(g => g.components).OfType<Behaviour>().ToList();
            foreach (var behaviour in behaviours.Where(b => !b.startCalled))
                if (Runs(behaviour))
                {
                    behaviour.startCalled = true;
                    Call(behaviour, "Start");
                }
            foreach (var behaviour in behaviours.Where(b => b.startCalled))
                if (Runs(behaviour)) Call(behaviour, "Update");
            Object.DestroyPending();
        }

        static bool Runs(Behaviour behaviour)
        {
            return behaviour.enabled && behaviour.gameObject.activeInHierarchy;
        }

        // As the engine does, an error in one behaviour is logged and the frame goes on.
        static void Call(Behaviour behaviour, string message)
        {
            var method = behaviour.GetType().GetMethod(message,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, Type.EmptyTypes, null);
            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        internal Quaternion localRotation = Quaternion.identity;
        [NonSerialized] Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        public Transform parent => parentTransform;
        public Vector3 position => parent == null
            ? localPosition
            : parent.position + parent.rotation * Vector3.Scale(parent.lossyScale, localPosition);
        public Quaternion rotation => parent == null ? localRotation : parent.rotation * localRotation;
        Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public void SetParent(Transform newParent)
        {
            SetParent(newParent, true);
        }

        /// <summary>
        /// With worldPositionStays the object keeps its place in the world, otherwise its local
        /// values.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (worldPositionStays)
            {
                var place = position;
                var turn = rotation;
                var scale = lossyScale;
                var back = newParent == null ? Quaternion.identity : Quaternion.Inverse(newParent.rotation);
                var origin = newParent == null ? new Vector3(0, 0, 0) : newParent.position;
                var size = newParent == null ? new Vector3(1, 1, 1) : newParent.lossyScale;
                localRotation = back * turn;
                localPosition = Vector3.Divide(back * (place - origin), size);
                localScale = Vector3.Divide(scale, size);
            }
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }

        /// <summary>
        /// A direct child by name, or null.
        /// </summary>
        public Transform Find(string childName) =>
            children.FirstOrDefault(child => child.gameObject.name == childName);

        /// <summary>
        /// Turns the object around its own axes, in degrees.
        /// </summary>
        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }
    }

    public class Renderer : Component
    {
        public Material material;
        public bool enabled = true;
        public ReflectionProbeUsage reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Mesh : Object
    {
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Texture : Object
    {
    }

    /// <summary>
    /// A shader's properties by name; mainTexture and color are _MainTex and _Color, as in the
    /// engine. A whole number is kept as a float, as the engine keeps it.
    /// </summary>
    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly HashSet<string> keywords = new HashSet<string>();
        /// <summary>
        /// 2000 is the engine's queue for opaque geometry.
        /// </summary>
        public int renderQueue = 2000;

        /// <summary>
        /// Nothing is drawn here, so the shader is not kept.
        /// </summary>
        public Material(Shader shader)
        {
        }

        public Material(Material source)
        {
            name = source.name;
            renderQueue = source.renderQueue;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
            textures = new Dictionary<string, Texture>(source.textures);
            keywords = new HashSet<string>(source.keywords);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public void SetFloat(string property, float value) => floats[property] = value;
        public void SetInt(string property, int value) => floats[property] = value;
        public void SetColor(string property, Color value) => colors[property] = value;
        public void SetTexture(string property, Texture value) => textures[property] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public Color GetColor(string property) => colors.TryGetValue(property, out var value) ? value : default(Color);
        public Texture GetTexture(string property) => textures.TryGetValue(property, out var value) ? value : null;
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            a = 1f;
        }

        public static Color white => new Color(1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f);
        public static Color red => new Color(1f, 0f, 0f);
        public static Color grey => new Color(0.5f, 0.5f, 0.5f);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        internal static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        /// <summary>
        /// Degrees; as in the engine, z is applied first, then x, then y.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            return Turn(0, 1, 0, y) * Turn(1, 0, 0, x) * Turn(0, 0, 1, z);
        }

        static Quaternion Turn(float x, float y, float z, float degrees)
        {
            var half = degrees * Math.PI / 360;
            var sin = (float)Math.Sin(half);
            return new Quaternion(x * sin, y * sin, z * sin, (float)Math.Cos(half));
        }

        internal static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            // v + 2w(u x v) + 2u x (u x v), with u the vector part of q.
            var t = new Vector3(2 * (q.y * v.z - q.z * v.y), 2 * (q.z * v.x - q.x * v.z), 2 * (q.x * v.y - q.y * v.x));
            return new Vector3(
                v.x + q.w * t.x + q.y * t.z - q.z * t.y,
                v.y + q.w * t.y + q.z * t.x - q.x * t.z,
                v.z + q.w * t.z + q.x * t.y - q.y * t.x);
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard output.
        /// </summary>
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute
    {
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>
    /// The engine's values for the two factors that the mod uses.
    /// </summary>
    public enum BlendMode
    {
        One = 1,
        OneMinusSrcAlpha = 10
    }

    public enum ReflectionProbeUsage
    {
        Off = 0,
        BlendProbes = 1
    }
}
