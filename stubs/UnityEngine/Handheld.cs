// The engine stand-in (UnityEngine): not the engine; only what src calls. There is no device to
// vibrate: the request goes to the log.
namespace UnityEngine
{
    public static class Handheld
    {
        public static void Vibrate()
        {
            Debug.Log("Handheld.Vibrate");
        }
    }
}
