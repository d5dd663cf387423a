/*
 * Camera component that either follows a target on its own or replays a supplied anchor path.
 * While no path is set, LateUpdate calls the overridable UpdateCamera with Unity's frame delta or
 * a one-shot override time. Once SetCameraPath receives a non-null path, per-frame updates stop
 * and ApplyTransformAt places the camera at the path cursor's interpolated pose. Start caches the
 * transform that ApplyTransform and ApplyTransformAt write to, so those calls need Start to have
 * run first.
 */
using Geometry;
using UnityEngine;

[ObfuscatorSkipMonoBehaviour]
[AddComponentMenu("Camera-Control/Target Camera Base")]
public class TargetCameraBase : MonoBehaviour
{
	public bool Pause;

	public Transform Target;

	public Vector3 TargetDirection;

	public Vector3 TargetVelocity;

	protected float overrideDeltaTime;

	protected bool IsPathMissing = true;

	protected Anchor PathCursor = new Anchor(true);

	protected Anchor CameraPath;

	protected Transform CameraTransform;

	protected bool HasOverrideTime;

	/// <summary>
	/// The override applies only to the next LateUpdate, which clears the flag after using it.
	/// </summary>
	public void SetOverrideDeltaTime(float deltaTime)
	{
		overrideDeltaTime = deltaTime;
		HasOverrideTime = true;
	}

	protected virtual void UpdateCamera(float deltaTime)
	{
		if (!(Target == null) && !Pause)
		{
		}
	}

	public virtual void ApplyTransform()
	{
		if (!(Target == null) && !Pause)
		{
			CameraTransform.position = PathCursor.GetPosition().ToVector3();
			CameraTransform.rotation = PathCursor.GetOrientation().ToQuaternion();
		}
	}

	public virtual void LateUpdate()
	{
		if (IsPathMissing)
		{
			UpdateCamera((!HasOverrideTime) ? Time.deltaTime : overrideDeltaTime);
			HasOverrideTime = false;
		}
	}

	public virtual void ApplyTransformAt(float time)
	{
		if (!(Target == null) && !Pause && !IsPathMissing)
		{
			CameraTransform.position = PathCursor.GetInterpolatedPosition(time).ToVector3();
			CameraTransform.rotation = PathCursor.GetInterpolatedOrientation(time).ToQuaternion();
		}
	}

	public virtual void Reset()
	{
	}

	public virtual void SetCameraPath(Anchor path)
	{
		CameraPath = path;
		// Passing null switches back to per-frame updates; a real path calls Reset.
		IsPathMissing = path == null;
		if (!IsPathMissing)
		{
			Reset();
		}
	}

	public virtual void Start()
	{
		CameraTransform = base.transform;
	}

	public virtual void OnInterpolate(float time)
	{
	}
}
