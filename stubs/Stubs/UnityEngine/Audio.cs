// Stand-in for UnityEngine's AudioSource (headless): plays nothing, but keeps its clip, volume and whether it is
// playing (for the clip's length, in real time).
namespace UnityEngine
{
    public sealed partial class AudioSource : Behaviour
    {
        float playingUntil = -1f;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying => Time.realtimeSinceStartup < playingUntil;

        public void Play() => playingUntil = Time.realtimeSinceStartup + (clip != null ? clip.length : 0f);
        public void Stop() => playingUntil = -1f;
    }
}
