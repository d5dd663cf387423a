/*
 * Base race mode that records the current game mode, track and weather, keeps pause and replay
 * flags, and drives Unity's Time.timeScale. Pausing sets the time scale to 0, while the chosen
 * game speed is kept in pausedTimeScale and restored on unpause.
 */
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using UnityEngine;

public abstract class ModeRace : ModePlay
{
	public GameMode CurrentGameMode;
	public int CurrentTrackId;
	public string CurrentTrackName;
	public Weather CurrentWeather;
	/// <summary>
	/// The speed to use while not paused; SetPaused restores it.
	/// </summary>
	private float pausedTimeScale;
	private bool isPaused;
	private bool isReplay;

	protected ModeRace() : base()
	{
	}

	public bool IsPaused
	{
		get{
			return this.isPaused;
		}
		protected set{
			this.isPaused = value;
		}
	}

	public bool IsReplay
	{
		get{
			return this.isReplay;
		}
		protected set{
			this.isReplay = value;
		}
	}

	public override void OnEnter()
	{
		base.OnEnter();
		this.CurrentGameMode = GameMode.DEFAULT;
		// Resets the resume speed to 1, but OnEnter itself leaves Time.timeScale unchanged.
		this.pausedTimeScale = 1f;
		// Level of detail is switched off on enter and switched back on in OnLateEnable, with its
		// camera transform cleared there.
		LevelOfDetail.Enabled = false;
	}

	protected override void OnLateEnable()
	{
		base.OnLateEnable();
		LevelOfDetail.CameraTransform = null;
		LevelOfDetail.Enabled = true;
	}

	public virtual void SetReplay(bool replay)
	{
		this.IsReplay = replay;
	}

	public virtual void SetPaused(bool paused)
	{
		this.IsPaused = paused;
		Time.timeScale = (!this.IsPaused) ? this.pausedTimeScale : 0f;
	}

	public void SetGameSpeed(float speed)
	{
		this.pausedTimeScale = speed;
		// While paused the speed is only kept for the unpause.
		Time.timeScale = (!this.IsPaused) ? speed : 0f;
	}
}
