using Geometry;
using UnityEngine;

/// <summary>
/// The desktop's follow camera: as SmoothFollowGame, but it waits at the fixed start camera's
/// place until the race frees it (ResetToStart).
/// </summary>
public class SmoothFollowGameDesktop : SmoothFollowGame
{
	public Transform FixedStartCamTransform;

	/// <summary>
	/// Back to the start camera's place (or a fresh follow position without one).
	/// </summary>
	public void ResetToStart()
	{
		hasPosition = FixedStartCamTransform != null;
		if (hasPosition)
		{
			cameraPosition = FixedStartCamTransform.position;
			PathCursor.SnapPosition(new Vector3D(cameraPosition));
			PathCursor.SnapOrientation(new Frame3D(FixedStartCamTransform.rotation));
		}
	}
}
