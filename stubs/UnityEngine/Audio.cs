// Stands in for Unity's AudioSource and AudioClip; playing a sound prints "sound <clip name>".
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = lengthSamples / (float)frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        [NonSerialized] private float playEnd = -1;

        // Playing until Stop or until the clip's length has passed.
        public bool isPlaying { get { return Time.time < playEnd; } }

        public void Play()
        {
            if (clip == null) return;
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            Console.WriteLine("sound " + clip.name);
            playEnd = Time.time + clip.length;
        }

        public void Stop() { playEnd = -1; }
    }
}
