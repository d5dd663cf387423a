using UnityEngine;

/// <summary>
/// Base of the game's scripts.
/// </summary>
public class MagicBehaviour : MonoBehaviour
{
    /// <summary>
    /// Unity's Awake message, a hook for subclasses (which call the base first); the base has
    /// nothing to set up.
    /// </summary>
    public virtual void Awake()
    {
    }
}
