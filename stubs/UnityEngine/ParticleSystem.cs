// Stand-in for the Unity engine (UnityEngine), not the real engine: ParticleSystem (nothing renders: it keeps
// whether it plays; Play and Stop reach the particle systems below it, as Unity's do).
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public float playbackSpeed { get; set; } = 1f;

        public void Play()
        {
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) p.isPlaying = true;
        }

        public void Stop()
        {
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) p.isPlaying = false;
        }
    }
}
