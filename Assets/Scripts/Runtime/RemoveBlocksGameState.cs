/*
 * Runs remove mode in the game menu. PostInitialize shows the panel, routes camera touches to this
 * state through an observing camera state, highlights the remove button and hooks every button,
 * and Destroy unhooks them all again. A touch picks the nearest beam and removes it with an
 * undoable command. The other buttons hand over to build, add or play states, or undo in place.
 * ignoreEvents is set before each state change, so later clicks on this state do nothing.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.Model;
using GameModel;
using UnityEngine;

namespace Assets.Scripts.Runtime
{
    /// <summary>
    /// Remove mode: a touch on a beam removes it, Remove all clears the level; both are undoable.
    /// A touch on no beam pans the camera.
    /// </summary>
    public class RemoveBlocksGameState : GameState, ICameraPeer
    {
        /// <summary>
        /// Captured once at construction; every command and every save in this state goes to this
        /// level.
        /// </summary>
        private readonly LevelModel level;

        public RemoveBlocksGameState (MainModel model) : base (model)
        {
            level = model.CurrentLevel;
        }

        public override void PostInitialize ()
        {
            var binding = menu.GameMenu;
            binding.Panel.SetActive (true);
            // Touches reach OnTouchDown through ObservePeerCameraState, and OnTouchDown returning
            // false leaves the touch to the camera.
            model.SetCameraState (new WaitForFinishCameraState (model, new ObservePeerCameraState (model, this)));

            // Each handler captures its own type, so every button reports the block type it stands
            // for.
            foreach (var entry in binding.MapButtons)
            {
                var type = entry.Key;
                entry.Value.Background.spriteName = binding.SpriteNormalButton;
                UIEventListener.Get (entry.Value.Button).onClick = (go) => OnBlockButtonClick (type);
            }
            // Only the remove button is highlighted; the loop above reset all the others to
            // normal.
            binding.MapButtons[BlockType.RemoveButton].Background.spriteName = binding.SpriteActiveButton;

            binding.ButtonRemoveAll.SetActive (true);
            UIEventListener.Get (binding.ButtonRemoveAll).onClick = OnRemoveAllClick;
            UIEventListener.Get (binding.ButtonPlay).onClick = OnPlayClick;
            UIEventListener.Get (binding.ButtonMenu).onClick = OnMenuClick;
            TutorialController.BeginTutorial (level);
        }

        public override void Update (float deltaTime)
        {
            level.UpdateAutoSave (deltaTime);
            TutorialController.UpdateTutorialPosition (level);
            // Escape behaves like the Menu button and is ignored once a state change has begun.
            if (!ignoreEvents && Input.GetKeyDown (KeyCode.Escape))
            {
                OnMenuClick (null);
            }
        }

        /// <summary>
        /// Clears every handler set in PostInitialize, so buttons do not keep calling into this
        /// state after it is left.
        /// </summary>
        public override void Destroy ()
        {
            var binding = menu.GameMenu;
            foreach (var entry in binding.MapButtons)
            {
                UIEventListener.Get (entry.Value.Button).onClick = null;
            }
            UIEventListener.Get (binding.ButtonRemoveAll).onClick = null;
            UIEventListener.Get (binding.ButtonPlay).onClick = null;
            UIEventListener.Get (binding.ButtonMenu).onClick = null;
        }

        public override void OnApplicationPause ()
        {
            // The level is written into the database before the database is saved, so a paused app
            // keeps its edits.
            level.SaveToDatabase (Persistence.Database);
            Persistence.SaveDatabase ();
        }

        private void OnRemoveAllClick (GameObject go)
        {
            if (!ignoreEvents)
            {
                level.DoCommand (new ClearLevelCommand ());
            }
        }

        private void OnPlayClick (GameObject go)
        {
            // The tutorial can block Play; in that case ignoreEvents stays false, so other input
            // keeps working.
            if (ignoreEvents || !TutorialController.IsPlayAllowed (level))
            {
                return;
            }
            ignoreEvents = true;
            model.SetGameState (new PlayGameState (model));
        }

        private void OnMenuClick (GameObject go)
        {
            if (ignoreEvents)
            {
                return;
            }
            ignoreEvents = true;
            model.SetGameState (new GameMenuGameState (model));
        }

        private void OnBlockButtonClick (BlockType blockType)
        {
            if (ignoreEvents || !TutorialController.IsInterfaceAllowed (level, blockType))
            {
                return;
            }
            // ignoreEvents is set before the branch; only the undo branch, which stays in this
            // state, clears it again.
            ignoreEvents = true;
            TutorialController.EndTutorial (level);

            // The remove button again, or a type with none left, goes back to plain build mode.
            if (blockType == BlockType.RemoveButton || !level.HasBlocks (blockType))
            {
                model.SetGameState (new BuildGameState (model));
            }
            else if (blockType == BlockType.UndoButton)
            {
                // Undo keeps remove mode active, so events are enabled again straight away.
                level.Undo ();
                ignoreEvents = false;
            }
            else
            {
                model.SetGameState (new BeginAddBlocksGameState (model, blockType));
            }
        }

        #region ICameraPeer implementation

        /// <summary>
        /// Removes the beam nearest the touch within a quarter of a cell, keeping the end the
        /// player dragged to so undo puts it back the same way.
        /// </summary>
        public bool OnTouchDown (Vector3 worldPos, int finger)
        {
            Block nearest = null;
            // Only beams within a quarter of a cell count; with a CellSize of 1, a touch 0.3 from
            // every beam removes nothing.
            float nearestDistance = level.CellSize / 4;
            foreach (KeyValuePair<Point, Dictionary<Point, Block>> entry in level.MapAdjacentBlocks)
            {
                foreach (Block block in entry.Value.Values)
                {
                    float distance = DistanceToSegment (worldPos, block.StartPosition, block.EndPosition);
                    // A block counts only under the entry keyed by its StartPoint, so a block
                    // listed under several points is measured once; with <=, a later block at an
                    // equal distance replaces the earlier one.
                    if (block.StartPoint == entry.Key && distance <= nearestDistance)
                    {
                        nearest = block;
                        nearestDistance = distance;
                    }
                }
            }
            // Returning false lets the camera treat the touch as a pan.
            if (nearest == null)
            {
                return false;
            }
            // Passes the end the player did not drag to as the start: when UserEndPoint is
            // EndPoint, the command gets (StartPoint, EndPoint); otherwise it gets (EndPoint,
            // StartPoint).
            Point start = nearest.UserEndPoint == nearest.EndPoint ? nearest.StartPoint : nearest.EndPoint;
            level.DoCommand (new RemoveBlockCommand (start, nearest.UserEndPoint, true));
            return true;
        }

        public void OnTouchMove (Vector3 worldPos)
        {
        }

        public void OnTouchUp (Vector3 worldPos)
        {
        }

        #endregion

        /// <summary>
        /// Projects p onto segment ab and clamps to its ends, in x and y only. For a=(0,0), b=(2,0)
        /// and p=(3,1), t is clamp(6/4)=1, so the distance from (3,1) to (2,0) is √2; a zero-length
        /// segment gives the distance to a.
        /// </summary>
        private static float DistanceToSegment (Vector3 p, Vector3 a, Vector3 b)
        {
            Vector2 ab = new Vector2 (b.x - a.x, b.y - a.y);
            Vector2 ap = new Vector2 (p.x - a.x, p.y - a.y);
            float t = ab.sqrMagnitude > 0 ? Mathf.Clamp01 (Vector2.Dot (ap, ab) / ab.sqrMagnitude) : 0;
            return Vector2.Distance (ap, ab * t);
        }
    }
}
