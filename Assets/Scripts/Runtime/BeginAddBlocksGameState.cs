/*
 * Idle state of the build screen with one block type selected. It shows the game menu, lets the
 * camera follow this peer, wires the block, play and menu buttons, and waits for a touch. A touch
 * on a static anchor, or on a point that already has an adjacent block, starts a new block there
 * by switching to EndAddBlocksGameState. Buttons switch to build, play, menu, remove or another
 * selection, and Destroy detaches the handlers set here.
 */
using Assets.Scripts.Interface;
using Assets.Scripts.Model;
using Assets.Scripts.Common;
using GameModel;
using UnityEngine;

namespace Assets.Scripts.Runtime {

	public class BeginAddBlocksGameState : GameState, ICameraPeer {

		private readonly BlockType blockType;
		private readonly LevelModel level;

		public BeginAddBlocksGameState(MainModel model, BlockType blockType) : base(model) {
			this.blockType = blockType;
			this.level = model.CurrentLevel;
		}

		public override void PostInitialize() {
			var menu = this.menu.GameMenu;
			menu.Panel.SetActive(true);
			model.SetCameraState(new WaitForFinishCameraState(model, new ObservePeerCameraState(model, this)));

			foreach (var buttonBlockType in menu.MapButtons.Keys) {
				menu.MapButtons[buttonBlockType].Background.spriteName = menu.SpriteNormalButton;
				UIEventListener.Get(menu.MapButtons[buttonBlockType].Button).onClick =
					_ => OnBlockButtonClick(buttonBlockType);
			}

			// Every button was reset to normal above, so only the selected type shows as active.
			menu.MapButtons[blockType].Background.spriteName = menu.SpriteActiveButton;
			menu.ButtonRemoveAll.SetActive(false);
			UIEventListener.Get(menu.ButtonPlay).onClick = OnPlayClick;
			UIEventListener.Get(menu.ButtonMenu).onClick = OnMenuClick;
			TutorialController.BeginTutorial(level);
		}

		public override void Update(float deltaTime) {
			level.UpdateAutoSave(deltaTime);
			TutorialController.UpdateTutorialPosition(level);
			// ignoreEvents is set before each state switch, so a second click or key press cannot
			// start another switch.
			if (!ignoreEvents && Input.GetKeyDown(KeyCode.Escape))
				OnMenuClick(null);
		}

		public override void Destroy() {
			foreach (var info in menu.GameMenu.MapButtons.Values) {
				UIEventListener.Get(info.Button).onClick = null;
			}
			UIEventListener.Get(menu.GameMenu.ButtonPlay).onClick = null;
			UIEventListener.Get(menu.GameMenu.ButtonMenu).onClick = null;
		}

		public override void OnApplicationPause() {
			// The level is saved when the application pauses, in addition to the autosave in
			// Update.
			level.SaveToDatabase(Persistence.Database);
			Persistence.SaveDatabase();
		}

		private void OnPlayClick(GameObject go) {
			if (ignoreEvents || !TutorialController.IsPlayAllowed(level))
				return;
			
			ignoreEvents = true;
			model.SetGameState(new PlayGameState(model));
		}

		private void OnMenuClick(GameObject go) {
			if (ignoreEvents)
				return;

			ignoreEvents = true;
			model.SetGameState(new GameMenuGameState(model));
		}

		private void OnBlockButtonClick(BlockType blockType) {
			if (ignoreEvents || !TutorialController.IsInterfaceAllowed(level, blockType))
				return;

			ignoreEvents = true;
			TutorialController.EndTutorial(level);
			// This test comes before the undo and remove checks, so it applies to those buttons
			// too. Choosing the same type again, or a type with no blocks left, returns to
			// BuildGameState.
			if (blockType == this.blockType || !level.HasBlocks(blockType)) {
				model.SetGameState(new BuildGameState(model));
				return;
			}

			if (blockType == BlockType.UndoButton) {
				level.Undo();
				// Undo stays in this state, so events are accepted again.
				ignoreEvents = false;
				return;
			}

			if (blockType == BlockType.RemoveButton) {
				model.SetGameState(new RemoveBlocksGameState(model));
				return;
			}

			model.SetGameState(new BeginAddBlocksGameState(model, blockType));
		}

		public bool OnTouchDown(Vector3 worldPos, int finger) {
			var startPoint = level.GridPoint(worldPos);
			// A point whose adjacency set is empty does not count as a start point.
			if (level.SetStaticAnchors.Contains(startPoint)
				|| (level.MapAdjacentBlocks.ContainsKey(startPoint) && level.MapAdjacentBlocks[startPoint].Count > 0)) {
				model.SetGameState(new EndAddBlocksGameState(model, blockType, startPoint, finger));
				return true;
			}

			return false;
		}

		public void OnTouchMove(Vector3 worldPos) {
		}

		public void OnTouchUp(Vector3 worldPos) {
		}

	}

}
