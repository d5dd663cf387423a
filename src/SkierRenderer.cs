using Cameras;
using Magic.Game.Common.User;
using UnityEngine;

/// <summary>
/// The live skier's effects: the model's snow spray runs while it skis on the ground, and a
/// close pass at a gate plays the flag-hit sound node. There is no sound device, so the nodes are
/// only switched on and off.
/// </summary>
public class SkierRenderer : SkierState
{
	public SkierRenderer(SkierPhysic physic, Weather weather) : base(physic, weather)
	{
	}

	public override void Update(bool triggerFlagSound)
	{
		this.SetSpray(!this.context.IsJumping() && !this.context.IsCrashTimerRunning());
		if (this.context.BaseSetup != null && this.context.BaseSetup.SoundFlagHit != null)
		{
			this.context.BaseSetup.SoundFlagHit.gameObject.SetActive(triggerFlagSound);
		}
	}

	public override void Stop()
	{
		this.SetSpray(false);
	}

	private void SetSpray(bool spray)
	{
		if (this.context.Setup != null && this.context.Setup.SkierSnowParticles != null)
		{
			foreach (ParticleEmitter emitter in this.context.Setup.SkierSnowParticles)
			{
				if (emitter != null)
				{
					emitter.emit = spray;
				}
			}
		}
	}
}
