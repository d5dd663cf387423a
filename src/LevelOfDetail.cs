using System.Collections.Generic;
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
    /// The distance up to which each level (child of this object, finest first) is shown; the
    /// coarsest level is shown beyond the last distance that has a level.
    /// </summary>
    public float[] Distances = new float[0];

    /// <summary>
    /// The roots of the detail levels, the most detailed first.
    /// </summary>
    public List<Transform> LodRoot = new List<Transform>();

    public void Start()
    {
        this.Refresh();
    }

    public void Update()
    {
        if (Enabled)
        {
            this.Refresh();
        }
    }

    /// <summary>
    /// Shows the level for the camera's distance (the finest one without a camera); a disabled
    /// component leaves the renderers as they are.
    /// </summary>
    public void Refresh()
    {
        if (!this.enabled)
        {
            return;
        }
        float distance = CameraTransform == null ? 0f : Vector3.Distance(CameraTransform.position, this.transform.position);
        int level = 0;
        while (level < Distances.Length - 1 && level < this.LodRoot.Count - 1 && distance > Distances[level])
        {
            level++;
        }
        int index = 0;
        foreach (Transform root in this.LodRoot)
        {
            foreach (Renderer renderer in GetLevelRenderers(root))
            {
                renderer.enabled = index == level;
            }
            index++;
        }
    }

    /// <summary>
    /// Applies the level now.
    /// </summary>
    public void ApplyLevel()
    {
        this.Refresh();
    }

    /// <summary>
    /// The renderers of one level.
    /// </summary>
    public static IEnumerable<Renderer> GetLevelRenderers(Transform root)
    {
        return root.GetComponentsInChildren<Renderer>();
    }
}
