// The engine stand-in (UnityEngine): not the engine; only what src calls.
namespace UnityEngine
{
    /// <summary>The listener; only its master volume.</summary>
    public class AudioListener : Behaviour
    {
        public static float volume { get; set; }
    }

    /// <summary>A sound; the stand-in has no audio data, only a length.</summary>
    public sealed class AudioClip : Object
    {
        public float length { get; set; }
    }

    /// <summary>A sound player without a sound device: it plays for the clip's length in game time (or on, when looping).</summary>
    public class AudioSource : Behaviour
    {
        private float startTime = -1f;

        public AudioSource()
        {
            this.volume = 1f;
            this.minDistance = 1f;
            this.maxDistance = 500f;
        }

        public AudioClip clip { get; set; }
        public float volume { get; set; }
        public bool loop { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; }
        public float maxDistance { get; set; }

        public bool isPlaying
        {
            get { return this.startTime >= 0f && this.clip != null && (this.loop || Time.time - this.startTime < this.clip.length); }
        }

        /// <summary>The play position in seconds.</summary>
        public float time
        {
            get
            {
                if (!this.isPlaying)
                    return 0f;
                float t = Time.time - this.startTime;
                return this.loop && this.clip.length > 0f ? t % this.clip.length : t;
            }
            set { this.startTime = Time.time - value; }
        }

        public void Play()
        {
            if (this.clip != null)
                this.startTime = Time.time;
        }

        public void Stop()
        {
            this.startTime = -1f;
        }

        /// <summary>A one-shot sound does not change what the source is playing.</summary>
        public void PlayOneShot(AudioClip clip)
        {
        }
    }

    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2,
    }
}
