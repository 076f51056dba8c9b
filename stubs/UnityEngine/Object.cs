// Stand-in for Unity's object model (Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform, ScriptableObject, Resources): a destroyed object == null, AddComponent runs Awake,
// Instantiate copies a hierarchy, Transform math is right.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Instantiate copies every field through MemberwiseClone, private and non-serialized ones too,
    /// while Unity's Instantiate copies only serialized fields and leaves the rest at their
    /// defaults. In this stub, lists and arrays on components are then copied anew, and any other
    /// reference that points outside the copied hierarchy stays shared with the original.
    /// </summary>
    public class Object
    {
        private static int s_nextId;
        internal static readonly List<Object> s_live = new();
        private readonly int m_id = ++s_nextId;
        internal bool m_destroyed;
        private string m_name = "";

        public Object() { lock (s_live) s_live.Add(this); }

        public virtual string name { get => m_name; set => m_name = value ?? ""; }
        public int GetInstanceID() => m_id;
        public override string ToString() => name;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.m_destroyed, bNull = b is null || b.m_destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => m_id;

        /// <summary>Unity destroys at the end of the frame; here at once, which callers can't tell apart.</summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            switch (obj)
            {
                case GameObject go:
                    foreach (Transform child in go.transform.Children.ToList()) Destroy(child.gameObject);
                    foreach (Component c in go.m_components.ToList()) c.MarkDestroyed();
                    go.transform.SetParent(null);
                    break;
                case Component c:
                    c.gameObject.m_components.Remove(c);
                    c.MarkDestroyed();
                    break;
            }
            obj.m_destroyed = true;
            lock (s_live) s_live.Remove(obj);
        }

        /// <summary>
        /// The body is empty, so this call has no effect here; in Unity it keeps the object alive
        /// across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = Instantiate(original);
            Transform t = copy is GameObject go ? go.transform : ((Component)(Object)copy).transform;
            t.position = position;
            t.rotation = rotation;
            return copy;
        }

        public static Object Instantiate(Object original) => Instantiate(original, null, false);

        /// <summary>The copy is under its parent before it wakes, as in Unity.</summary>
        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            switch (original)
            {
                case GameObject go:
                {
                    var map = new Dictionary<object, object>();
                    GameObject copy = go.CloneHierarchy(null, map);
                    copy.name = go.name + "(Clone)";
                    foreach (GameObject made in map.Values.OfType<GameObject>()) made.RemapReferences(map);
                    if (parent != null) copy.transform.SetParent(parent, worldPositionStays);
                    copy.AwakeHierarchy();
                    return copy;
                }
                case Component c:
                    return ((GameObject)Instantiate(c.gameObject, parent, worldPositionStays)).GetComponent(c.GetType());
                default:
                {
                    Object copy = (Object)original.MemberwiseClone();
                    copy.Register();
                    copy.name = original.name + "(Clone)";
                    return copy;
                }
            }
        }

        internal void Register()
        {
            m_destroyed = false;
            typeof(Object).GetField(nameof(m_id), BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(this, ++s_nextId);
            lock (s_live) s_live.Add(this);
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            lock (s_live) return s_live.OfType<T>().Where(o => !(o is Component c && !c.gameObject.activeInHierarchy)).ToArray();
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            lock (Object.s_live) return Object.s_live.OfType<T>().ToArray();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_components = new();
        private bool m_activeSelf = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components) AddComponent(type);
        }

        public Transform transform => (Transform)m_components[0];
        public GameObject gameObject => this;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => m_activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal void MarkPrefab() => m_activeSelf = true;

        /// <summary>Components that have not woken yet wake when their object becomes active.</summary>
        public void SetActive(bool value)
        {
            m_activeSelf = value;
            if (value && activeInHierarchy) AwakeHierarchy();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true)!;
            c.m_gameObject = this;
            m_components.Add(c);
            if (type != typeof(Transform) && activeInHierarchy) c.RunAwake();
            return c;
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => m_components.FirstOrDefault(type.IsInstanceOfType);
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public T[] GetComponents<T>() => m_components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.SelfAndDescendants(includeInactive).SelectMany(t => t.gameObject.m_components.OfType<T>()).ToArray();

        /// <summary>
        /// In this stub the walk up the parents also looks at inactive objects. Unity's
        /// GetComponentInParent without an includeInactive argument skips components on inactive
        /// GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        internal GameObject CloneHierarchy(Transform parent, Dictionary<object, object> map)
        {
            GameObject copy = new(name) { layer = layer, tag = tag, m_activeSelf = m_activeSelf };
            map[this] = copy;
            Transform t = transform, ct = copy.transform;
            map[t] = ct;
            ct.m_localPosition = t.m_localPosition;
            ct.m_localRotation = t.m_localRotation;
            ct.m_localScale = t.m_localScale;
            if (parent != null) ct.SetParent(parent, false);
            foreach (Component c in m_components.Skip(1))
            {
                Component cc = c.CloneFor(copy);
                map[c] = cc;
            }
            foreach (Transform child in t.Children) child.gameObject.CloneHierarchy(ct, map);
            return copy;
        }

        /// <summary>Fields of copied components that point inside the copied hierarchy point at the copies.</summary>
        internal void RemapReferences(Dictionary<object, object> map)
        {
            foreach (Component c in m_components.Skip(1))
            {
                for (Type type = c.GetType(); type != null && type != typeof(Component); type = type.BaseType)
                {
                    foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object value = f.GetValue(c);
                        if (value != null && map.TryGetValue(value, out object mapped)) f.SetValue(c, mapped);
                    }
                }
            }
        }

        internal void AwakeHierarchy()
        {
            foreach (Transform t in transform.SelfAndDescendants(false).ToList())
                foreach (Component c in t.gameObject.m_components.Skip(1).ToList()) c.RunAwake();
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        public override string name { get => m_gameObject?.name ?? ""; set { if (m_gameObject != null) m_gameObject.name = value; } }
        public string tag => m_gameObject.tag;

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => m_gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();

        internal void MarkDestroyed()
        {
            m_destroyed = true;
            lock (s_live) s_live.Remove(this);
        }

        internal Component CloneFor(GameObject owner)
        {
            Component copy = (Component)MemberwiseClone();
            copy.Register();
            copy.m_gameObject = owner;
            copy.m_awoken = false;
            copy.CopyCollections();
            owner.m_components.Add(copy);
            return copy;
        }

        /// <summary>Lists and arrays are copied, so a copy does not share them with its original.</summary>
        private void CopyCollections()
        {
            for (Type type = GetType(); type != null && type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(this);
                    if (value is Array array) f.SetValue(this, array.Clone());
                    else if (value != null && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
                        f.SetValue(this, Activator.CreateInstance(value.GetType(), value));
                }
            }
        }

        private bool m_awoken;

        /// <summary>
        /// Only a parameterless Awake, found by reflection, is ever invoked in this stub. Unity
        /// would also call OnEnable after Awake, Start before the first frame, and OnDisable and
        /// OnDestroy on deactivation and destruction, none of which happen here.
        /// </summary>
        internal void RunAwake()
        {
            if (m_awoken) return;
            m_awoken = true;
            MethodInfo awake = null;
            for (Type type = GetType(); type != null && awake == null; type = type.BaseType)
                awake = type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            awake?.Invoke(this, null);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Here enabled is only a stored flag. In Unity, switching it off calls OnDisable and stops
        /// Update and the other per-frame messages.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only the constructor runs here. Unity's CreateInstance also calls Awake and OnEnable on
        /// the new ScriptableObject.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true)!;
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true)!;
    }

    public class Transform : Component, System.Collections.IEnumerable
    {
        internal Vector3 m_localPosition;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;
        private Transform m_parent;
        internal readonly List<Transform> Children = new();

        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public Transform root => m_parent == null ? this : m_parent.root;
        public int childCount => Children.Count;
        public Transform GetChild(int index) => Children[index];
        public System.Collections.IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            m_parent?.Children.Remove(this);
            m_parent = p;
            p?.Children.Add(this);
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
            Vector3 ps = p == null ? Vector3.one : p.lossyScale;
            m_localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
        }

        public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
        public Quaternion localRotation { get => m_localRotation; set => m_localRotation = value; }
        public Vector3 localScale { get => m_localScale; set => m_localScale = value; }

        public Vector3 position
        {
            get => m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
            set => m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
            set => m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }

        public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Matrix4x4 localToWorldMatrix => m_parent == null ? Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale) : m_parent.localToWorldMatrix * Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Vector3 s = m_localScale;
                Matrix4x4 inverse = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1 / s.x, 1 / s.y, 1 / s.z))
                    * Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(m_localRotation), Vector3.one)
                    * Matrix4x4.TRS(-m_localPosition, Quaternion.identity, Vector3.one);
                return m_parent == null ? inverse : inverse * m_parent.worldToLocalMatrix;
            }
        }

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint(p);

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t.Children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        internal IEnumerable<Transform> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeInHierarchy) yield break;
            yield return this;
            foreach (Transform child in Children.ToList())
                foreach (Transform t in child.SelfAndDescendants(includeInactive)) yield return t;
        }
    }
}
