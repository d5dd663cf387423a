// The engine stand-in (UnityEngine): not the engine; only what src calls.
