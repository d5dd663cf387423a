// The engine stand-in (UnityEngine): not the engine; only what src calls.
using System;

namespace UnityEngine
{
    /// <summary>A part of a GameObject; its name and tag are the object's.</summary>
    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject
        {
            get { return this.owner; }
        }

        public Transform transform
        {
            get { return this.owner.transform; }
        }

        public override string name
        {
            get { return this.owner != null ? this.owner.name : base.name; }
            set
            {
                if (this.owner != null)
                    this.owner.name = value;
                else
                    base.name = value;
            }
        }

        public string tag
        {
            get { return this.owner.tag; }
            set { this.owner.tag = value; }
        }

        public Component GetComponent(Type type)
        {
            return this.owner.GetComponent(type);
        }

        public T GetComponent<T>()
        {
            return this.owner.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return this.owner.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return this.owner.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return this.owner.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return this.owner.GetComponentsInChildren<T>(includeInactive);
        }

        public Component[] GetComponentsInChildren(Type type)
        {
            return this.owner.GetComponentsInChildren(type);
        }

        public T GetComponentInParent<T>()
        {
            return this.owner.GetComponentInParent<T>();
        }

        /// <summary>A component goes alone (off its object), or with its object; a Transform only with its object.</summary>
        internal override void DestroyNow()
        {
            // Destroying a Transform on its own returns here without doing anything, while Unity
            // refuses it with a logged error; a Transform goes only when its whole object is being
            // destroyed.
            if (this is Transform && !this.owner.dying)
                return;
            base.DestroyNow();
            if (!this.owner.dying)
                this.owner.components.Remove(this);
        }

        /// <summary>The old shortcut: the object's Renderer.</summary>
        public Renderer renderer
        {
            get { return this.GetComponent<Renderer>(); }
        }
    }

    /// <summary>A component that can be switched on and off.</summary>
    public class Behaviour : Component
    {
        private bool enabledFlag = true;

        public bool enabled
        {
            get { return this.enabledFlag; }
            set
            {
                if (this.enabledFlag == value)
                    return;
                this.enabledFlag = value;
                this.OnEnabledChanged();
            }
        }

        internal virtual void OnEnabledChanged()
        {
        }
    }
}
