using System.Collections.Generic;
using Cameras;
using Game;
using Geometry;
using J;
using Splines;

/// <summary>
/// The run-out after the finish line: the skier brakes along the lane's finish curve and stops in
/// an end zone or when slow; then the finish animation plays, won or lost.
/// </summary>
public class FinishSequence
{
	public SplineCurve FinishCurve;
	public List<SplineCurve> EndZones;
	public bool Won;

	private const double Braking = 6.0;
	private const double ZoneRadius = 3.0;
	private readonly SkierPhysic skier;
	private readonly BoardPhysics board;

	public FinishSequence(RaceClock clock, SkierPhysic skier, BoardPhysics board)
	{
		this.skier = skier;
		this.board = board;
	}

	public void Update(double dt)
	{
		if (skier.GetStatus() != SkierBase.SkierStatus.FINISHED)
		{
			return;
		}
		Vector3D position = board.GetPosition();
		Vector3D velocity = board.GetVelocity();
		Vector3D heading = velocity;
		heading.Y = 0.0;
		double speed = heading.Magnitude() - Braking * dt;
		if (speed < 1.0 || InEndZone(position))
		{
			board.TeleportTo(Vector3D.Zero);
			board.IsFrozen = true;
			skier.SetStatus(SkierBase.SkierStatus.FINISHANIMATION);
			if (skier.Motion != null)
			{
				skier.Motion.FinishWon = Won;
			}
			return;
		}
		if (FinishCurve != null)
		{
			// Heads for the point of the curve 10 ahead of the one nearest to the skier.
			heading = FinishCurve.GetPositionAtLength(FinishCurve.GetLengthFromPosition(position, true) + 10.0) - position;
			heading.Y = 0.0;
		}
		heading.Normalize();
		Vector3D braked = heading * speed;
		braked.Y = velocity.Y;
		board.TeleportTo(braked);
	}

	private bool InEndZone(Vector3D position)
	{
		if (EndZones == null)
		{
			return false;
		}
		foreach (SplineCurve zone in EndZones)
		{
			if (zone.DistanceToPosition(position, true) < ZoneRadius)
			{
				return true;
			}
		}
		return false;
	}
}
