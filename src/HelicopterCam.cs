using Geometry;
using UnityEngine;

/// <summary>
/// A camera flying high behind the skier, looking down at its path's pose.
/// </summary>
public class HelicopterCam : TargetCameraBase
{
	public float Distance = 15f;
	public float Height = 25f;

	public override void OnInterpolate(float deltaTime)
	{
		if (Pause || CameraPath == null)
		{
			return;
		}
		Vector3 target = CameraPath.GetPosition().ToVector3();
		Vector3 position = target - Vector3.forward * Distance + Vector3.up * Height;
		PathCursor.AddSample(new Vector3D(position), new Frame3D(Quaternion.LookRotation(target - position)));
	}
}
