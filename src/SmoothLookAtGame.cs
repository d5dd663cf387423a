using UnityEngine;

/// <summary>
/// The crash camera: stays where it is, keeps the target between MinDistance and MaxDistance
/// and turns to look at it every frame.
/// </summary>
public class SmoothLookAtGame : TargetCameraBase
{
	public float MinDistance = 4f;
	public float MaxDistance = 12f;

	protected override void UpdateCamera(float deltaTime)
	{
		if (Target == null || Pause || CameraTransform == null)
		{
			return;
		}
		Vector3 offset = CameraTransform.position - Target.position;
		float distance = offset.magnitude;
		if (distance > MaxDistance || distance < MinDistance)
		{
			Vector3 direction = distance > 0.001f ? offset / distance : Vector3.up;
			CameraTransform.position = Target.position + direction * Mathf.Clamp(distance, MinDistance, MaxDistance);
		}
		CameraTransform.rotation = Quaternion.LookRotation(Target.position - CameraTransform.position);
	}
}
