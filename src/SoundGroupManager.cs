using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps a volume per sound group and applies it to every ScriptSoundGroup of that group in the
/// scene, those that appear later too (it attaches itself to the root to look for them each
/// frame). A group whose volume was never set plays at 1.
/// </summary>
public class SoundGroupManager : State
{
	public enum SoundGroup
	{
		AMBIENCE,
		MUSIC,
		PLAYER,
		STARTBEEP
	}

	/// <summary>
	/// Sounds whose Priority is above it don't play.
	/// </summary>
	public int GlobalPriority = 1;

	private readonly Dictionary<SoundGroup, float> volumes = new Dictionary<SoundGroup, float>();

	private readonly List<ScriptSoundGroup> sounds = new List<ScriptSoundGroup>();

	/// <summary>
	/// Sets the volume of a group.
	/// </summary>
	public void SetGroupVolume(SoundGroup group, float volume)
	{
		this.volumes[group] = volume;
		if (!this.IsAttached())
		{
			ControlNode.Instance.AddChild(this);
		}
		this.FindSounds();
		foreach (ScriptSoundGroup sound in this.sounds)
		{
			if (sound.SoundGroup == group)
			{
				sound.GroupVolume = volume;
			}
		}
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		this.FindSounds();
	}

	/// <summary>
	/// Takes on the sounds not known yet: they get this manager and their group's volume.
	/// </summary>
	private void FindSounds()
	{
		this.sounds.RemoveAll(sound => sound == null);
		foreach (ScriptSoundGroup sound in Object.FindObjectsOfType(typeof(ScriptSoundGroup)))
		{
			if (!this.sounds.Contains(sound))
			{
				this.sounds.Add(sound);
				sound.SetManager(this);
				float volume;
				sound.GroupVolume = this.volumes.TryGetValue(sound.SoundGroup, out volume) ? volume : 1f;
			}
		}
	}
}
