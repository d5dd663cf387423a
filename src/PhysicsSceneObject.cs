/*
 * Mirrors a physics body's simulated pose onto a Unity GameObject. Awake gives the object an Id
 * that no other instance holds and checks for a Rigidbody and a Collider, and Start forces the
 * Rigidbody kinematic. Once SetPhysicsBody supplies a body, LateUpdate copies that body's pose,
 * interpolated at the static sample time, onto the transform. SyncAllPhysicsObjects puts every
 * bound body back at its stored pose, at rest.
 */
using System;
using Geometry;
using J;
using UnityEngine;
using Utilities;

[ExecuteInEditMode, ObfuscatorSkipMonoBehaviour]
public class PhysicsSceneObject : MonoBehaviour
{
	private Transform cachedTransform;

	public int Id = -1;

	public PhysicsObjectData PhysicsObjectInfo;

	private PhysicsBody physicsBody;

	/// <summary>
	/// One value shared by every instance, so all objects are posed at the same interpolation time
	/// until SetSampleTime changes it.
	/// </summary>
	private static double sampleTime;

	private PhysicsBody GetPhysicsBody()
	{
		return this.physicsBody;
	}

	public void SetPhysicsBody(PhysicsBody body)
	{
		this.physicsBody = body;
	}

	private static double GetSampleTime()
	{
		return PhysicsSceneObject.sampleTime;
	}

	public static void SetSampleTime(double time)
	{
		PhysicsSceneObject.sampleTime = time;
	}

	public void Awake()
	{
		this.cachedTransform = base.transform;
		PhysicsSceneObject[] physicsSceneObjectArray = UnityEngine.Object.FindObjectsOfType<PhysicsSceneObject>();
		if (this.Id == -1)
		{
			// Unassigned Ids take the lowest Id that no other object holds, so three unassigned
			// objects get 0, 1 and 2 as they wake. Clashes between set Ids are only logged below.
			this.Id = 0;
			while (Array.Exists<PhysicsSceneObject>(physicsSceneObjectArray, (PhysicsSceneObject other) => other.Id == this.Id && other != this))
			{
				this.Id++;
			}
		}
		for (int i = 0; i < physicsSceneObjectArray.Length; i++)
		{
			PhysicsSceneObject physicsSceneObject = physicsSceneObjectArray[i];
			// A clash is only logged, and both objects keep running with the same Id.
			if (physicsSceneObject.Id == this.Id && physicsSceneObject != this)
			{
				AppGlobals.LogErrorCategory(LogCat.PHYSICS, string.Concat("PhysicsSceneObject on ", physicsSceneObject.gameObject.name, " has to same Id as ", base.gameObject.name), physicsSceneObject.gameObject);
			}
		}
		Rigidbody rigidbody = base.GetComponent<Rigidbody>();
		if (rigidbody == null)
		{
			AppGlobals.LogErrorCategory(LogCat.PHYSICS, string.Concat("PhysicsSceneObject on ", base.gameObject.name, " needs a Rigidbody component."), base.gameObject);
			// Destroy removes only this component, not the GameObject. The Collider check is
			// skipped when the Rigidbody is missing, so only one error is logged.
			UnityEngine.Object.Destroy(this);
		}
		else if (base.GetComponent<Collider>() == null)
		{
			AppGlobals.LogErrorCategory(LogCat.PHYSICS, string.Concat("PhysicsSceneObject on ", base.gameObject.name, " needs a Collider component."), base.gameObject);
			UnityEngine.Object.Destroy(this);
		}
	}

	public void LateUpdate()
	{
		if (this.GetPhysicsBody() == null)
		{
			return;
		}
		Anchor rigidBodyTransform = this.GetPhysicsBody().Pose;
		Quaternion rotation = rigidBodyTransform.GetInterpolatedOrientation(PhysicsSceneObject.GetSampleTime()).ToQuaternion();
		// The offset stays zero when there is no PhysicsObjectInfo, and then the transform sits
		// exactly at the body's position.
		Vector3 offset = Vector3.zero;
		if (this.PhysicsObjectInfo != null)
		{
			// BcR is rotated into world space and subtracted from the body's position. With BcR
			// (0,1,0) and an identity rotation, the transform ends up one unit below the
			// interpolated body position.
			offset = rotation * this.PhysicsObjectInfo.BcR.ToVector3();
		}
		this.cachedTransform.rotation = rotation;
		this.cachedTransform.position = rigidBodyTransform.GetInterpolatedPosition(PhysicsSceneObject.GetSampleTime()).ToVector3() - offset;
	}

	public void Start()
	{
		Rigidbody rigidbody = base.GetComponent<Rigidbody>();
		// A kinematic Rigidbody is not moved by Unity's own physics, so only the pose written in
		// LateUpdate places the object.
		if (rigidbody != null && !rigidbody.isKinematic)
		{
			AppGlobals.TraceWarningCategory(LogCat.PHYSICS, string.Concat("Rigidbody on ", base.gameObject.name, " is not Kinematic, forcing kinematic"), base.gameObject);
			rigidbody.isKinematic = true;
		}
	}

	public static void SyncAllPhysicsObjects()
	{
		PhysicsSceneObject[] physicsSceneObjectArray = UnityEngine.Object.FindObjectsOfType<PhysicsSceneObject>();
		if (physicsSceneObjectArray == null || physicsSceneObjectArray.Length == 0)
		{
			return;
		}
		int index = 0;
		while (index < physicsSceneObjectArray.Length)
		{
			PhysicsSceneObject physicsSceneObject = physicsSceneObjectArray[index];
			PhysicsBody rigidBodyDynamic = physicsSceneObject.GetPhysicsBody();
			// Objects that have no body yet are skipped.
			if (rigidBodyDynamic == null)
			{
				index++;
				continue;
			}
			Anchor rigidBodyTransform = rigidBodyDynamic.Pose;
			// The position and orientation are snapped to the stored values, and then contacts,
			// velocities, force and torque are cleared, so each body starts again from rest.
			rigidBodyTransform.SnapPosition(physicsSceneObject.PhysicsObjectInfo.BcQ);
			rigidBodyTransform.SnapOrientation(physicsSceneObject.PhysicsObjectInfo.Bcq);
			rigidBodyDynamic.ClearContact();
			rigidBodyDynamic.SetVelocity(Vector3D.Zero);
			rigidBodyDynamic.SetAngularVelocity(Vector3D.Zero);
			rigidBodyDynamic.ClearForce();
			rigidBodyDynamic.ClearTorque();
			index++;
		}
	}
}
