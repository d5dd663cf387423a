// The engine stand-in (UnityEngine): not the engine; only what src calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>A script: the engine finds its messages (Awake, Start, Update, OnGUI...) by name, whatever their access.</summary>
    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messageCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        internal bool awoken;
        internal bool started;
        internal bool enableCalled;
        internal List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>The message method of that name (no parameters, or one bool), or null.</summary>
        internal MethodInfo FindMessage(string message)
        {
            Dictionary<string, MethodInfo> methods;
            Type type = this.GetType();
            lock (messageCache)
            {
                if (!messageCache.TryGetValue(type, out methods))
                    messageCache[type] = methods = new Dictionary<string, MethodInfo>();
                MethodInfo found;
                if (methods.TryGetValue(message, out found))
                    return found;
                for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        ParameterInfo[] ps = m.GetParameters();
                        if (m.Name == message && !m.IsGenericMethodDefinition &&
                            (ps.Length == 0 || (ps.Length == 1 && ps[0].ParameterType == typeof(bool))))
                        {
                            found = m;
                            break;
                        }
                    }
                }
                methods[message] = found;
                return found;
            }
        }

        internal bool HasMessage(string message)
        {
            return this.FindMessage(message) != null;
        }

        /// <summary>Calls a message if the script has it; an exception is logged, as the engine does, and the frame goes on.
        /// A message that returns IEnumerator (Start) runs as a coroutine.</summary>
        internal void SendEngineMessage(string message, bool arg)
        {
            MethodInfo m = this.FindMessage(message);
            if (m == null || (EngineHost.EditMode && !this.GetType().IsDefined(typeof(ExecuteInEditMode), false)))
                return;
            try
            {
                object result = m.Invoke(this, m.GetParameters().Length == 1 ? new object[] { arg } : null);
                IEnumerator routine = result as IEnumerator;
                if (routine != null)
                    this.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        internal void SendEngineMessage(string message)
        {
            this.SendEngineMessage(message, false);
        }

        /// <summary>The object became active (or the script was added to an active object): Awake once, then OnEnable.</summary>
        internal void Activate()
        {
            if (!this.awoken)
            {
                this.awoken = true;
                EngineHost.RegisterBehaviour(this);
                this.SendEngineMessage("Awake");
            }
            if (this.enabled && !this.enableCalled && !this.destroyed && this.gameObject.activeInHierarchy)
            {
                this.enableCalled = true;
                this.SendEngineMessage("OnEnable");
            }
        }

        /// <summary>The object became inactive or goes away: OnDisable, and its coroutines stop.</summary>
        internal void Deactivate()
        {
            this.StopAllCoroutines();
            if (this.enableCalled)
            {
                this.enableCalled = false;
                this.SendEngineMessage("OnDisable");
            }
        }

        internal override void OnEnabledChanged()
        {
            if (!this.awoken || this.destroyed || !this.gameObject.activeInHierarchy)
                return;
            if (this.enabled)
                this.Activate();
            else if (this.enableCalled)
            {
                this.enableCalled = false;
                this.SendEngineMessage("OnDisable");
            }
        }

        internal override void DestroyNow()
        {
            if (this.destroyed)
                return;
            this.Deactivate();
            if (this.awoken)
                this.SendEngineMessage("OnDestroy");
            base.DestroyNow();
        }

        /// <summary>A copy made by Instantiate starts its own life.</summary>
        internal void ResetLifecycle()
        {
            this.awoken = false;
            this.started = false;
            this.enableCalled = false;
            this.coroutines = new List<Coroutine>();
        }

        /// <summary>Runs the routine up to its first yield now, then on in the frames after, as the engine does.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
                throw new ArgumentNullException("routine");
            if (this.destroyed || !this.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + this.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine);
            this.coroutines.Add(c);
            EngineHost.AddCoroutine(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in this.coroutines.ToArray())
            {
                if (c.routine == routine)
                    c.Stop();
            }
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
                routine.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in this.coroutines.ToArray())
                c.Stop();
        }
    }
}
