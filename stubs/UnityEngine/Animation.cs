// The engine stand-in (UnityEngine): not the engine; only what src calls.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>A legacy animation: its clips by name and which one plays; nothing moves.</summary>
	public class Animation : Behaviour
	{
		private readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		/// <summary>The state of the clip of that name, or null.</summary>
		public AnimationState this[string name]
		{
			get
			{
				AnimationState state;
				return this.states.TryGetValue(name, out state) ? state : null;
			}
		}

		public bool isPlaying { get; private set; }

		public void AddClip(AnimationClip clip, string newName)
		{
			this.states[newName] = new AnimationState { clip = clip, name = newName };
		}

		/// <summary>Plays the clip alone; false if there is no clip of that name.</summary>
		public bool Play(string animation)
		{
			AnimationState played = this[animation];
			if (played == null)
				return false;
			foreach (AnimationState state in this.states.Values)
				state.enabled = state == played;
			this.isPlaying = true;
			return true;
		}
	}

	public sealed class AnimationState
	{
		public AnimationClip clip { get; internal set; }

		public string name { get; internal set; }

		public float weight { get; set; }

		public bool enabled { get; set; }
	}

	public sealed class AnimationClip : Object
	{
	}
}
