using Geometry;
using UnityEngine;

/// <summary>
/// The skier's own view: the camera sits on its path's pose (the head); with jitter on it
/// shakes with the grip (playerPosition) while on the ground.
/// </summary>
public class FirstPersonCam : TargetCameraBase
{
	public bool IsFirstPersonFlying;
	public double playerPosition;
	public bool IsJitterActive;
	public float JitterAmount = 0.02f;

	private int step;

	public override void OnInterpolate(float deltaTime)
	{
		if (Pause || CameraPath == null)
		{
			return;
		}
		Vector3D position = CameraPath.GetPosition();
		if (IsJitterActive && !IsFirstPersonFlying)
		{
			step++;
			position.Y += JitterAmount * playerPosition * ((step & 1) == 0 ? 1.0 : -1.0);
		}
		PathCursor.AddSample(position, CameraPath.GetOrientation());
	}
}
