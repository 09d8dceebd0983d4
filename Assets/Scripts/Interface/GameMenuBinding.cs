/*
 * Holds the Inspector references for the in-game menu: block buttons, build and selection
 * indicators, tutorials, and the pause and skip panels. On first use it builds a lookup from block
 * type to button and sets every button to the normal sprite. It also hides the three indicators
 * and resets and hides each tutorial's actions. This setup runs only once, from Awake or from
 * GetButtons, whichever comes first.
 */
using System;
using System.Collections.Generic;
using GameModel;
using UnityEngine;

namespace Assets.Scripts.Interface
{
    public class GameMenuBinding : MonoBehaviour
    {
        public GameObject           Panel;
        public BlockButtonModel[]   Buttons;

        public string               SpriteNormalButton;
        public string               SpriteActiveButton;

        public tk2dSprite           BuildIndicator;
        public tk2dTiledSprite      TiledBuildIndicator;
        public tk2dSprite           SelectionIndicator;
        public Color                GoodSelection;
        public Color                BadSelection;

        public UIGrid               GridBlockButtons;

        public GameObject           ButtonPlay;
        public GameObject           ButtonSaveData;
        public GameObject           ButtonMenu;
        public GameObject           ButtonRemoveAll;

        public GameObject           TutorialPanel;
        public TutorialModel[]      Tutorials;

        public GameObject           MenuPanel;
        public GameObject           ButtonSkip;
        public GameObject           ButtonContinue;
        public GameObject           ButtonExit;

        public GameObject           SkipPanel;
        public GameObject           ButtonSkipLevel;
        public UILabel              LabelSkipLevel;
        public UILabel              LabelSkipLevelCount;
        public GameObject           LabelSkipLevelDisabled;
        public GameObject           ButtonSolveLevel;
        public UILabel              LabelSolveLevel;
        public UILabel              LabelSolveLevelCount;
        public GameObject           LabelSolveLevelDisabled;
        public GameObject           ButtonNoSkip;

        /// <summary>
        /// Initialize fills this from Buttons. Reading it through GetButtons ensures it has been
        /// built.
        /// </summary>
        [NonSerialized, HideInInspector]
        public Dictionary<BlockType, BlockButtonModel> MapButtons;

        [NonSerialized]
        private bool                initialized;

        /// <summary>
        /// Unity calls Awake only after the object becomes active, so GetButtons may already have
        /// run Initialize. The flag stops the setup from running twice.
        /// </summary>
        private void Awake()
        {
            if (!initialized)
            {
                Initialize();
            }
        }

        private void Initialize()
        {
            initialized = true;
            
            MapButtons = new Dictionary<BlockType, BlockButtonModel>();
            
            foreach (BlockButtonModel b in Buttons)
            {
                // Dictionary.Add throws if two buttons share a BlockType, so each block type may
                // appear only once in Buttons.
                MapButtons.Add(b.BlockType, b);
                b.Background.spriteName = SpriteNormalButton;
            }

            SelectionIndicator.gameObject.SetActive(false);
            TiledBuildIndicator.gameObject.SetActive(false);
            BuildIndicator.gameObject.SetActive(false);

            foreach (TutorialModel t in Tutorials)
            {
                // Every tutorial starts again from its first action.
                t.ActionIndex = 0;
                t.DisableActions();
            }
        }

        public Dictionary<BlockType, BlockButtonModel> GetButtons()
        {
            if (!initialized)
            {
                Initialize();
            }

            return MapButtons;
        }

        /// <summary>
        /// Only hides the action objects, and unlike Initialize it leaves ActionIndex as it is.
        /// </summary>
        public void HideTutorials()
        {
            for (int i = 0; i < Tutorials.Length; i++)
            {
                Tutorials[i].DisableActions();
            }
        }
    }
}
