// Stand-in for the engine's audio: sources remember their settings; nothing is heard.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        AudioClip() { }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float time;
        public bool loop;
        public bool playOnAwake = true;

        public void Play() { }
        public void PlayDelayed(float delay) { }
        public void Stop() { }
    }
}
