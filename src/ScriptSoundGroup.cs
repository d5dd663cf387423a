/*
 * Plays an AudioSource as part of a SoundGroupManager group, under the manager's global priority.
 * Playback needs SetManager first, since Play does nothing without a manager. Volume is the
 * product of the sound's own volume and the group volume. An effective volume of zero stops the
 * source, and raising it from zero restarts looping or fading-in sounds. Update drives the delayed
 * start, PlayUntil's stop time and the linear fades; a fade-out ends by stopping and restoring the
 * pre-fade volume.
 */
using System;
using UnityEngine;

public class ScriptSoundGroup : MagicBehaviour
{
	/// <summary>
	/// A sound starts only when Priority is less than or equal to the manager's GlobalPriority.
	/// </summary>
	public int Priority = 1;
	public bool PlayOnAwake;
	public float DelayPlaybackSecs;
	public SoundGroupManager.SoundGroup SoundGroup;

	/// <summary>
	/// Awake sets this to a positive value only when PlayOnAwake is set with a positive delay;
	/// Update counts it down.
	/// </summary>
	private float mDelayPlaybackSecsLeft = -1f;
	private float mGroupVolume = 1f;
	private float mVolume = 1f;
	private bool mFadingIn;
	/// <summary>
	/// A fade is tracked as total and remaining seconds plus mFadeVolFrom. For a fade-out that is
	/// the starting volume; for a fade-in it is the target volume.
	/// </summary>
	private float mFadeDurationInSecs;
	private float mFadeVolFrom;
	private float mFadeDurationSecsLeft;
	/// <summary>
	/// Set by Play only for looping clips, so IsPlaying and a later volume increase from zero treat
	/// a silenced loop as still playing.
	/// </summary>
	private bool mIsPlaying;
	private SoundGroupManager mManagerReference;
	/// <summary>
	/// A value of zero disables the stop time. Play resets it, so PlayUntil has to set it after
	/// calling Play.
	/// </summary>
	private float mStopAfter;
	private bool mIsInit;
	private bool mFadeRunning;

	/// <summary>
	/// The component is looked up again on every access.
	/// </summary>
	public AudioSource AudioSource
	{
		get
		{
			return base.GetComponent<AudioSource>();
		}
	}

	public float GroupVolume
	{
		get
		{
			return this.mGroupVolume;
		}
		set
		{
			this.mGroupVolume = value;
			// Re-applies the sound volume so that the new group factor reaches the AudioSource.
			this.Volume = this.mVolume;
		}
	}

	public bool IsPlaying
	{
		get
		{
			return this.mIsPlaying || this.AudioSource.isPlaying;
		}
	}

	public float Volume
	{
		get
		{
			return this.mVolume;
		}
		set
		{
			this.mVolume = value;
			// Example: a sound volume of 0.5 in a group at 0.8 gives an AudioSource volume of 0.4.
			float tempVol = this.mVolume * this.mGroupVolume;
			if (this.mIsInit && this.mManagerReference != null)
			{
				// A zero effective volume stops the source; raising it again from zero restarts a
				// looping sound that is still flagged as playing, or a sound fading in, provided the
				// priority allows.
				if (tempVol == 0f)
				{
					this.AudioSource.Stop();
				}
				else if (this.Priority <= this.mManagerReference.GlobalPriority && this.AudioSource.volume == 0f && (this.mIsPlaying || (this.mFadeIsRunning && this.mFadingIn)))
				{
					this.AudioSource.Play();
				}
			}
			// The assignment comes after the zero checks, because those compare against the
			// source's old volume.
			this.AudioSource.volume = tempVol;
		}
	}

	public bool mFadeIsRunning
	{
		get
		{
			return this.mFadeRunning;
		}
		protected set
		{
			this.mFadeRunning = value;
		}
	}

	public override void Awake()
	{
		base.Awake();
		this.mIsInit = true;
		if (this.PlayOnAwake)
		{
			if (this.DelayPlaybackSecs > 0f)
			{
				this.mDelayPlaybackSecsLeft = this.DelayPlaybackSecs;
			}
			else
			{
				this.Play();
			}
		}
	}

	public void FadeIn(float fadeSecs)
	{
		this.Play();
		this.StartFadeIn(fadeSecs);
	}

	public void Play()
	{
		int globalPriority = 1;
		if (this.mManagerReference != null)
		{
			globalPriority = this.mManagerReference.GlobalPriority;
			// A fresh Play cancels any stop time left over from an earlier PlayUntil.
			this.mStopAfter = 0f;
			if (this.mFadeIsRunning)
			{
				this.mFadeIsRunning = false;
				// Cancelling a running fade puts the volume back to the stored fade volume, so the
				// new playback does not inherit a partial volume.
				this.Volume = this.mFadeVolFrom;
			}
			if (this.Priority <= globalPriority)
			{
				// A silenced source is not started. The Volume setter restarts it later when the
				// volume rises from zero.
				if (!this.mIsInit || this.AudioSource.volume > 0f)
				{
					this.AudioSource.Play();
				}
			}
			if (this.AudioSource.loop)
			{
				this.mIsPlaying = true;
			}
		}
	}

	public void PlayAtPosition(Vector3 position)
	{
		int globalPriority = 1;
		if (this.mManagerReference != null)
		{
			globalPriority = this.mManagerReference.GlobalPriority;
			if (this.Priority <= globalPriority)
			{
				if (!this.mIsInit || this.AudioSource.volume > 0f)
				{
					this.PlayClipAt(this.AudioSource.clip, position);
				}
			}
		}
	}

	public void PlayFromRandomPosition(float fadeSecs = 0f)
	{
		// The random start offset is set only when a clip exists and nothing is playing, so an
		// already-running sound keeps its position.
		if (this.AudioSource.clip != null && !this.mIsPlaying && !this.AudioSource.isPlaying)
		{
			float clipLength = this.AudioSource.clip.length;
			float rndTime = UnityEngine.Random.Range(0f, 1f) * clipLength;
			this.AudioSource.time = rndTime;
		}
		this.Play();
		this.StartFadeIn(fadeSecs);
	}

	public void PlayUntil(float stopAfterSecs)
	{
		this.Play();
		// Set after Play, because Play clears mStopAfter.
		this.mStopAfter = stopAfterSecs;
	}

	public void SetManager(SoundGroupManager manager)
	{
		this.mManagerReference = manager;
	}

	public void Stop()
	{
		this.AudioSource.Stop();
		this.mIsPlaying = false;
	}

	public void FadeOut(float fadeSecs)
	{
		if (fadeSecs > 0f && base.GetComponent<AudioSource>().isPlaying)
		{
			this.mFadeDurationInSecs = fadeSecs;
			this.mFadeDurationSecsLeft = fadeSecs;
			// The current volume is stored so that the end of the fade can restore it after
			// stopping.
			this.mFadeVolFrom = this.Volume;
			this.mFadeIsRunning = true;
			this.mFadingIn = false;
		}
		else
		{
			// A non-positive duration, or a source that is not playing, stops the sound at once.
			this.Stop();
		}
	}

	public void Update()
	{
		if (this.mDelayPlaybackSecsLeft > 0f)
		{
			this.mDelayPlaybackSecsLeft -= Time.deltaTime;
			// Playback starts on the frame the countdown drops below zero.
			if (this.mDelayPlaybackSecsLeft < 0f)
			{
				this.Play();
			}
		}
		// Compares the source's playback position in seconds, not the time since Play was called.
		if (this.mStopAfter > 0f && GetComponent<AudioSource>().time >= this.mStopAfter)
		{
			this.Stop();
			this.mStopAfter = 0f;
		}
		if (!this.mFadeIsRunning)
		{
			return;
		}
		this.mFadeDurationSecsLeft -= Time.deltaTime;
		// Example: a 2-second fade-out from 0.8 with 1.5 seconds left gives 0.75 and a volume of
		// 0.6; a fade-in inverts this to 0.25, giving 0.2.
		float percentage = this.mFadeDurationSecsLeft / this.mFadeDurationInSecs;
		if (this.mFadingIn)
		{
			percentage = 1f - percentage;
		}
		// Clamping keeps the volume between 0 and mFadeVolFrom when a frame overshoots the end of
		// the fade.
		this.Volume = Mathf.Clamp01(percentage) * this.mFadeVolFrom;
		if (percentage <= 0f || percentage >= 1f)
		{
			this.mFadeIsRunning = false;
			if (!this.mFadingIn)
			{
				this.Stop();
				// Restoring the volume after Stop leaves a faded-out sound ready to play again at
				// its former level.
				this.Volume = this.mFadeVolFrom;
			}
		}
	}

	private void PlayClipAt(AudioClip clip, Vector3 position)
	{
		GameObject go = new GameObject("TempAudio");
		go.transform.position = position;
		AudioSource sourceTemp = go.AddComponent<AudioSource>();
		sourceTemp.clip = this.AudioSource.clip;
		sourceTemp.volume = this.AudioSource.volume;
		sourceTemp.rolloffMode = this.AudioSource.rolloffMode;
		sourceTemp.minDistance = this.AudioSource.minDistance;
		sourceTemp.maxDistance = this.AudioSource.maxDistance;
		sourceTemp.Play();
		// The temporary object is destroyed after the clip's length, which ends the one-shot copy
		// once it has played through.
		UnityEngine.Object.Destroy(go, clip.length);
	}

	private void StartFadeIn(float fadeSecs)
	{
		if (fadeSecs > 0f)
		{
			this.mFadeDurationInSecs = fadeSecs;
			this.mFadeDurationSecsLeft = fadeSecs;
			this.mFadeVolFrom = this.Volume;
			// Setting zero here stops the source through the Volume setter; Update then restarts
			// it once the fade raises the volume, because the fade is running and fading in.
			this.Volume = 0.0f;
			this.mFadeIsRunning = true;
			this.mFadingIn = true;
		}
	}
}
