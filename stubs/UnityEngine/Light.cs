// The engine stand-in (UnityEngine): not the engine; only what src calls.
namespace UnityEngine
{
	/// <summary>A light; nothing is lit, so it is only something to switch on and off.</summary>
	public class Light : Behaviour
	{
	}
}
