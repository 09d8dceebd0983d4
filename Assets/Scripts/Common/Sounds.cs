using Assets.Scripts.Runtime;
using UnityEngine;

namespace Assets.Scripts.Common
{
    /// <summary>
    /// The game's sound effects, one AudioSource per clip; MainModel.Sounds points at it. A sound
    /// is found by its clip's name.
    /// </summary>
    public class Sounds : MonoBehaviour
    {
        public AudioSource[] Sources;

        /// <summary>
        /// Plays the named sound once, and only while the player's sound is on.
        /// </summary>
        public static void PlaySound(string name)
        {
            if (!Persistence.Database.Player.SoundOn)
            {
                return;
            }
            foreach (AudioSource source in MainModel.Instance.Sounds.Sources)
            {
                if (source.clip.name == name)
                {
                    source.Play();
                    return;
                }
            }
        }

        public static void StopSounds()
        {
            foreach (AudioSource source in MainModel.Instance.Sounds.Sources)
            {
                source.Stop();
            }
        }
    }
}
