// Stand-in for Unity's GameObject (UnityEngine): components, active state, layer and the lifecycle calls they trigger.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        /// <summary>False for prefab templates (from Resources or a clone being built): no messages, not in the registry.</summary>
        internal bool live;
        internal bool activeSelfField = true;
        internal bool dontDestroyOnLoad;

        public Transform transform { get; private set; }
        public int layer { get; set; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool live)
        {
            this.name = name;
            this.live = live;
            transform = (Transform)Attach(new Transform());
            if (live)
                EngineLoop.Register(transform);
        }

        public bool activeSelf => activeSelfField;

        public bool activeInHierarchy => activeSelfField && (transform.parentTransform == null || transform.parentTransform.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == activeSelfField)
                return;
            bool before = activeInHierarchy;
            activeSelfField = value;
            if (before != activeInHierarchy)
                UpdateActivation();
        }

        /// <summary>Brings Awake/OnEnable/OnDisable of the whole hierarchy in line with the active state.</summary>
        internal void UpdateActivation()
        {
            if (!live || destroyed)
                return;
            bool active = activeInHierarchy;
            foreach (Component c in components.ToArray())
            {
                c.Refresh();
                if (!active && c is MonoBehaviour mb)
                    mb.StopAllCoroutines();
            }
            foreach (Transform child in transform.children.ToArray())
                child.gameObject.UpdateActivation();
        }

        internal Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        /// <summary>Turns a finished clone into live objects: registered, then Awake/OnEnable where active.</summary>
        internal void MakeLive()
        {
            SetLive(this);
            UpdateActivation();
        }

        static void SetLive(GameObject go)
        {
            go.live = true;
            foreach (Component c in go.components)
                EngineLoop.Register(c);
            foreach (Transform child in go.transform.children)
                SetLive(child.gameObject);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            // There is no destroyed check: on a destroyed object this still attaches the new
            // component and registers it if the object was live. Unity throws
            // MissingReferenceException for any call on a destroyed GameObject.
            if (typeof(Transform).IsAssignableFrom(type))
                return type == transform.GetType() ? transform : ReplaceTransform((Transform)Activator.CreateInstance(type, true));
            Component c = Attach((Component)Activator.CreateInstance(type, true));
            if (live)
            {
                EngineLoop.Register(c);
                c.Refresh();
            }
            return c;
        }

        /// <summary>A RectTransform takes the place of the plain Transform, as on Unity's UI objects.</summary>
        Transform ReplaceTransform(Transform t)
        {
            Transform old = transform;
            t.gameObject = this;
            t.CopyFrom(old);
            components[components.IndexOf(old)] = t;
            transform = t;
            old.TearDown();
            if (live)
                EngineLoop.Register(t);
            return t;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t)
                    return t;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in components)
                if (c is T t)
                    list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy)
                return default(T);
            T found = GetComponent<T>();
            if (found != null)
                return found;
            foreach (Transform child in transform.children)
            {
                found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null)
                    return found;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }

        void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                return;
            list.AddRange(GetComponents<T>());
            foreach (Transform child in transform.children)
                child.gameObject.CollectInChildren(list, includeInactive);
        }

        /// <summary>Calls a message (e.g. OnTriggerEnter2D) on every MonoBehaviour of this object, as Unity's physics
        /// does (disabled scripts included); the argument is passed when the method takes one.</summary>
        internal void SendMessageToBehaviours(string message, object arg)
        {
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour && c.awoken && !c.destroyed)
                    EngineLoop.Send(c, message, arg);
        }

        internal void DestroyNow()
        {
            if (destroyed)
                return;
            transform.Detach();
            TearDown();
        }

        void TearDown()
        {
            foreach (Component c in components.ToArray())
                c.TearDown();
            foreach (Transform child in transform.children.ToArray())
                child.gameObject.TearDown();
            destroyed = true;
        }
    }
}
