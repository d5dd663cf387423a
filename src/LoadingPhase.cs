/// <summary>
/// The root's global loading phase: nothing requested yet, bundles loading, the post-load actions
/// (late enabling) running, or everything loaded.
/// </summary>
public enum LoadingPhase
{
    NONE,
    BUNDLES,
    POSTACTIONS,
    FINISHED
}
