// Stand-in for the Unity engine (UnityEngine), not the real engine: AudioSource, AudioClip and
// ParticleSystem. Nothing sounds or renders: they keep their values and whether they are playing.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; set; }
        public int samples { get; set; }
        public int channels { get; set; }
        public int frequency { get; set; }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioSource()
        {
            volume = 1f;
            pitch = 1f;
        }

        public AudioClip clip { get; set; }
        public float volume { get; set; }
        public float pitch { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; }
        public float time { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Play(ulong delay) { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public sealed class ParticleSystem : Component
    {
        public ParticleSystem()
        {
            playbackSpeed = 1f;
            startSize = 1f;
            startLifetime = 5f;
            startSpeed = 5f;
            startColor = Color.white;
            enableEmission = true;
        }

        public bool isPlaying { get; private set; }
        public bool isStopped { get { return !isPlaying; } }
        public bool isPaused { get; private set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; }
        public bool enableEmission { get; set; }
        public float playbackSpeed { get; set; }
        public float startDelay { get; set; }
        public float startSize { get; set; }
        public float startLifetime { get; set; }
        public float startSpeed { get; set; }
        public Color startColor { get; set; }
        public float emissionRate { get; set; }
        public float duration { get; set; }
        public float time { get; set; }
        public int particleCount { get { return 0; } }

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            isPlaying = true;
            isPaused = false;
            if (withChildren) foreach (ParticleSystem p in Children()) p.Play(false);
        }

        public void Stop() { Stop(true); }

        public void Stop(bool withChildren)
        {
            isPlaying = false;
            isPaused = false;
            if (withChildren) foreach (ParticleSystem p in Children()) p.Stop(false);
        }

        public void Pause() { Pause(true); }

        public void Pause(bool withChildren)
        {
            isPaused = true;
            isPlaying = false;
            if (withChildren) foreach (ParticleSystem p in Children()) p.Pause(false);
        }

        public void Clear() { }
        public void Clear(bool withChildren) { }
        public void Simulate(float t) { time += t; }
        public void Emit(int count) { }
        public bool IsAlive() { return isPlaying; }
        public bool IsAlive(bool withChildren) { return isPlaying; }

        ParticleSystem[] Children()
        {
            ParticleSystem[] all = GetComponentsInChildren<ParticleSystem>(true);
            System.Collections.Generic.List<ParticleSystem> list = new System.Collections.Generic.List<ParticleSystem>();
            foreach (ParticleSystem p in all) if ((object)p != this) list.Add(p);
            return list.ToArray();
        }
    }
}
