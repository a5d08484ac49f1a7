// Stand-in for UnityEngine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour.
// Messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, ...) are private methods found
// by name, in Unity's order. Serialized fields follow Unity's serializer: a null [Serializable] class,
// list, array or string is given a value when the component is created, and Instantiate copies serialized
// fields (deeply, remapping references into the copied hierarchy) onto fresh components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode
    {
        None = 0
    }

    public enum FindObjectsInactive
    {
        Exclude = 0,
        Include = 1
    }

    public class Object
    {
        private static int _nextInstanceId = 1;
        private static readonly List<Object> PendingDestroy = new List<Object>();

        private readonly int _instanceId = _nextInstanceId++;
        private string _name;
        internal bool Destroyed;

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        /// <summary>
        /// This uses the short type name, as in "Cube (GameObject)", while Unity's ToString prints
        /// the full type name, as in "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => $"{name} ({GetType().Name})";

        /// <summary>
        /// This compares references only, unlike Unity, whose Equals treats a destroyed object as
        /// equal to null, as the == operator here does, so destroyed.Equals(null) is false in this
        /// stub.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => _instanceId;

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.Destroyed;

        public static implicit operator bool(Object o) => !IsNull(o);

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn)
            {
                return an && bn;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj))
            {
                return;
            }
            if (t > 0f)
            {
                Engine.At(Time.time + t, () => Destroy(obj));
                return;
            }
            if (!Engine.InFrame)
            {
                DestroyImmediate(obj);
                return;
            }
            lock (PendingDestroy)
            {
                if (!PendingDestroy.Contains(obj))
                {
                    PendingDestroy.Add(obj);
                }
            }
        }

        /// <summary>
        /// allowDestroyingAssets is ignored: a prefab asset (IsAsset) is destroyed like any other
        /// object, while Unity refuses to destroy an asset unless that flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (IsNull(obj))
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    go.DestroyNow();
                    break;
                case Transform:
                    Debug.LogError("Can't destroy Transform component.");
                    break;
                case Component c:
                    c.DestroyNow();
                    break;
                default:
                    obj.Destroyed = true;
                    break;
            }
        }

        internal static void ProcessPendingDestroys()
        {
            while (true)
            {
                Object[] batch;
                lock (PendingDestroy)
                {
                    if (PendingDestroy.Count == 0)
                    {
                        return;
                    }
                    batch = PendingDestroy.ToArray();
                    PendingDestroy.Clear();
                }
                foreach (var obj in batch)
                {
                    DestroyImmediate(obj);
                }
            }
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Instantiate(original, position, rotation, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var copy = Instantiate(original, parent, false);
            var t = copy is GameObject g ? g.transform : (copy as Component)?.transform;
            if (t != null)
            {
                t.position = position;
                t.rotation = rotation;
            }
            return copy;
        }

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceRoot = original switch
            {
                GameObject go => go,
                Component c => c.gameObject,
                _ => null
            };
            if (sourceRoot == null)
            {
                return (T)Cloner.CopyPlain(original);
            }
            var clone = Cloner.CloneHierarchy(sourceRoot, parent, instantiateInWorldSpace, out var map);
            return original is GameObject ? (T)(Object)clone : (T)map[original];
        }

        public static T FindFirstObjectByType<T>() where T : class => FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault();

        public static T[] FindObjectsByType<T>() where T : class => FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : class => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : class
        {
            var result = new List<T>();
            foreach (var go in GameObject.All.ToList())
            {
                if (!go.InScene || (findObjectsInactive == FindObjectsInactive.Exclude && !go.activeInHierarchy))
                {
                    continue;
                }
                if (go is T g)
                {
                    result.Add(g);
                }
                foreach (var c in go.Components)
                {
                    if (c is T t && !c.Destroyed)
                    {
                        result.Add(t);
                    }
                }
            }
            return result.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();

        internal readonly List<Component> Components = new List<Component>();
        private bool _activeSelf = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Array.Empty<Type>()) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = new Transform();
            transform.Attach(this);
            Components.Add(transform);
            All.Add(this);
            foreach (var type in components)
            {
                AddComponent(type);
            }
        }

        public Transform transform { get; private set; }

        public GameObject gameObject => this;

        public string tag { get; set; } = "Untagged";

        public int layer { get; set; }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && !Destroyed && (transform.parent == null ? !IsAsset : transform.parent.gameObject.activeInHierarchy);

        /// <summary>A prefab asset: never part of the scene, never receives messages; Instantiate copies it.</summary>
        internal bool IsAsset;

        internal bool InScene => !Destroyed && !transform.root.gameObject.IsAsset;

        internal void SetActiveSilently(bool value) => _activeSelf = value;

        internal Component AddComponentSilently(Type componentType)
        {
            if (componentType == typeof(RectTransform) || componentType == typeof(Transform))
            {
                return transform;
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.Attach(this);
            Components.Add(component);
            return component;
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            bool isActive = activeInHierarchy;
            if (!wasActive && isActive)
            {
                ActivateHierarchy();
            }
            else if (wasActive && !isActive)
            {
                DeactivateHierarchy();
            }
        }

        internal void ActivateHierarchy()
        {
            foreach (var c in Components.ToList())
            {
                if (c is MonoBehaviour mb && !mb.Destroyed)
                {
                    mb.EnsureAwake();
                }
            }
            foreach (var c in Components.ToList())
            {
                if (c is Behaviour b && b.enabled && !b.Destroyed && activeInHierarchy)
                {
                    b.RaiseEnable();
                }
            }
            foreach (var child in transform.Children.ToList())
            {
                if (child.gameObject.activeSelf)
                {
                    child.gameObject.ActivateHierarchy();
                }
            }
        }

        internal void DeactivateHierarchy()
        {
            foreach (var child in transform.Children.ToList())
            {
                if (child.gameObject.activeSelf)
                {
                    child.gameObject.DeactivateHierarchy();
                }
            }
            foreach (var c in Components.ToList())
            {
                if (c is Behaviour b && b.enabled && !b.Destroyed)
                {
                    b.RaiseDisable();
                }
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform) || componentType == typeof(Transform))
            {
                if (componentType == typeof(RectTransform) && transform is not RectTransform)
                {
                    ReplaceTransform(new RectTransform());
                }
                return transform;
            }
            // A second component of a type marked DisallowMultipleComponent is still added here,
            // because the attribute is never checked, while Unity refuses to add it and logs an
            // error.
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.Attach(this);
            Serializer.FillNullSerializedFields(component);
            Components.Add(component);
            if (component is MonoBehaviour mb && activeInHierarchy)
            {
                mb.EnsureAwake();
                if (mb.enabled && activeInHierarchy && !mb.Destroyed)
                {
                    mb.RaiseEnable();
                }
            }
            return component;
        }

        internal void ReplaceTransform(Transform replacement)
        {
            var old = transform;
            replacement.Attach(this);
            replacement.CopyFrom(old);
            Components[Components.IndexOf(old)] = replacement;
            transform = replacement;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => Components.FirstOrDefault(c => !c.Destroyed && type.IsInstanceOfType(c));

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null && !(component is Object o && !o);
        }

        public T[] GetComponents<T>() => Components.Where(c => !c.Destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            CollectInChildren(this, includeInactive, result);
            return result.ToArray();
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            result.AddRange(go.GetComponents<T>());
            foreach (var child in go.transform.Children)
            {
                CollectInChildren(child.gameObject, includeInactive, result);
            }
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                var c = t.gameObject.GetComponent<T>();
                if (c != null)
                {
                    return c;
                }
            }
            return default;
        }

        /// <summary>Delivers a message by name to every MonoBehaviour of this object, as the engine does (e.g. OnCollisionEnter).</summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // No active check is made, so the message reaches the MonoBehaviours of an inactive
            // object too, unlike Unity, which does not send messages to inactive objects.
            bool received = false;
            foreach (var c in Components.ToList())
            {
                if (c is MonoBehaviour mb && !mb.Destroyed)
                {
                    received |= mb.Invoke(methodName, value);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError($"SendMessage {methodName} has no receiver!");
            }
        }

        /// <summary>
        /// The name is matched exactly, so a path such as "Parent/Child" finds nothing here, while
        /// Unity's Find also accepts such paths through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => All.FirstOrDefault(g => g.activeInHierarchy && g.name == name);

        internal void DestroyNow()
        {
            if (Destroyed)
            {
                return;
            }
            foreach (var child in transform.Children.ToList())
            {
                child.gameObject.DestroyNow();
            }
            bool active = activeInHierarchy;
            foreach (var c in Components.ToList())
            {
                if (c is Behaviour b && active && b.enabled && b.Awoken)
                {
                    b.RaiseDisable();
                }
            }
            foreach (var c in Components.ToList())
            {
                if (c is MonoBehaviour mb && mb.Awoken)
                {
                    mb.RaiseDestroy();
                }
                c.Destroyed = true;
            }
            transform.SetParentInternal(null);
            Destroyed = true;
            All.Remove(this);
        }

        internal static void RunStarts()
        {
            foreach (var go in All.ToList())
            {
                if (go.Destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                foreach (var c in go.Components.ToList())
                {
                    if (c is MonoBehaviour mb && mb.enabled && mb.Awoken && !mb.Started && !mb.Destroyed && go.activeInHierarchy)
                    {
                        mb.RunStart();
                    }
                }
            }
        }

        internal static void RunMessage(MonoBehaviour.Message message)
        {
            foreach (var go in All.ToList())
            {
                if (go.Destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                foreach (var c in go.Components.ToList())
                {
                    if (c is MonoBehaviour mb && mb.enabled && mb.Started && !mb.Destroyed && go.activeInHierarchy)
                    {
                        mb.Run(message);
                    }
                }
            }
        }
    }

    public enum SendMessageOptions
    {
        /// <summary>
        /// Only RequireReceiver exists in this stub, so a missing receiver is always logged as an
        /// error, while Unity also has DontRequireReceiver (1) to allow that silently.
        /// </summary>
        RequireReceiver = 0
    }

    public class Component : Object
    {
        private GameObject _gameObject;

        internal virtual void Attach(GameObject owner) => _gameObject = owner;

        public GameObject gameObject => _gameObject;

        public Transform transform => _gameObject?.transform;

        public override string name
        {
            get => _gameObject?.name;
            set
            {
                if (_gameObject != null)
                {
                    _gameObject.name = value;
                }
            }
        }

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => _gameObject.GetComponentInParent<T>(includeInactive);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => _gameObject.SendMessage(methodName, value, options);

        internal virtual void DestroyNow()
        {
            if (Destroyed)
            {
                return;
            }
            if (this is Behaviour b && b.enabled && b.Awoken && _gameObject.activeInHierarchy)
            {
                b.RaiseDisable();
            }
            if (this is MonoBehaviour mb && mb.Awoken)
            {
                mb.RaiseDestroy();
            }
            Destroyed = true;
            _gameObject.Components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        internal bool Awoken;
        internal bool EnabledRaised;

        internal void SetEnabledSilently(bool value) => _enabled = value;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                if (gameObject == null || !gameObject.activeInHierarchy || Destroyed)
                {
                    return;
                }
                if (value)
                {
                    if (this is MonoBehaviour mb)
                    {
                        mb.EnsureAwake();
                    }
                    RaiseEnable();
                }
                else
                {
                    RaiseDisable();
                }
            }
        }

        public bool isActiveAndEnabled => _enabled && gameObject != null && gameObject.activeInHierarchy && !Destroyed;

        internal virtual void RaiseEnable()
        {
            EnabledRaised = true;
        }

        internal virtual void RaiseDisable()
        {
            EnabledRaised = false;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal enum Message
        {
            Awake,
            OnEnable,
            Start,
            Update,
            LateUpdate,
            OnDisable,
            OnDestroy
        }

        private static readonly Dictionary<(Type, string), MethodInfo> MethodCache = new Dictionary<(Type, string), MethodInfo>();
        private System.Threading.CancellationTokenSource _destroyCts;
        internal bool Started;

        /// <summary>Cancelled when this component is destroyed.</summary>
        public System.Threading.CancellationToken destroyCancellationToken
        {
            get
            {
                _destroyCts ??= new System.Threading.CancellationTokenSource();
                if (Destroyed)
                {
                    _destroyCts.Cancel();
                }
                return _destroyCts.Token;
            }
        }

        internal void EnsureAwake()
        {
            if (Awoken)
            {
                return;
            }
            Awoken = true;
            Run(Message.Awake);
        }

        internal override void RaiseEnable()
        {
            if (EnabledRaised)
            {
                return;
            }
            base.RaiseEnable();
            Run(Message.OnEnable);
        }

        internal override void RaiseDisable()
        {
            if (!EnabledRaised)
            {
                return;
            }
            base.RaiseDisable();
            Run(Message.OnDisable);
        }

        internal void RaiseDestroy()
        {
            Run(Message.OnDestroy);
            _destroyCts?.Cancel();
        }

        internal void RunStart()
        {
            Started = true;
            Run(Message.Start);
        }

        internal void Run(Message message) => Invoke(message.ToString(), null);

        /// <summary>Calls the message method of the given name, as the engine would; returns whether one exists.</summary>
        internal bool Invoke(string methodName, object argument)
        {
            var method = FindMessage(GetType(), methodName);
            if (method == null)
            {
                return false;
            }
            try
            {
                var parameters = method.GetParameters();
                object result = method.Invoke(this, parameters.Length == 0 ? null : new[] { argument });
                // Unity starts such a method, for example an IEnumerator Start, as a coroutine,
                // while here the enumerator is only created and never advanced, so none of the
                // method's body runs.
                if (result is System.Collections.IEnumerator)
                {
                    Debug.LogWarning($"[Engine] Coroutine message {methodName} is not run by the stand-in.");
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return true;
        }

        private static MethodInfo FindMessage(Type type, string name)
        {
            lock (MethodCache)
            {
                if (MethodCache.TryGetValue((type, name), out var cached))
                {
                    return cached;
                }
                MethodInfo found = null;
                for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsAbstract)
                        .OrderBy(m => m.GetParameters().Length)
                        .FirstOrDefault();
                    if (found != null)
                    {
                        // A virtual message overridden further down is called through the override.
                        break;
                    }
                }
                MethodCache[(type, name)] = found;
                return found;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }
}
