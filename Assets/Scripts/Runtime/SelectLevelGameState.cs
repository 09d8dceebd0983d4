/*
 * Runs the level select menu. PostInitialize sets each button's icon, stars and click handler from
 * the saved progress, then selects the last open level. A click on an open level moves the
 * selection, and Play instantiates that level from its prefab, restores its saved state, attaches
 * a tutorial and switches to build mode. Destroy clears every handler set here.
 */
using Assets.Scripts.Common;
using Assets.Scripts.Interface;
using Assets.Scripts.Model;
using UnityEngine;

namespace Assets.Scripts.Runtime
{
    /// <summary>
    /// Level select: button i stands for MainModel.Levels[i]. Open are the first level, every
    /// level up to the one after the last passed, and Play starts the selected open level.
    /// </summary>
    public class SelectLevelGameState : GameState
    {
        /// <summary>
        /// Holds a button position, not a level id; the level id is read from that button when Play
        /// is pressed.
        /// </summary>
        private int selectedIndex;

        public SelectLevelGameState (MainModel model) : base (model)
        {
        }

        public override void PostInitialize ()
        {
            menu.HideAll ();
            menu.MenuBackground.SetActive (true);
            SelectLevelMenuBinding binding = menu.SelectLevelMenu;
            binding.Panel.SetActive (true);
            binding.Initialize ();

            var player = Persistence.Database.Player;
            var mapStars = Persistence.Database.World.MapStars;
            int unlockedIndex;
            // If the unlocked id is not in the map, unlockedIndex stays 0, so only the first level
            // is open.
            model.MapLevelIndex.TryGetValue (player.LevelIdUnlocked, out unlockedIndex);

            for (int i = 0; i < binding.Buttons.Length; i++)
            {
                SelectLevelButton button = binding.Buttons[i];
                int stars = 0;
                // Buttons beyond the number of levels get LevelId 0.
                button.LevelId = i < model.Levels.Length ? model.Levels[i].Id : 0;
                // A level counts as completed only when a star entry exists for it and holds at
                // least one star.
                bool completed = i < model.Levels.Length && mapStars.TryGetValue (button.LevelId, out stars) && stars > 0;
                bool open = IsOpen (i, unlockedIndex);
                // Later open levels overwrite earlier ones, so the last open position ends up
                // selected.
                if (open)
                {
                    // The newest open level is selected by default.
                    selectedIndex = i;
                }
                button.Icon.spriteName = completed ? binding.SpriteCompletedIcon
                                       : open ? binding.SpriteUnlockedIcon : binding.SpriteLockedIcon;
                foreach (GameObject slot in button.StarSlots)
                {
                    slot.SetActive (completed);
                }
                // Shows the first stars stars; for 2 stars, Stars[0] and Stars[1] are shown.
                for (int j = 0; j < button.Stars.Length; j++)
                {
                    button.Stars[j].SetActive (j < stars);
                }

                // The index is copied into a local so each closure keeps its own button.
                int index = i;
                UIEventListener.Get (button.gameObject).onClick = (go) => OnLevelClick (index, unlockedIndex);
            }
            Select (selectedIndex);

            UIEventListener.Get (binding.ButtonPlay).onClick = OnPlayClick;
            UIEventListener.Get (binding.ButtonBack).onClick = OnBackClick;
        }

        public override void Update (float deltaTime)
        {
            if (!ignoreEvents && Input.GetKeyDown (KeyCode.Escape))
            {
                OnBackClick (null);
            }
        }

        public override void Destroy ()
        {
            SelectLevelMenuBinding binding = menu.SelectLevelMenu;
            foreach (SelectLevelButton button in binding.Buttons)
            {
                UIEventListener.Get (button.gameObject).onClick = null;
            }
            UIEventListener.Get (binding.ButtonPlay).onClick = null;
            UIEventListener.Get (binding.ButtonBack).onClick = null;
        }

        /// <summary>
        /// unlockedIndex is the 1-based position of the last level passed, so the 0-based position
        /// equal to it is the level after it; 0 when none was passed.
        /// </summary>
        private bool IsOpen (int index, int unlockedIndex)
        {
            // With unlockedIndex 3, positions 0 to 3 are open, and a position at or past the
            // number of levels is never open.
            return index < model.Levels.Length && (index == 0 || index <= unlockedIndex);
        }

        private void Select (int index)
        {
            SelectLevelMenuBinding binding = menu.SelectLevelMenu;
            selectedIndex = index;
            for (int i = 0; i < binding.Buttons.Length; i++)
            {
                binding.Buttons[i].Background.spriteName = i == index ? binding.SpriteActiveButton : binding.SpriteNormalButton;
            }
            // Scrolls the menu so the selected button is centred.
            binding.CenterOnChild.CenterOn (binding.Buttons[index].transform);
        }

        private void OnLevelClick (int index, int unlockedIndex)
        {
            // Locked levels and positions with no level do nothing.
            if (ignoreEvents || !IsOpen (index, unlockedIndex))
            {
                return;
            }
            Select (index);
        }

        private void OnPlayClick (GameObject go)
        {
            if (ignoreEvents)
            {
                return;
            }
            ignoreEvents = true;

            // Instantiate copies the level prefab, so the prefab kept in MapLevels is never
            // changed by play.
            var level = (LevelModel) Object.Instantiate (model.MapLevels[menu.SelectLevelMenu.Buttons[selectedIndex].LevelId]);
            level.CreatedFromPrefab = true;
            level.gameObject.SetActive (true);
            level.Initialize ();
            // Index comes from the same id-to-position map that decides which levels are open.
            level.Index = model.MapLevelIndex[level.Id];
            model.CurrentLevel = level;
            // Saved state is restored after Initialize and after CurrentLevel is set.
            level.RestoreFromDatabase (Persistence.Database);
            level.UpdateButtons (false);
            AttachTutorial (level);

            model.SetGameState (new BuildGameState (model));
        }

        /// <summary>
        /// The level's tutorial is the one for its id, unless its type is already completed.
        /// </summary>
        private void AttachTutorial (LevelModel level)
        {
            // Cleared first, so a level with no matching tutorial ends up with none.
            level.Tutorial = null;
            foreach (TutorialModel tutorial in menu.GameMenu.Tutorials)
            {
                bool completed;
                // A tutorial is skipped when it is for another level or when its type is recorded
                // as completed; a type with no record counts as not completed.
                if (tutorial.LevelId != level.Id ||
                    (Persistence.Database.Player.CompletedTutorials.TryGetValue (tutorial.Type, out completed) && completed))
                {
                    continue;
                }
                level.Tutorial = tutorial;
                if (tutorial.LoadHint)
                {
                    level.LoadHint ();
                }
                // Only the first matching tutorial is attached.
                break;
            }
        }

        private void OnBackClick (GameObject go)
        {
            if (ignoreEvents)
            {
                return;
            }
            ignoreEvents = true;
            // Back and Escape both return to the main menu.
            model.SetGameState (new MainMenuGameState (model));
        }
    }
}
