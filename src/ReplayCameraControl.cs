using UnityEngine;

/// <summary>
/// The replay camera along the track's camera spline and segments; it films the replay or a
/// crash (CurrentCamType). Only the members the race code calls.
/// </summary>
public class ReplayCameraControl : TargetCameraBase
{
	public Transform TrackSpline;
	public Transform ReplaySegmentRoot;

	public ReplaySegment.CamType CurrentCamType { get; set; }
}
