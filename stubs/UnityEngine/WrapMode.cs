// The engine stand-in (UnityEngine): not the engine; only what src calls.
namespace UnityEngine
{
    /// <summary>What happens past the end of a curve or animation.</summary>
    public enum WrapMode
    {
        Once = 1,
        Loop = 2
    }
}
