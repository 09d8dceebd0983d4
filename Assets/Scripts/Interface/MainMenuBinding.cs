/*
 * Inspector references for the main menu panel and its buttons. It holds no logic.
 */
using UnityEngine;

namespace Assets.Scripts.Interface
{
    public class MainMenuBinding : MonoBehaviour
    {
        public GameObject Panel;

        public GameObject ButtonPlay;

        public GameObject ButtonSounds;

        public GameObject CheckSoundsDisabled;

        public GameObject ButtonRate;
    }
}
