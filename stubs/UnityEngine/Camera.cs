// The engine stand-in (UnityEngine): not the engine; only what src calls.
namespace UnityEngine
{
    /// <summary>A camera; the stand-in renders nothing, so it is only something to switch on and off.</summary>
    public class Camera : Behaviour
    {
        /// <summary>Where it renders: a render texture, or the screen when null.</summary>
        public RenderTexture targetTexture { get; set; }
    }
}
