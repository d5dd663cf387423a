/// <summary>
/// The race's frame time: real frame time normally; a fixed small step while ragdolls run (the
/// engine's physics needs small steps), and none once stopped.
/// </summary>
public class FrameStepper
{
	/// <summary>
	/// The stepper's time is used instead of the frame's.
	/// </summary>
	public bool UseStepperTime;

	/// <summary>
	/// In ragdoll stepping.
	/// </summary>
	public bool IsRagdollStepping;

	private readonly float step;
	private readonly float maxDelta;
	private bool stopped;

	public FrameStepper(float step, float maxDelta)
	{
		this.step = step;
		this.maxDelta = maxDelta;
	}

	/// <summary>
	/// Normal stepping.
	/// </summary>
	public void StepNormally()
	{
		IsRagdollStepping = false;
		UseStepperTime = stopped;
	}

	/// <summary>
	/// Ragdoll stepping: the fixed step each frame.
	/// </summary>
	public void StepRagdoll()
	{
		IsRagdollStepping = true;
		UseStepperTime = true;
	}

	/// <summary>
	/// The time of this frame.
	/// </summary>
	public double GetDeltaTime()
	{
		return stopped ? 0.0 : System.Math.Min(step, maxDelta);
	}

	/// <summary>
	/// Stops the race time.
	/// </summary>
	public void Stop()
	{
		stopped = true;
		UseStepperTime = true;
	}
}
