using Cameras;
using UnityEngine;

/// <summary>
/// Put on the race camera object by CameraRig: hands the engine's LateUpdate to the rig.
/// </summary>
public class RaceCamerasTrigger : MonoBehaviour
{
	public CameraRig Target;

	public void LateUpdate()
	{
		if (Target != null)
		{
			Target.LateUpdate();
		}
	}
}
