/*
 * Inspector references for the UI shown while a level is played: the stop and continue buttons,
 * the information label and its background, and the star display. It holds no logic.
 */
using UnityEngine;

namespace Assets.Scripts.Interface
{
    public class PlayMenuBinding : MonoBehaviour
    {
        public GameObject   Panel;
        public GameObject   ButtonStop;
        public GameObject   ButtonContinue;

        public GameObject   InformationRoot;

        public UILabel      LabelInformation;

        public UISprite     SpriteInformationBackground;

        public Transform    InformationPositionTop;

        public GameObject   StarsRoot;

        public GameObject[] Stars;

        public int          LoseHeight;
        public int          WinHeight;
    }
}
