// The engine stand-in (UnityEngine): not the engine; only what src calls.

namespace UnityEngine
{
	public class Material : Object
	{
	}
}
