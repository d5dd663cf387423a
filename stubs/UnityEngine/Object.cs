// The engine stand-in (UnityEngine): not the engine; only what src calls.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Base of everything the engine owns: an instance id, a name, and Unity's "destroyed equals null".</summary>
    public class Object
    {
        private static int nextInstanceId;
        /// <summary>Every live object (scene objects, components and assets), in creation order.</summary>
        internal static readonly List<Object> All = new List<Object>();

        private readonly int instanceId;
        private string objectName = string.Empty;
        internal bool destroyed;

        public Object()
        {
            this.instanceId = ++nextInstanceId;
            All.Add(this);
        }

        public virtual string name
        {
            get { return this.objectName; }
            set { this.objectName = value; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return this.instanceId;
        }

        public override string ToString()
        {
            return this.name + " (" + this.GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
                return false;
            return this == (Object)other;
        }

        public override int GetHashCode()
        {
            return this.instanceId;
        }

        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        /// <summary>Destroys at the end of the current frame's phase (or after t seconds), as Unity does; in edit mode
        /// it only logs Unity's error and destroys nothing.</summary>
        public static void Destroy(Object obj, float t)
        {
            if (EngineHost.EditMode)
                Debug.LogError("Destroy may not be called from edit mode! Use DestroyImmediate instead.");
            else if (!IsNull(obj))
                EngineHost.ScheduleDestroy(obj, t);
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        /// <summary>The old name of Destroy.</summary>
        public static void DestroyObject(Object obj)
        {
            Destroy(obj, 0f);
        }

        /// <summary>
        /// Unity's DestroyImmediate refuses an asset unless allowDestroyingAssets is passed, and it
        /// logs an error; this one destroys any live object it is given, assets included.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj))
                obj.DestroyNow();
        }

        /// <summary>Destroys this object now: a GameObject takes its components and children with it.</summary>
        internal virtual void DestroyNow()
        {
            this.destroyed = true;
            All.Remove(this);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            Component c = target as Component;
            if (c != null)
                go = c.gameObject;
            // Unity keeps only a root object or a component on one, and otherwise warns and keeps
            // nothing; here the root of whatever object is passed is kept.
            if (go != null)
                go.transform.root.gameObject.keepOnLoad = true;
        }

        public static Object Instantiate(Object original)
        {
            if (IsNull(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            Component component = original as Component;
            if (component != null)
            {
                GameObject copy = (GameObject)Instantiate(component.gameObject);
                int index = component.gameObject.components.IndexOf(component);
                return copy.components[index];
            }
            GameObject go = original as GameObject;
            if (go == null)
            {
                Object clone = original.CloneObject();
                clone.name = original.name + "(Clone)";
                return clone;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject result = go.CloneHierarchy(null, map);
            result.name = go.name + "(Clone)";
            foreach (Object clone in map.Values)
                RemapReferences(clone, map);
            result.RunCreationMessages();
            return result;
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object clone = Instantiate(original);
            GameObject go = clone as GameObject;
            Transform t = go != null ? go.transform : clone is Component ? ((Component)clone).transform : null;
            if (t != null)
            {
                t.position = position;
                t.rotation = rotation;
            }
            return clone;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        /// <summary>A shallow copy registered as a new object with its own id.</summary>
        internal Object CloneObject()
        {
            // MemberwiseClone leaves reference-type fields shared, so a cloned Material uses the
            // original's property dictionary; Unity's copy of an asset is independent.
            Object clone = (Object)this.MemberwiseClone();
            typeof(Object).GetField("instanceId", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(clone, ++nextInstanceId);
            All.Add(clone);
            return clone;
        }

        /// <summary>Fields of a copied component that pointed into the original hierarchy point into the copy (in arrays too).</summary>
        private static void RemapReferences(Object clone, Dictionary<Object, Object> map)
        {
            if (!(clone is Component) || clone is Transform)
                return;
            for (Type t = clone.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Arrays are copied, as serialized fields are, and their objects remapped too.
                    Array array = f.FieldType.IsArray ? f.GetValue(clone) as Array : null;
                    // Only arrays are copied and remapped, so a List field stays shared and its
                    // objects still point into the original hierarchy; Unity copies and remaps
                    // serialized lists too.
                    if (array != null)
                    {
                        Array copy = (Array)array.Clone();
                        Object element, mappedElement;
                        for (int i = 0; i < copy.Length; i++)
                        {
                            element = copy.GetValue(i) as Object;
                            if (!ReferenceEquals(element, null) && map.TryGetValue(element, out mappedElement))
                                copy.SetValue(mappedElement, i);
                        }
                        f.SetValue(clone, copy);
                        continue;
                    }
                    if (!typeof(Object).IsAssignableFrom(f.FieldType))
                        continue;
                    Object value = f.GetValue(clone) as Object;
                    Object mapped;
                    if (!ReferenceEquals(value, null) && map.TryGetValue(value, out mapped))
                        f.SetValue(clone, mapped);
                }
            }
        }

        /// <summary>Every live object of the type; components and game objects only while active, as Unity does.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            // All holds assets too, so a type such as Material or Mesh gives assets here, whereas
            // Unity's FindObjectsOfType returns none.
            foreach (Object o in All)
            {
                if (o.destroyed || !type.IsInstanceOfType(o))
                    continue;
                Component c = o as Component;
                if (c != null && !c.gameObject.activeInHierarchy)
                    continue;
                GameObject go = o as GameObject;
                if (go != null && !go.activeInHierarchy)
                    continue;
                found.Add(o);
            }
            Array array = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++)
                array.SetValue(found[i], i);
            return (Object[])array;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return (T[])FindObjectsOfType(typeof(T));
        }
    }

    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
    }
}
