using Cameras;
using Game;
using Magic.Game.Common.User;

/// <summary>
/// Per fixed frame, feeds the board's state to the skier's large snow spray: it bursts on the
/// landing frame of a jump and while the board skids.
/// </summary>
public class SkierAnimator
{
	private readonly SkierPhysic skier;
	private readonly BoardPhysics board;
	private readonly Weather weather;

	/// <summary>
	/// The frame the last burst started on.
	/// </summary>
	public int LastBurstFrame = -1;

	public SkierAnimator(SkierPhysic skier, BoardPhysics board, Weather weather)
	{
		this.skier = skier;
		this.board = board;
		this.weather = weather;
	}

	public void UpdateSpray(int frame)
	{
		bool landed = board.GetWasJumping() && !board.GetIsJumping();
		if (landed || board.IsSkidding)
		{
			LastBurstFrame = frame;
		}
		bool burst = LastBurstFrame >= 0 && frame - LastBurstFrame < 10 && weather != Weather.ICE;
		if (skier.Setup != null && skier.Setup.SkierLargeSnowParticles != null)
		{
			foreach (UnityEngine.ParticleEmitter emitter in skier.Setup.SkierLargeSnowParticles)
			{
				if (emitter != null)
				{
					emitter.emit = burst;
				}
			}
		}
	}
}
