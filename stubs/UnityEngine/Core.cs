// Stand-in for the Unity engine's object model: objects with components in a transform hierarchy,
// Instantiate/Destroy, and the MonoBehaviour lifecycle driven by a frame loop (Engine.Step).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string name_;
        public virtual string name { get => name_; set => name_ = value; }
        internal bool destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        /// <summary>
        /// Returns the bare name, while Unity adds the type in parentheses.
        /// </summary>
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, true);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T clone = Instantiate(original);
            Transform t = (clone as GameObject)?.transform ?? (clone as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return clone;
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj == null) return;
            if (t > 0f) { Engine.Schedule(t, () => Destroy(obj)); return; }
            // Destroys at once, while Unity waits until the end of the current frame, so there the
            // object still works for the rest of that frame.
            Engine.DestroyNow(obj);
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene;
        bool activeSelf_ = true;
        public int layer;
        /// <summary>
        /// Any string is accepted, such as the "bone:NAME" tags, while Unity throws when a tag is
        /// not defined.
        /// </summary>
        public string tag = "";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            this.inScene = inScene;
            AddComponent<Transform>();
            if (inScene) Engine.AddToScene(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => activeSelf_;
        public bool activeInHierarchy => activeSelf_ && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only sets the flag: unlike in Unity, no OnEnable or OnDisable runs.
        /// </summary>
        public void SetActive(bool value) => activeSelf_ = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) && components.Count == 1 && components[0].GetType() == typeof(Transform))
            {
                RectTransform rect = new RectTransform { gameObject = this };
                rect.CopyFrom(transform);
                components[0] = rect;
                return rect;
            }
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            // Awake runs here even on an inactive object, while Unity delays it until the object
            // first becomes active.
            if (inScene && c is MonoBehaviour mb) Engine.Awake(mb);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            transform.SelfAndDescendants().Where(t => includeInactive || t.gameObject.activeInHierarchy).SelectMany(t => t.gameObject.GetComponents<T>()).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public string tag => gameObject.tag;
    }

    public class Transform : Component, IEnumerable
    {
        Transform parent_;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => parent_; set => SetParent(value); }
        public Transform root => parent_ == null ? this : parent_.root;

        public Vector3 position
        {
            // Ignores the parent's scale, which Unity's world position takes into account.
            get => parent_ == null ? localPosition : parent_.position + parent_.rotation * localPosition;
            set => localPosition = parent_ == null ? value : Inverse(parent_.rotation) * (value - parent_.position);
        }

        public Quaternion rotation
        {
            get => parent_ == null ? localRotation : parent_.rotation * localRotation;
            set => localRotation = parent_ == null ? value : Inverse(parent_.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;

        static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            parent_?.children.Remove(this);
            parent_ = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
        }

        /// <summary>
        /// Matches only a direct child by its exact name; Unity also takes a path such as "a/b".
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.gameObject.name == n);

        internal IEnumerable<Transform> SelfAndDescendants() => new[] { this }.Concat(children.ToList().SelectMany(c => c.SelfAndDescendants()));

        internal void CopyFrom(Transform t)
        {
            localPosition = t.localPosition; localRotation = t.localRotation; localScale = t.localScale;
            if (t.parent_ != null) { int i = t.parent_.children.IndexOf(t); t.parent_.children[i] = this; parent_ = t.parent_; }
            foreach (Transform c in t.children) { children.Add(c); c.parent_ = this; }
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field, so changing it runs no OnEnable or OnDisable as Unity's property does.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public void Invoke(string methodName, float time) => Engine.Schedule(time, () => { if (this != null) Engine.Call(this, methodName); });
    }

    /// <summary>
    /// The frame loop: each Step runs Start (once), FixedUpdate, Update and OnGUI on every live
    /// behaviour of the scene, then the timers that have come due.
    /// </summary>
    public static class Engine
    {
        static readonly List<GameObject> scene = new List<GameObject>();
        static readonly List<(float due, Action act)> timers = new List<(float, Action)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static IEnumerable<GameObject> SceneObjects => scene.Where(g => !g.destroyed);

        public static void Step(float dt)
        {
            Time.deltaTime = Time.fixedDeltaTime = dt;
            Time.time += dt;
            Time.frameCount++;
            List<MonoBehaviour> live = LiveBehaviours();
            foreach (MonoBehaviour b in live.Where(b => !b.started && Alive(b))) { b.started = true; Call(b, "Start"); }
            foreach (MonoBehaviour b in live.Where(Alive)) Call(b, "FixedUpdate");
            foreach (MonoBehaviour b in live.Where(Alive)) Call(b, "Update");
            foreach (MonoBehaviour b in live.Where(Alive)) Call(b, "LateUpdate");
            GUI.Drawn.Clear();
            foreach (MonoBehaviour b in live.Where(Alive)) Call(b, "OnGUI");
            foreach (var timer in timers.Where(x => x.due <= Time.time + 1e-4f).ToList())
            {
                timers.Remove(timer);
                timer.act();
            }
            Input.EndFrame();
        }

        static T MemberwiseCopy<T>(T original) => (T)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);

        public static void Run(float seconds, float dt = 1f / 60f)
        {
            for (int i = 0, n = (int)Math.Round(seconds / dt); i < n; i++) Step(dt);
        }

        static bool Alive(MonoBehaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

        static List<MonoBehaviour> LiveBehaviours() =>
            scene.Where(g => !g.destroyed).SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => !b.destroyed).ToList();

        internal static void Schedule(float delay, Action act) => timers.Add((Time.time + delay, act));

        public static void Call(object target, string methodName)
        {
            Type type = target.GetType();
            if (!methods.TryGetValue((type, methodName), out MethodInfo m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[(type, methodName)] = m;
            }
            try { m?.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        }

        internal static void AddToScene(GameObject g) => scene.Add(g);

        internal static void Awake(MonoBehaviour b) => Call(b, "Awake");

        /// <summary>Puts a whole hierarchy into the scene and wakes its behaviours.</summary>
        internal static void Enter(GameObject root)
        {
            List<GameObject> all = root.transform.SelfAndDescendants().Select(t => t.gameObject).ToList();
            foreach (GameObject g in all) { g.inScene = true; scene.Add(g); }
            foreach (GameObject g in all)
                foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToList()) Call(b, "Awake");
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (Transform t in go.transform.SelfAndDescendants().ToList())
                {
                    foreach (Component c in t.gameObject.components.ToList())
                    {
                        if (c is MonoBehaviour mb && t.gameObject.inScene) Call(mb, "OnDestroy");
                        c.destroyed = true;
                    }
                    t.gameObject.destroyed = true;
                    scene.Remove(t.gameObject);
                }
                go.transform.SetParent(null);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb && c.gameObject.inScene) Call(mb, "OnDestroy");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        /// <summary>
        /// Copies an object: a GameObject with its children and components; references between
        /// them are pointed at the copies, as Unity does. The copy enters the scene when asked.
        /// </summary>
        public static Object Clone(Object original, string newName, bool enterScene)
        {
            GameObject root = (original as GameObject) ?? (original as Component)?.gameObject;
            if (root == null)
            {
                Object copy = MemberwiseCopy(original);
                // Keeps the original name, while Unity's Instantiate adds "(Clone)" to copies of
                // any object type.
                copy.name = (newName ?? original.name);
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone = CopyTree(root, null, map);
            clone.name = newName ?? root.name + "(Clone)";
            foreach (Component c in map.Values.OfType<Component>()) Remap(c, map);
            if (enterScene) Enter(clone);
            return original is Component oc ? (Object)map[oc] : clone;
        }

        static GameObject CopyTree(GameObject g, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(g.name, false) { layer = g.layer, tag = g.tag };
            copy.SetActive(g.activeSelf);
            copy.components.Clear();
            map[g] = copy;
            foreach (Component c in g.components)
            {
                // Copies every field, private or not, and shares any list or other reference that
                // is not a copied Object; Unity's Instantiate copies only serialized fields and
                // gives lists their own copies.
                Component cc = MemberwiseCopy(c);
                cc.gameObject = copy;
                if (cc is MonoBehaviour mb) mb.started = false;
                if (cc is Transform t)
                {
                    typeof(Transform).GetField("parent_", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(t, null);
                    typeof(Transform).GetField("children", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(t, new List<Transform>());
                }
                copy.components.Add(cc);
                map[c] = cc;
            }
            if (parent != null) { copy.transform.SetParent(parent, false); }
            foreach (Transform child in g.transform.children) CopyTree(child.gameObject, copy.transform, map);
            return copy;
        }

        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (Type t = c.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.Name == "children" || f.Name == "parent_") continue;
                    object v = f.GetValue(c);
                    if (v is Object o && map.TryGetValue(o, out Object m)) f.SetValue(c, m);
                    else if (v is Object[] arr && arr.Any(x => x != null && map.ContainsKey(x)))
                    {
                        Array copy = (Array)arr.Clone();
                        for (int i = 0; i < arr.Length; i++) if (arr[i] != null && map.TryGetValue(arr[i], out Object mi)) copy.SetValue(mi, i);
                        f.SetValue(c, copy);
                    }
                }
            }
        }

        /// <summary>An object outside the scene, as the prefabs that a game ships.</summary>
        public static GameObject NewPrefab(string name) => new GameObject(name, false);
    }
}
