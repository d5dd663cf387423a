using UnityEngine;


/// <summary>
/// Simple script to adjust the rotation of the wheels to the direction of the rope.
/// </summary>
	[ObfuscatorSkipMonoBehaviour]
	[AddComponentMenu ( "SC16/SkiLift/SkiLiftMounting" )]
	public class SkiLiftMounting : MonoBehaviour
{
	/// <summary>	The mounting elements.	</summary>
	public Transform[] MountingElements;

	/// <summary>	Gets or sets the mounting elements rotation.	</summary>
	/// <value>	The mounting elements rotation.	</value>
	public float MountingElementsRotation;

	/// <summary>	The last roation angle, saved with the rotated elements.	</summary>
	[SerializeField, HideInInspector]
	float _lastRotAngle;


	/// <summary>	Executes the 'validate' action.	</summary>
	public void OnValidate() {
        

		// Only the change since the last call is applied, so the rotation adds up; _lastRotAngle
		// is serialized with the elements' rotation, so a reload applies nothing again.
		float diff = MountingElementsRotation - _lastRotAngle;

    
		foreach( Transform mountingElement in MountingElements )
		{
            // Each element turns about its own local x axis.
            mountingElement.localRotation *= Quaternion.AngleAxis(diff, Vector3.right);
		}

		_lastRotAngle = MountingElementsRotation;
	}
}
