// The engine stand-in (UnityEngine): not the engine; only what src calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A scene object: a name, a tag, a layer, an active flag, a Transform and components.</summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private readonly Transform ownTransform;
        private bool activeSelfFlag = true;
        /// <summary>Set on a root by DontDestroyOnLoad: the object survives Application.LoadLevel.</summary>
        internal bool keepOnLoad;
        /// <summary>Set while the object is being destroyed: its components go with it.</summary>
        internal bool dying;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, new Type[0])
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            this.tag = "Untagged";
            this.ownTransform = new Transform();
            this.ownTransform.owner = this;
            this.components.Add(this.ownTransform);
            foreach (Type t in components)
                this.AddComponent(t);
        }

        /// <summary>A copy made by Instantiate: no components yet, no messages run.</summary>
        private GameObject(GameObject original)
        {
            this.name = original.name;
            this.tag = original.tag;
            this.layer = original.layer;
            this.activeSelfFlag = original.activeSelfFlag;
        }

        public Transform transform
        {
            get { return this.ownTransform ?? (Transform)this.components[0]; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// This stub accepts any string as a tag, unlike Unity, which throws when the tag is not
        /// defined in the project.
        /// </summary>
        public string tag { get; set; }

        /// <summary>
        /// This stub keeps any int as the layer, unlike Unity, which only allows layers 0 to 31 and
        /// logs an error for other values.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf
        {
            get { return this.activeSelfFlag; }
        }

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = this.transform.parent;
                return this.activeSelfFlag && !this.destroyed && (parent == null || parent.gameObject.activeInHierarchy);
            }
        }

        /// <summary>The old name: get is activeSelf, set is SetActive.</summary>
        public bool active
        {
            get { return this.activeSelf; }
            set { this.SetActive(value); }
        }

        public void SetActive(bool value)
        {
            if (this.activeSelfFlag == value)
                return;
            bool was = this.activeInHierarchy;
            this.activeSelfFlag = value;
            if (was != this.activeInHierarchy)
                this.PropagateActive(!was);
        }

        /// <summary>Runs Awake/OnEnable (becoming active) or OnDisable (becoming inactive) down the hierarchy.</summary>
        internal void PropagateActive(bool nowActive)
        {
            foreach (Component c in this.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null)
                    continue;
                if (nowActive)
                    mb.Activate();
                else
                    mb.Deactivate();
            }
            foreach (Transform child in this.transform.children.ToArray())
            {
                if (child.gameObject.activeSelfFlag)
                    child.gameObject.PropagateActive(nowActive);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)this.AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (this.GetComponent(required.m_Type0) == null)
                    this.AddComponent(required.m_Type0);
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.owner = this;
            this.components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && this.activeInHierarchy)
                mb.Activate();
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in this.components)
            {
                if (!c.destroyed && type.IsInstanceOfType(c))
                    return c;
            }
            return null;
        }

        public T GetComponent<T>()
        {
            return (T)(object)this.GetComponent(typeof(T));
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> found = new List<Component>();
            this.CollectComponents(type, false, true, found);
            return found.ToArray();
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in this.GetComponents(typeof(T)))
                found.Add((T)(object)c);
            return found.ToArray();
        }

        public Component GetComponentInChildren(Type type)
        {
            Component[] found = this.GetComponentsInChildren(type, false);
            return found.Length > 0 ? found[0] : null;
        }

        public T GetComponentInChildren<T>()
        {
            return (T)(object)this.GetComponentInChildren(typeof(T));
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> found = new List<Component>();
            this.CollectComponents(type, true, includeInactive, found);
            return found.ToArray();
        }

        public Component[] GetComponentsInChildren(Type type)
        {
            return this.GetComponentsInChildren(type, false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            foreach (Component c in this.GetComponentsInChildren(typeof(T), includeInactive))
                found.Add((T)(object)c);
            return found.ToArray();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return this.GetComponentsInChildren<T>(false);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = this.transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy)
                    continue;
                Component c = t.gameObject.GetComponent(typeof(T));
                if (c != null)
                    return (T)(object)c;
            }
            return default(T);
        }

        private void CollectComponents(Type type, bool recurse, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !this.activeInHierarchy)
                return;
            foreach (Component c in this.components)
            {
                if (!c.destroyed && type.IsInstanceOfType(c))
                    found.Add(c);
            }
            if (!recurse)
                return;
            foreach (Transform child in this.transform.children)
                child.gameObject.CollectComponents(type, true, includeInactive, found);
        }

        /// <summary>The active object with that name; a name with '/' is a path from a root object.</summary>
        public static GameObject Find(string name)
        {
            if (name == null)
                return null;
            string[] path = name.TrimStart('/').Split('/');
            foreach (Object o in All.ToArray())
            {
                GameObject go = o as GameObject;
                if (go == null || go.destroyed || !go.activeInHierarchy || go.name != path[path.Length - 1])
                    continue;
                Transform t = go.transform;
                bool match = true;
                for (int i = path.Length - 2; i >= 0 && match; i--)
                {
                    t = t.parent;
                    match = t != null && t.name == path[i];
                }
                if (match && (!name.StartsWith("/") || t.parent == null))
                    return go;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            GameObject[] found = FindGameObjectsWithTag(tag);
            return found.Length > 0 ? found[0] : null;
        }

        /// <summary>
        /// In this stub a tag that is not defined gives an empty array here, and null from
        /// FindWithTag, unlike Unity, which throws for an undefined tag in both.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (Object o in All)
            {
                GameObject go = o as GameObject;
                if (go != null && !go.destroyed && go.activeInHierarchy && go.tag == tag)
                    found.Add(go);
            }
            return found.ToArray();
        }

        /// <summary>OnDisable and OnDestroy on every component, children first out of the parent, then gone.</summary>
        internal override void DestroyNow()
        {
            if (this.destroyed || this.dying)
                return;
            this.dying = true;
            bool wasActive = this.activeInHierarchy;
            foreach (Transform child in this.transform.children.ToArray())
                child.gameObject.DestroyNow();
            foreach (Component c in this.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && wasActive)
                    mb.Deactivate();
            }
            foreach (Component c in this.components.ToArray())
                c.DestroyNow();
            Transform parent = this.transform.parent;
            if (parent != null)
                parent.children.Remove(this.transform);
            base.DestroyNow();
        }

        /// <summary>Copies this object, its components and its children; map pairs each original with its copy.</summary>
        internal GameObject CloneHierarchy(Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(this);
            map[this] = copy;
            foreach (Component c in this.components)
            {
                if (c.destroyed)
                    continue;
                Component cc = (Component)c.CloneObject();
                cc.owner = copy;
                cc.destroyed = false;
                copy.components.Add(cc);
                map[c] = cc;
                MonoBehaviour mb = cc as MonoBehaviour;
                if (mb != null)
                    mb.ResetLifecycle();
            }
            Transform t = copy.transform;
            t.children = new List<Transform>();
            t.parentTransform = parent;
            if (parent != null)
                parent.children.Add(t);
            foreach (Transform child in this.transform.children)
                child.gameObject.CloneHierarchy(t, map);
            return copy;
        }

        /// <summary>Awake/OnEnable for a fresh copy's hierarchy, as Instantiate does.</summary>
        internal void RunCreationMessages()
        {
            if (this.activeInHierarchy)
                this.PropagateActive(true);
        }
    }
}
