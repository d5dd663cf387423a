using Geometry;
using UnityEngine;

/// <summary>
/// The third-person camera: each fixed step it moves smoothly to a point behind and above its
/// path's pose (the skier's head) and looks at it; a frozen position only turns the camera.
/// </summary>
public class SmoothFollowGame : TargetCameraBase
{
	public float Distance = 6f;
	public float Height = 2f;
	public float Damping = 0.3f;
	public bool FreezePosition;

	protected Vector3 cameraPosition;
	protected bool hasPosition;

	public override void Reset()
	{
		hasPosition = false;
		FreezePosition = false;
	}

	public override void OnInterpolate(float deltaTime)
	{
		if (Pause || CameraPath == null)
		{
			return;
		}
		Vector3 target = CameraPath.GetPosition().ToVector3();
		Vector3 forward = TargetDirection;
		forward.y = 0f;
		if (forward.sqrMagnitude < 0.0001f)
		{
			forward = Vector3.forward;
		}
		forward = forward.normalized;
		Vector3 wanted = target - forward * Distance + Vector3.up * Height;
		if (!hasPosition)
		{
			cameraPosition = wanted;
			hasPosition = true;
		}
		else if (!FreezePosition)
		{
			cameraPosition += (wanted - cameraPosition) * Damping;
		}
		PathCursor.AddSample(new Vector3D(cameraPosition), new Frame3D(Quaternion.LookRotation(target - cameraPosition)));
	}
}
