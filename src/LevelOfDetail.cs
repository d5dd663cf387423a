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
    /// The levels: the object's children, finest first.
    /// </summary>
    public System.Collections.Generic.List<Transform> LodRoot
    {
        get
        {
            System.Collections.Generic.List<Transform> levels = new System.Collections.Generic.List<Transform>();
            for (int i = 0; i < this.transform.childCount; i++)
            {
                levels.Add(this.transform.GetChild(i));
            }
            return levels;
        }
    }
}
