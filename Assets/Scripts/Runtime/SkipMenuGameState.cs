/*
 * Runs the skip menu over a level in progress. PostInitialize hides the other menus, shows the
 * skip panel, fills in the player's skip and solution counts and binds the three buttons; Destroy
 * unbinds them. Escape acts as Back. Every handler first checks and then sets ignoreEvents, so
 * only the first accepted click acts before the state changes. Skip and Solve each spend one unit
 * of their count, save the database and move to ExitGameState or BuildGameState; Back returns to
 * GameMenuGameState.
 */
using Assets.Scripts.Common;
using Assets.Scripts.Interface;
using Assets.Scripts.Model;
using UnityEngine;

namespace Assets.Scripts.Runtime
{
    /// <summary>
    /// Skip menu: spend a skip to pass the level, or a solution to load its bundled solution.
    /// </summary>
    public class SkipMenuGameState : GameState
    {
        private readonly LevelModel level;

        public SkipMenuGameState (MainModel model) : base (model)
        {
            // The level is taken once here, so the handlers act on the level that was current when
            // the menu opened.
            level = model.CurrentLevel;
        }

        public override void PostInitialize ()
        {
            menu.HideAll ();
            GameMenuBinding binding = menu.GameMenu;
            binding.SkipPanel.SetActive (true);

            var player = Persistence.Database.Player;
            binding.LabelSkipLevelCount.text = StringPool.GetSimpleNumber (player.Skips);
            // The label and the disabled note are shown opposite each other. With 0 skips only the
            // note shows, and OnSkipLevelClick also refuses the click.
            binding.LabelSkipLevel.gameObject.SetActive (player.Skips > 0);
            binding.LabelSkipLevelDisabled.SetActive (player.Skips <= 0);
            binding.LabelSolveLevelCount.text = StringPool.GetSimpleNumber (player.Solutions);
            binding.LabelSolveLevel.gameObject.SetActive (player.Solutions > 0);
            binding.LabelSolveLevelDisabled.SetActive (player.Solutions <= 0);

            UIEventListener.Get (binding.ButtonSkipLevel).onClick = OnSkipLevelClick;
            UIEventListener.Get (binding.ButtonSolveLevel).onClick = OnSolveLevelClick;
            UIEventListener.Get (binding.ButtonNoSkip).onClick = OnNoSkipClick;
        }

        public override void Update (float deltaTime)
        {
            if (!ignoreEvents && Input.GetKeyDown (KeyCode.Escape))
            {
                // Escape goes through the Back handler, so it honours the same ignoreEvents guard;
                // the GameObject argument is not used.
                OnNoSkipClick (null);
            }
        }

        public override void Destroy ()
        {
            GameMenuBinding binding = menu.GameMenu;
            UIEventListener.Get (binding.ButtonSkipLevel).onClick = null;
            UIEventListener.Get (binding.ButtonSolveLevel).onClick = null;
            UIEventListener.Get (binding.ButtonNoSkip).onClick = null;
        }

        /// <summary>
        /// Counts the level as passed, without stars, and leaves it.
        /// </summary>
        private void OnSkipLevelClick (GameObject go)
        {
            var player = Persistence.Database.Player;
            if (ignoreEvents || player.Skips <= 0)
            {
                return;
            }
            // This is set before the state changes, so a second click in the same frame returns at
            // the guard above.
            ignoreEvents = true;
            player.Skips--;
            // Max keeps progress from going down. With 5 unlocked, skipping level 3 leaves 5; with
            // 4 unlocked, skipping level 5 raises it to 5.
            player.LevelIdUnlocked = Mathf.Max (player.LevelIdUnlocked, level.Id);
            Persistence.SaveDatabase ();
            model.SetGameState (new ExitGameState (model));
        }

        /// <summary>
        /// Replaces the player's beams with the bundled solution and goes back to building.
        /// </summary>
        private void OnSolveLevelClick (GameObject go)
        {
            var player = Persistence.Database.Player;
            if (ignoreEvents || player.Solutions <= 0)
            {
                return;
            }
            ignoreEvents = true;
            player.Solutions--;
            // The level is cleared, reloaded and copied into the database before the file is
            // saved, so the save holds the reloaded level and the spent solution together.
            level.Clear ();
            level.LoadData ();
            level.SaveToDatabase (Persistence.Database);
            Persistence.SaveDatabase ();
            model.SetGameState (new BuildGameState (model));
        }

        private void OnNoSkipClick (GameObject go)
        {
            if (ignoreEvents)
            {
                return;
            }
            ignoreEvents = true;
            model.SetGameState (new GameMenuGameState (model));
        }
    }
}
