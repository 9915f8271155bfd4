// Stand-in for UnityEngine's AudioSource (headless): plays nothing, but keeps its clip, volume and whether it is
// playing (for the clip's length, in real time), and writes a line to the standard error for each clip played.
namespace UnityEngine
{
    public sealed partial class AudioSource : Behaviour
    {
        float playingUntil = -1f;

        public AudioClip clip { get; set; }
        /// <summary>
        /// Any value is kept here, while Unity clamps volume to 0..1.
        /// </summary>
        public float volume { get; set; } = 1f;
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying => Time.realtimeSinceStartup < playingUntil;

        public void Play()
        {
            playingUntil = Time.realtimeSinceStartup + (clip != null ? clip.length : 0f);
            System.Console.Error.WriteLine("AudioSource.Play: " + clip?.name);
        }
        public void Stop() => playingUntil = -1f;
    }
}
