// The engine stand-in (UnityEngine): not the engine; only what src calls.
// Clips are known by name and carry no motion; playing one only advances its time.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8,
    }

    public class AnimationClip : Object
    {
        public float frameRate = 30f;
        public float length = 1f;
    }

    public class AnimationState
    {
        public bool enabled;
        public float weight;
        public float time;
        public float speed = 1f;
        public float length;
        public AnimationClip clip;
    }

    /// <summary>The clips of a model by name (a placeholder model lists the names it has).</summary>
    public class Animation : Behaviour
    {
        private readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        /// <summary>The state of the clip, or null when the model has no such clip.</summary>
        public AnimationState this[string name]
        {
            get
            {
                AnimationState state;
                return name != null && states.TryGetValue(name, out state) ? state : null;
            }
        }

        public void AddClip(AnimationClip clip, string name)
        {
            states[name] = new AnimationState { clip = clip, length = clip.length };
        }

        public bool Play(string name)
        {
            AnimationState state = this[name];
            if (state == null)
                return false;
            foreach (AnimationState other in states.Values)
                other.enabled = other == state;
            state.time = 0f;
            return true;
        }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState state in states.Values)
                {
                    if (state.enabled && state.time < state.length)
                        return true;
                }
                return false;
            }
        }

        public void Stop(string name)
        {
            AnimationState state = this[name];
            if (state != null)
            {
                state.enabled = false;
                state.time = 0f;
            }
        }

        public bool IsPlaying(string name)
        {
            AnimationState state = this[name];
            return state != null && state.enabled && state.time < state.length;
        }

        /// <summary>Plays the first clip added (the default clip).</summary>
        public bool Play()
        {
            foreach (string name in states.Keys)
                return Play(name);
            return false;
        }

        public void Stop()
        {
            foreach (string name in new List<string>(states.Keys))
                Stop(name);
        }

        /// <summary>Playing clips run on with the frame time (EngineHost, each frame before LateUpdate).</summary>
        internal void Update()
        {
            foreach (AnimationState state in states.Values)
            {
                if (state.enabled)
                    state.time += Time.deltaTime * state.speed;
            }
        }
    }
}
