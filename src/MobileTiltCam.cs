/*
 * Rolls this object about its local z-axis to follow the device's sideways tilt, easing toward it
 * by Damping each frame. Enabled ignores writes before Start, and turning it off zeroes the roll.
 */
using UnityEngine;

[AddComponentMenu("Camera-Control/Tilt Cam")]
[ObfuscatorSkipMonoBehaviour]
public class MobileTiltCam : MonoBehaviour
{
	public float Angle;
	public float Damping = 1.0f;
	
	public bool Enabled {
		get { return enabled;}
		set { if(!mIsInitialized)	return; enabled = value; 
			if(!enabled && mTransform != null) 
			{
				mTransform.localRotation = Quaternion.identity;
				Angle = 0.0f;
			}
		}
	}
	private bool enabled;
	private bool mIsInitialized;
	
	private Transform mTransform;

	public void LateUpdate()
	{
		if(!enabled)	return;
		
		if(mIsInitialized)
		{
			float angle;
			angle = -Input.acceleration.x;
			
			if(Damping > 0)
			{
				Angle = Mathf.Lerp(Angle, angle, Damping * Time.deltaTime);
			}
			else
			{
				Angle = angle;
			}
		}
		
		Quaternion rot = new Quaternion();
		// An acceleration.x of 0.5 gives Angle -0.5 and a roll of -45 degrees.
		rot.eulerAngles = new Vector3( 0.0f, 0.0f, Angle * 90.0f);
		
		mTransform.localRotation = rot;
	}

	public void Start()
	{
		mTransform = this.transform;
		mIsInitialized = true;
	}
}
