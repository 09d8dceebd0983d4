/*
 * A plain serializable class, so it can be edited as a nested field in the Inspector. It gathers
 * the four menu bindings and the shared background.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Interface
{
    [Serializable]
    public class MenuBinding
    {
        public MainMenuBinding MainMenu;
        public SelectLevelMenuBinding SelectLevelMenu;
        public GameMenuBinding GameMenu;
        public PlayMenuBinding PlayMenu;

        public GameObject MenuBackground;

        /// <summary>
        /// Turns off the background, every menu's main panel, and the game menu's tutorial, pause
        /// and skip panels. If any of these references is unassigned, the call throws.
        /// </summary>
        public void HideAll()
        {
            MenuBackground.SetActive(false);
            MainMenu.Panel.SetActive(false);
            SelectLevelMenu.Panel.SetActive(false);
            
            GameMenu.Panel.SetActive(false);
            GameMenu.TutorialPanel.SetActive(false);
            GameMenu.MenuPanel.SetActive(false);
            GameMenu.SkipPanel.SetActive(false);

            PlayMenu.Panel.SetActive(false);
        }
    }
}
