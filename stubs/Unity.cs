// Stand-in for the Unity engine: objects and components with their lifecycle, coroutines, time,
// math, physics queries against box and capsule colliders, rendering components (data only, no
// drawing), networking with serialized messages, scenes and Addressables. PlayerLoop is the part
// the engine itself runs: it ticks the world at the fixed 0.02 s step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;
        public static implicit operator bool(Object o) => o is object && !o.destroyed;
        public static bool operator ==(Object a, Object b) => a is object ? (b is object ? ReferenceEquals(a, b) : a.destroyed) : !(b is object) || b.destroyed;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();
        public static T[] FindObjectsOfType<T>() where T : Component => PlayerLoop.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<T>().ToArray();
        public static void DontDestroyOnLoad(Object o) { } // scenes are never unloaded here
        /// <summary>
        /// Destruction happens at once here: OnDisable and OnDestroy run inside this call, and the
        /// object compares equal to null right after it. Unity defers the actual destruction until
        /// the end of the current frame, so there the object still compares unequal to null until
        /// then.
        /// </summary>
        public static void Destroy(Object o) { if (o) PlayerLoop.Destroy(o); }
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            // The copy takes each component's public, non-read-only fields by plain assignment, so
            // array and list fields share the template's instances. Unity's Instantiate goes
            // through serialization instead: the copy gets its own serialized arrays and lists,
            // and private fields marked SerializeField are copied too.
            var copy = PlayerLoop.Copy(original, null);
            copy.transform.position = position; copy.transform.rotation = rotation;
            PlayerLoop.Activate(copy);
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public GameObject(string name) { this.name = name; transform = new Transform { gameObject = this }; PlayerLoop.objects.Add(this); }
        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            if (!value) PlayerLoop.Deactivate(this);
            activeSelf = value;
            if (value) PlayerLoop.Activate(this);
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this; components.Add(c);
            if (activeInHierarchy) PlayerLoop.Wake(c);
            return c;
        }
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        bool on = true;
        public bool enabled
        {
            get => on;
            set { if (on == value) return; on = value; if (gameObject.activeInHierarchy && this is MonoBehaviour m && m.awake) PlayerLoop.Call(this, value ? "OnEnable" : "OnDisable"); }
        }
    }

    public sealed class Coroutine { internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>(); internal MonoBehaviour owner; internal float resumeAt; }

    public class MonoBehaviour : Behaviour
    {
        internal bool awake, started;
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { owner = this };
            c.stack.Push(routine);
            PlayerLoop.coroutines.Add(c);
            PlayerLoop.Resume(c);
            return c;
        }
    }

    public class ScriptableObject : Object { public static T CreateInstance<T>() where T : ScriptableObject, new() => new T(); }

    public sealed class Transform : Component
    {
        /// <summary>
        /// Position is stored on each transform, and a parent does not carry it along: moving a
        /// parent leaves its children where they are. In Unity, children follow their parent.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Transform parent { get; private set; }
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 forward => rotation * Vector3.forward;
        /// <summary>
        /// Scale isn't modelled here: this is always one, and TransformPoint ignores scale. Unity
        /// returns the object's actual world scale.
        /// </summary>
        public Vector3 lossyScale => Vector3.one;
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            parent?.children.Remove(this);
            parent = p; p?.children.Add(this);
            // With worldPositionStays false, the child snaps to the parent's pose, as if its local
            // position and rotation were zero. Unity instead keeps the child's previous local
            // values relative to the new parent.
            if (!worldPositionStays && p != null) { position = p.position; rotation = p.rotation; }
        }
        public Vector3 TransformPoint(Vector3 p) => position + rotation * p;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
    }

    public sealed class WaitForSeconds { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }

    public static class Time
    {
        public static float fixedDeltaTime { get; internal set; } = .02f;
        /// <summary>
        /// This stays at the fixed step forever. In Unity it is the length of the last frame, and
        /// it equals fixedDeltaTime only inside FixedUpdate.
        /// </summary>
        public static float deltaTime { get; internal set; } = .02f;
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }

    /// <summary>
    /// The engine's own loop: active behaviours get Start before their first tick, then FixedUpdate
    /// and Update every 0.02 s step; coroutines resume after Update.
    /// </summary>
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static void Call(Component c, string name)
        {
            var type = c.GetType();
            if (!methods.TryGetValue((type, name), out var m))
            {
                for (var t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[(type, name)] = m;
            }
            try { m?.Invoke(c, null); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
        internal static void Wake(Component c)
        {
            if (!(c is MonoBehaviour m) || m.destroyed) return;
            if (!m.awake) { m.awake = true; Call(m, "Awake"); }
            if (m.enabled && !m.destroyed) Call(m, "OnEnable");
        }
        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray()) Wake(c);
            foreach (var t in go.transform.children.ToArray()) if (t.gameObject.activeSelf) Activate(t.gameObject);
        }
        internal static void Deactivate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray()) if (c is MonoBehaviour m && m.awake && m.enabled) Call(m, "OnDisable");
            foreach (var t in go.transform.children.ToArray()) Deactivate(t.gameObject);
        }
        internal static void Destroy(Object o)
        {
            if (o is GameObject go)
            {
                foreach (var t in go.transform.children.ToArray()) Destroy(t.gameObject);
                Deactivate(go);
                foreach (var c in go.components.ToArray()) { if (c is MonoBehaviour m && m.awake) Call(m, "OnDestroy"); c.destroyed = true; }
                go.transform.SetParent(null); go.destroyed = true; objects.Remove(go);
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour m && m.awake && c.gameObject.activeInHierarchy) { if (m.enabled) Call(m, "OnDisable"); Call(m, "OnDestroy"); }
                c.destroyed = true; c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }
        /// <summary>
        /// Copies a template and its children with the field values of each component, as the
        /// engine serializes them (public fields that are not read-only, and the enabled flag);
        /// references into the template point at the copy's own parts.
        /// </summary>
        internal static GameObject Copy(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var copy = Copy(original, parent, map);
            foreach (var clone in map.Values.OfType<Component>())
                foreach (var f in Serialized(clone.GetType()))
                    if (f.GetValue(clone) is Object o && map.TryGetValue(o, out var mine)) f.SetValue(clone, mine);
            return copy;
        }
        static IEnumerable<FieldInfo> Serialized(Type t) => t.GetFields(BindingFlags.Instance | BindingFlags.Public).Where(f => !f.IsInitOnly);
        static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(parent != null ? original.name : original.name + "(Clone)") { layer = original.layer };
            if (!original.activeSelf) copy.SetActive(false);
            copy.transform.SetParent(parent);
            copy.transform.position = original.transform.position; copy.transform.rotation = original.transform.rotation;
            map[original] = copy; map[original.transform] = copy.transform;
            foreach (var c in original.components)
            {
                var clone = (Component)Activator.CreateInstance(c.GetType());
                foreach (var f in Serialized(c.GetType())) f.SetValue(clone, f.GetValue(c));
                if (c is Behaviour b) ((Behaviour)clone).enabled = b.enabled;
                clone.gameObject = copy; copy.components.Add(clone); map[c] = clone;
            }
            foreach (var t in original.transform.children) Copy(t.gameObject, copy.transform, map);
            return copy;
        }
        internal static void Resume(Coroutine c)
        {
            while (c.stack.Count > 0)
            {
                if (!c.owner || !c.owner.gameObject.activeInHierarchy) { c.stack.Clear(); break; }
                if (Time.time < c.resumeAt) return;
                var top = c.stack.Peek();
                if (!top.MoveNext()) { c.stack.Pop(); continue; }
                switch (top.Current)
                {
                    case IEnumerator nested: c.stack.Push(nested); continue;
                    case WaitForSeconds w: c.resumeAt = Time.time + w.seconds; return;
                    default: return;
                }
            }
            coroutines.Remove(c);
        }
        /// <summary>Runs a loading routine to its end at once; nested routines and handles included.</summary>
        public static void RunToEnd(IEnumerator routine)
        {
            var stack = new Stack<IEnumerator>(); stack.Push(routine);
            while (stack.Count > 0)
                if (!stack.Peek().MoveNext()) stack.Pop();
                else if (stack.Peek().Current is IEnumerator nested) stack.Push(nested);
        }
        /// <summary>One fixed step: Start where due, FixedUpdate, Update, then coroutines.</summary>
        public static void Step()
        {
            // Every step advances both clocks by the fixed step and runs FixedUpdate and Update
            // exactly once each. Unity's frames vary in length and can run FixedUpdate zero or
            // several times per Update.
            Time.time += Time.fixedDeltaTime; Time.unscaledTime += Time.fixedDeltaTime;
            var live = objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<MonoBehaviour>().ToArray();
            foreach (var m in live) if (!m.started && Runs(m)) { m.started = true; Call(m, "Start"); }
            foreach (var m in live) if (Runs(m) && m.started) Call(m, "FixedUpdate");
            // LateUpdate is never called here, whereas Unity calls it after every Update.
            foreach (var m in live) if (Runs(m) && m.started) Call(m, "Update");
            foreach (var c in coroutines.ToArray()) Resume(c);
        }
        static bool Runs(MonoBehaviour m) => m && m.enabled && m.gameObject.activeInHierarchy;
        public static void Run(float seconds) { for (int i = 0, n = Mathf.RoundToInt(seconds / Time.fixedDeltaTime); i < n; i++) Step(); }
        /// <summary>The host quits: every object is destroyed.</summary>
        public static void Quit() { foreach (var o in objects.ToArray()) if (o && o.transform.parent == null) Destroy(o); coroutines.Clear(); }
    }

    [Serializable]
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => default;
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 right => new Vector3(1, 0, 0);
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
        public void Normalize() => this = normalized;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public override string ToString() => FormattableString.Invariant($"({x:0.##}, {y:0.##}, {z:0.##})");
    }

    public struct Vector2 { public float x, y; public Vector2(float x, float y) { this.x = x; this.y = y; } }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);
        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            return 2f * Vector3.Dot(u, v) * u + (q.w * q.w - Vector3.Dot(u, u)) * v + 2f * q.w * Vector3.Cross(u, v);
        }
        /// <summary>The rotation that turns +Z to forward, keeping up as near as it can.</summary>
        public static Quaternion LookRotation(Vector3 forward, Vector3 up)
        {
            var f = forward.normalized; var r = Vector3.Cross(up, f).normalized;
            if (r.sqrMagnitude < 1e-6f) r = Vector3.Cross(Vector3.forward, f).normalized;
            var u = Vector3.Cross(f, r);
            float m00 = r.x, m01 = u.x, m02 = f.x, m10 = r.y, m11 = u.y, m12 = f.y, m20 = r.z, m21 = u.z, m22 = f.z, trace = m00 + m11 + m22;
            if (trace > 0) { float s = Mathf.Sqrt(trace + 1) * 2; return new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, .25f * s); }
            if (m00 > m11 && m00 > m22) { float s = Mathf.Sqrt(1 + m00 - m11 - m22) * 2; return new Quaternion(.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s); }
            if (m11 > m22) { float s = Mathf.Sqrt(1 + m11 - m00 - m22) * 2; return new Quaternion((m01 + m10) / s, .25f * s, (m12 + m21) / s, (m02 - m20) / s); }
            { float s = Mathf.Sqrt(1 + m22 - m00 - m11) * 2; return new Quaternion((m02 + m20) / s, (m12 + m21) / s, .25f * s, (m10 - m01) / s); }
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit { public float distance; public Vector3 point, normal; public Collider collider; }
    public struct Rect { public float x, y, width, height; public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; } }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color Lerp(Color p, Color q, float t) { t = Mathf.Clamp01(t); return new Color(p.r + (q.r - p.r) * t, p.g + (q.g - p.g) * t, p.b + (q.b - p.b) * t, p.a + (q.a - p.a) * t); }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI, Deg2Rad = PI / 180f;
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Abs(float a) => Math.Abs(a);
        public static float Sqrt(float a) => (float)Math.Sqrt(a);
        public static float Sin(float a) => (float)Math.Sin(a);
        public static float Cos(float a) => (float)Math.Cos(a);
        public static float Pow(float a, float p) => (float)Math.Pow(a, p);
        public static float Clamp01(float a) => Math.Max(0, Math.Min(1, a));
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static int CeilToInt(float a) => (int)Math.Ceiling(a);
        public static int RoundToInt(float a) => (int)Math.Round(a);
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    /// <summary>
    /// Colliders here have no enabled flag, so a collider on an active object always takes part in
    /// queries. Unity's Collider.enabled set to false removes it from physics queries.
    /// </summary>
    public abstract class Collider : Component
    {
        public bool isTrigger;
        /// <summary>The nearest point of the collider to p (p itself when inside).</summary>
        public abstract Vector3 ClosestPoint(Vector3 p);
        internal float Distance(Vector3 p) => (p - ClosestPoint(p)).magnitude;
        /// <summary>Distance to a segment, sampled every 2 cm.</summary>
        internal float Distance(Vector3 a, Vector3 b)
        {
            int n = Mathf.CeilToInt((b - a).magnitude / .02f);
            float best = Distance(a);
            for (int i = 1; i <= n; i++) best = Math.Min(best, Distance(Vector3.Lerp(a, b, i / (float)n)));
            return best;
        }
    }

    /// <summary>An axis-aligned box: center and size around the object's position.</summary>
    public sealed class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        public override Vector3 ClosestPoint(Vector3 p)
        {
            // The box ignores the object's rotation and scale. Unity's BoxCollider turns and
            // scales with its transform.
            Vector3 c = transform.position + center, h = size / 2;
            return new Vector3(Math.Max(c.x - h.x, Math.Min(c.x + h.x, p.x)), Math.Max(c.y - h.y, Math.Min(c.y + h.y, p.y)), Math.Max(c.z - h.z, Math.Min(c.z + h.z, p.z)));
        }
    }

    /// <summary>An upright capsule.</summary>
    public sealed class CapsuleCollider : Collider
    {
        public Vector3 center; public float radius = .5f, height = 2f;
        public override Vector3 ClosestPoint(Vector3 p)
        {
            // Only the center is rotated with the object; the capsule's axis is always world up.
            // Unity's CapsuleCollider has a direction property and turns with its transform.
            var c = transform.TransformPoint(center); float half = Math.Max(0, height / 2 - radius);
            var q = new Vector3(c.x, Math.Max(c.y - half, Math.Min(c.y + half, p.y)), c.z);
            var d = p - q;
            return d.magnitude <= radius ? p : q + d.normalized * radius;
        }
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    /// <summary>
    /// Nothing simulates bodies here: mass, isKinematic and useGravity are plain data, and
    /// Physics.gravity never moves anything. Unity integrates non-kinematic bodies every physics
    /// step.
    /// </summary>
    public sealed class Rigidbody : Component { public float mass = 1f; public bool isKinematic, useGravity = true; }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        static IEnumerable<Collider> Candidates(int mask, QueryTriggerInteraction q) =>
            PlayerLoop.objects.Where(o => o.activeInHierarchy && (mask & (1 << o.layer)) != 0)
                .SelectMany(o => o.components.OfType<Collider>()).Where(c => q != QueryTriggerInteraction.Ignore || !c.isTrigger).ToArray();
        static int Fill<T>(IEnumerable<T> found, T[] buffer) { int n = 0; foreach (var f in found) { if (n == buffer.Length) break; buffer[n++] = f; } return n; }

        public static Collider[] OverlapSphere(Vector3 c, float r, int mask = ~0, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Candidates(mask, q).Where(x => x.Distance(c) <= r).ToArray();
        public static int OverlapSphereNonAlloc(Vector3 c, float r, Collider[] buffer, int mask = ~0, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Fill(OverlapSphere(c, r, mask, q), buffer);
        public static bool CheckSphere(Vector3 c, float r, int mask = ~0, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => OverlapSphere(c, r, mask, q).Length > 0;
        public static Collider[] OverlapCapsule(Vector3 a, Vector3 b, float r, int mask = ~0, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Candidates(mask, q).Where(x => x.Distance(a, b) <= r).ToArray();
        public static int OverlapCapsuleNonAlloc(Vector3 a, Vector3 b, float r, Collider[] buffer, int mask = ~0, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Fill(OverlapCapsule(a, b, r, mask, q), buffer);
        public static bool CheckCapsule(Vector3 a, Vector3 b, float r, int mask = ~0, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => OverlapCapsule(a, b, r, mask, q).Length > 0;

        /// <summary>
        /// Sweeps the segment a-b with radius r along dir, in 5 cm steps refined by halving, and
        /// reports each collider it meets first.
        /// </summary>
        static RaycastHit[] Sweep(Vector3 a, Vector3 b, float r, Vector3 dir, float max, int mask, QueryTriggerInteraction q)
        {
            dir = dir.normalized; var found = new List<RaycastHit>();
            foreach (var c in Candidates(mask, q))
            {
                Func<float, bool> touches = t => c.Distance(a + dir * t, b + dir * t) <= r + 1e-4f;
                // A collider that already touches the shape at the start is reported at distance
                // zero with point a, the sweep's start. Unity's SphereCastAll reports such
                // colliders at distance zero too, but sets their point to the zero vector.
                if (touches(0)) { found.Add(Hit(c, 0, a, -dir)); continue; }
                float lo = 0;
                for (float t = Math.Min(.05f, max); ; t = Math.Min(t + .05f, max))
                {
                    if (touches(t))
                    {
                        float hi = t;
                        for (int i = 0; i < 20; i++) { float mid = (lo + hi) / 2; if (touches(mid)) hi = mid; else lo = mid; }
                        var center = (c.Distance(a + dir * hi) <= c.Distance(b + dir * hi) ? a : b) + dir * hi;
                        var point = c.ClosestPoint(center);
                        var normal = (center - point).normalized;
                        found.Add(Hit(c, hi, point, normal.sqrMagnitude > 0 ? normal : -dir));
                        break;
                    }
                    lo = t;
                    if (t >= max) break;
                }
            }
            return found.OrderBy(h => h.distance).ToArray();
        }
        static RaycastHit Hit(Collider c, float d, Vector3 p, Vector3 n) => new RaycastHit { collider = c, distance = d, point = p, normal = n };

        public static RaycastHit[] SphereCastAll(Vector3 origin, float r, Vector3 dir, float max, int mask = ~0, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Sweep(origin, origin, r, dir, max, mask, q);
        public static int SphereCastNonAlloc(Vector3 origin, float r, Vector3 dir, RaycastHit[] buffer, float max, int mask = ~0, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Fill(SphereCastAll(origin, r, dir, max, mask, q), buffer);
        public static bool CapsuleCast(Vector3 a, Vector3 b, float r, Vector3 dir, out RaycastHit hit, float max, int mask = ~0, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            // Colliders the capsule overlaps at the start count as hits at distance zero here.
            // Unity's CapsuleCast does not detect colliders the capsule already overlaps.
            var all = Sweep(a, b, r, dir, max, mask, q); hit = all.FirstOrDefault(); return all.Length > 0;
        }
        public static bool Raycast(Ray ray, out RaycastHit hit, float max, int mask = ~0, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            // With radius zero, a ray starting inside a collider hits it at distance zero here.
            // Unity's Raycast does not detect colliders that contain the ray's origin.
            var all = Sweep(ray.origin, ray.origin, 0, ray.direction, max, mask, q); hit = all.FirstOrDefault(); return all.Length > 0;
        }
        public static bool Linecast(Vector3 a, Vector3 b, int mask = ~0, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => Raycast(new Ray(a, b - a), out _, (b - a).magnitude, mask, q);
    }

    public class Shader : Object { }
    public class Material : Object
    {
        public readonly Shader shader;
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; }
        public void SetTexture(string key, Texture value) => properties[key] = value;
        public void SetColor(string key, Color value) => properties[key] = value;
        public void SetFloat(string key, float value) => properties[key] = value;
        public void EnableKeyword(string key) => properties[key] = true;
        public void DisableKeyword(string key) => properties[key] = false;
    }
    public class Texture : Object { public int width { get; internal set; } public int height { get; internal set; } }
    public enum TextureFormat { RGBA32 = 4 }
    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = true) { this.width = width; this.height = height; }
        public static Texture2D whiteTexture { get; } = new Texture2D(4, 4);
    }
    public static class ImageConversion
    {
        /// <summary>Takes a PNG: reads its size from the header (no pixels are kept).</summary>
        public static bool LoadImage(Texture2D texture, byte[] data)
        {
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            // Data that fails this header check gives false and leaves the texture untouched.
            // Unity's LoadImage also accepts JPG data and replaces the texture's pixels.
            if (data.Length < 24 || !data.Take(8).SequenceEqual(signature)) return false;
            int Read(int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
            texture.width = Read(16); texture.height = Read(20);
            return true;
        }
    }
    public sealed class Sprite : Object
    {
        /// <summary>
        /// Every argument is ignored and a blank sprite is returned. Unity builds the sprite from
        /// the given texture region and pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }

    public class Renderer : Behaviour
    {
        public Material sharedMaterial;
        public Rendering.ShadowCastingMode shadowCastingMode;
        public bool receiveShadows = true;
    }
    public sealed class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];
        public float startWidth, endWidth;
        public bool useWorldSpace = true;
        public int numCapVertices;
        public Color startColor, endColor;
        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }
        public void SetPosition(int index, Vector3 p) => positions[index] = p;
    }
    public sealed class TrailRenderer : Renderer
    {
        public float time, minVertexDistance, startWidth, endWidth;
        public Color startColor, endColor;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name { get; internal set; } }
    public static class SceneManager
    {
        static string active = "";
        public static Scene GetActiveScene() => new Scene { name = active };
        /// <summary>
        /// Only the reported name changes, and no object is touched. Unity completes the load in
        /// the next frame and destroys the previous scene's objects, except those marked
        /// DontDestroyOnLoad.
        /// </summary>
        public static void LoadScene(string name) => active = name;
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }
    /// <summary>Loads complete at once here; yielding the handle resumes on the spot.</summary>
    public struct AsyncOperationHandle<T> : IEnumerator
    {
        public T Result { get; internal set; }
        public AsyncOperationStatus Status { get; internal set; }
        public Exception OperationException { get; internal set; }
        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => false;
        void IEnumerator.Reset() { }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        /// <summary>The content that the game serves, by address.</summary>
        public static readonly Dictionary<string, Object> Catalog = new Dictionary<string, Object>();
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object =>
            Catalog.TryGetValue(key as string ?? "", out var asset) && asset is T found
                ? new AsyncOperationHandle<T> { Result = found, Status = AsyncOperationStatus.Succeeded }
                : new AsyncOperationHandle<T> { Status = AsyncOperationStatus.Failed, OperationException = new InvalidKeyException(key) };
    }
    public sealed class InvalidKeyException : Exception { public InvalidKeyException(object key) : base("No asset at address " + key) { } }
}

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        public static bool active;
        static uint next;
        public static void Spawn(GameObject go)
        {
            // Each NetworkBehaviour on the object gets its own new number, active is not checked,
            // and nothing is sent. UNet's Spawn needs an active server, gives the whole object one
            // netId shared by its NetworkBehaviours, and announces it to clients.
            foreach (var b in go.components.OfType<NetworkBehaviour>()) b.netId = new NetworkInstanceId(++next);
        }
        /// <summary>
        /// Only the local object is destroyed, and at once. UNet's NetworkServer.Destroy also tells
        /// clients to destroy their copies.
        /// </summary>
        public static void Destroy(GameObject go) => Object.Destroy(go);
    }
    public struct NetworkInstanceId { public uint Value { get; } public NetworkInstanceId(uint value) { Value = value; } }
    public class NetworkIdentity : MonoBehaviour { }
    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkInstanceId netId { get; internal set; }
        public NetworkConnection connectionToClient { get; set; }
    }

    public abstract class MessageBase
    {
        public virtual void Serialize(NetworkWriter writer) { }
        public virtual void Deserialize(NetworkReader reader) { }
    }
    public sealed class NetworkWriter
    {
        readonly BinaryWriter w = new BinaryWriter(new MemoryStream());
        public void Write(uint v) => w.Write(v);
        public void Write(int v) => w.Write(v);
        public void Write(float v) => w.Write(v);
        public byte[] ToArray() { w.Flush(); return ((MemoryStream)w.BaseStream).ToArray(); }
    }
    public sealed class NetworkReader
    {
        readonly BinaryReader r;
        public NetworkReader(byte[] data) { r = new BinaryReader(new MemoryStream(data)); }
        public uint ReadUInt32() => r.ReadUInt32();
        public int ReadInt32() => r.ReadInt32();
        public float ReadSingle() => r.ReadSingle();
    }
    public sealed class NetworkMessage
    {
        public short msgType; public NetworkConnection conn; public NetworkReader reader;
        public T ReadMessage<T>() where T : MessageBase, new() { var m = new T(); m.Deserialize(reader); return m; }
    }
    public delegate void NetworkMessageDelegate(NetworkMessage message);

    /// <summary>One end of a link; what it sends arrives, as bytes, at the client on the other end.</summary>
    public class NetworkConnection
    {
        public NetworkClient peer;
        public bool Send(short msgType, MessageBase message)
        {
            var w = new NetworkWriter(); message.Serialize(w);
            // Delivery is synchronous, straight into the peer's handler. The result is false when
            // there is no peer or no handler for the type, while UNet's Send only reports whether
            // the message could be sent on the link, not whether the far end handles it.
            return peer != null && peer.Receive(msgType, w.ToArray());
        }
    }
    public class NetworkClient
    {
        public NetworkConnection connection { get; } = new NetworkConnection();
        public Dictionary<short, NetworkMessageDelegate> handlers { get; } = new Dictionary<short, NetworkMessageDelegate>();
        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) => handlers[msgType] = handler;
        public void UnregisterHandler(short msgType) => handlers.Remove(msgType);
        /// <summary>Hands bytes that arrived on this client's connection to the handler of their type.</summary>
        public bool Receive(short msgType, byte[] data)
        {
            if (!handlers.TryGetValue(msgType, out var handler)) return false;
            handler(new NetworkMessage { msgType = msgType, conn = connection, reader = new NetworkReader(data) });
            return true;
        }
    }
}
