using UnityEngine;

/// <summary>
/// A free camera for looking at a replay; it starts where it is put.
/// </summary>
public class DebugReplayCam : TargetCameraBase
{
	public void MoveTo(Vector3 position)
	{
		transform.position = position;
	}
}
