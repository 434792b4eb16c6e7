// Stand-in for UnityEngine's object model (Object, GameObject, Component, Behaviour, MonoBehaviour,
// ScriptableObject): plain C# objects, with Unity's null rule for destroyed objects and its script
// messages found by name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
        internal bool destroyed;

        static bool Alive(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (a is null && !Alive(b)) || (b is null && !Alive(a));
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        public override string ToString() => name;

        public static void Destroy(Object obj) { if (Alive(obj)) Engine.pendingDestroy.Add(obj); }
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keep = true;
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<object, object>();
            var clone = source.CloneInto(parent, map);
            foreach (var c in map.Values.OfType<Component>()) Engine.Remap(c, map);
            clone.name = source.name + "(Clone)";
            Engine.Awaken(clone);
            return (T)map[original];
        }

        internal Object CloneShallow() => (Object)MemberwiseClone();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal bool activeSelf_ = true, keep, asset;
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public Transform transform { get; private set; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.Attach(this);
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public bool activeSelf => activeSelf_;
        public bool activeInHierarchy => activeSelf_ && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (activeSelf_ == value) return;
            bool was = activeInHierarchy;
            activeSelf_ = value;
            if (was != activeInHierarchy) Engine.ActivationChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.type) == null) AddComponent(r.type);
            var c = (Component)Activator.CreateInstance(type);
            c.Attach(this);
            components.Add(c);
            Engine.Awaken(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public T[] GetComponents<T>() => components.OfType<T>().Where(c => !((Component)(object)c).destroyed).ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Tree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components).OfType<T>()
                .Where(c => !((Component)(object)c).destroyed).ToArray();

        internal IEnumerable<GameObject> Tree(bool activeOnly = false) => new[] { this }.Concat(transform.children
            .Where(t => !activeOnly || t.gameObject.activeSelf).SelectMany(t => t.gameObject.Tree(activeOnly)));

        public void SendMessage(string methodName, object value)
        {
            foreach (var c in components.OfType<MonoBehaviour>().ToList()) Engine.Send(c, methodName, value);
        }

        public static GameObject Find(string name) => Engine.Live().FirstOrDefault(g => g.name == name);
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Live().Where(g => g.tag == tag).ToArray();

        internal GameObject CloneInto(Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(name) { tag = tag, layer = layer, activeSelf_ = activeSelf_ };
            map[this] = go;
            map[transform] = go.transform;
            go.transform.CopyFrom(transform);
            go.transform.SetParent(parent, false);
            foreach (var c in components.Where(c => c is not Transform && !c.destroyed))
            {
                var copy = (Component)c.CloneShallow();
                (copy.awoken, copy.started) = (false, false);
                copy.Attach(go);
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in transform.children.ToList()) child.gameObject.CloneInto(go.transform, map);
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; private set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        internal bool awoken, started;

        public override string name { get => gameObject.name; set => gameObject.name = value; }
        internal void Attach(GameObject go) => gameObject = go;
        public bool CompareTag(string t) => gameObject.CompareTag(t);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool enabled_ = true;
        public bool enabled
        {
            get => enabled_;
            set
            {
                if (enabled_ == value) return;
                enabled_ = value;
                if (awoken && gameObject.activeInHierarchy) Engine.Send(this, value ? "OnEnable" : "OnDisable", null);
            }
        }
        public bool isActiveAndEnabled => enabled_ && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour { }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T { name = typeof(T).Name };
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeReference : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute { public readonly Type type; public RequireComponent(Type type) { this.type = type; } }
    public class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } }
    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad, AfterAssembliesLoaded, BeforeSplashScreen, SubsystemRegistration }
    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute() { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field)] public class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { } }
}
