using UnityEngine;

/// <summary>
/// Level of detail of the race scene: switched off while a race is set up, on again (with the
/// camera to measure from) once its scene has loaded.
/// </summary>
public class LevelOfDetail : MonoBehaviour
{
    public static bool Enabled;

    /// <summary>
    /// The camera the detail is measured from; null until the race camera sets it.
    /// </summary>
    public static Transform CameraTransform;

    /// <summary>
    /// The roots of the detail levels, the most detailed first.
    /// </summary>
    public System.Collections.Generic.List<Transform> LodRoot = new System.Collections.Generic.List<Transform>();
}
