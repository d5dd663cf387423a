// The engine stand-in (UnityEngine): not the engine; only what src calls.
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    /// <summary>Resumes the coroutine once that much game time (scaled) has passed.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>Resumes the coroutine at the end of the frame, after OnGUI.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A running routine: steps after Update each frame until the thing it yielded is done.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        private int yieldFrame;
        private float resumeTime;
        private bool endOfFrame;
        private Coroutine child;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal void Stop()
        {
            this.done = true;
            this.owner.coroutines.Remove(this);
        }

        /// <summary>Whether the routine may go on now, in the phase after Update (or at the end of frame).</summary>
        internal bool Ready(bool atEndOfFrame)
        {
            if (this.done || this.endOfFrame != atEndOfFrame)
                return false;
            if (this.endOfFrame)
                return true;
            if (Time.frameCount <= this.yieldFrame)
                return false;
            if (this.child != null)
                return this.child.done;
            return Time.time >= this.resumeTime;
        }

        /// <summary>Runs the routine to its next yield and notes what it waits for.</summary>
        internal void Step()
        {
            if (this.done)
                return;
            bool more;
            try
            {
                more = this.routine.MoveNext();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more || this.done)
            {
                this.Stop();
                return;
            }
            object current = this.routine.Current;
            this.yieldFrame = Time.frameCount;
            this.resumeTime = 0f;
            this.endOfFrame = current is WaitForEndOfFrame;
            this.child = current as Coroutine;
            WaitForSeconds wait = current as WaitForSeconds;
            if (wait != null)
                this.resumeTime = Time.time + wait.seconds;
            IEnumerator nested = current as IEnumerator;
            if (nested != null)
                this.child = this.owner.StartCoroutine(nested);
        }
    }
}
