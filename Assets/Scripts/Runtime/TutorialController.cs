using System.Collections.Generic;
using Assets.Scripts.Interface;
using Assets.Scripts.Model;
using GameModel;
using UnityEngine;

namespace Assets.Scripts.Runtime
{
    /// <summary>
    /// Shows the current step of the level's tutorial over its grid points and lets only that step
    /// through. A level with no tutorial, or a finished one, is left alone.
    /// </summary>
    public static class TutorialController
    {
        private const float TweenDuration = 1f;

        /// <summary>
        /// Set when the shown button or Play step was accepted, so a beam placed meanwhile does not
        /// finish it.
        /// </summary>
        private static bool stepAccepted;

        public static void BeginTutorial(LevelModel level)
        {
            TutorialActionModel action = CurrentAction(level);
            if (action == null)
            {
                return;
            }
            GameMenuBinding binding = MainModel.Instance.Menu.GameMenu;
            binding.HideTutorials();
            binding.TutorialPanel.SetActive(true);
            action.ActionObject.SetActive(true);
            action.Activated = true;
            stepAccepted = false;

            Transform actionTransform = action.ActionObject.transform;
            actionTransform.localPosition = ScreenPosition(level, actionTransform, action.ActionGrid1);
            if (action.Type == TutorialActionType.DragBlock)
            {
                action.TweenPosition = TweenPosition.Begin(action.ActionObject, TweenDuration,
                                                           ScreenPosition(level, actionTransform, action.ActionGrid2));
                action.TweenPosition.style = UITweener.Style.Loop;
            }
        }

        /// <summary>
        /// Finishes the shown step once it is done: hides it and moves on to the next one.
        /// </summary>
        public static void EndTutorial(LevelModel level)
        {
            TutorialActionModel action = CurrentAction(level);
            if (action == null || !action.Activated)
            {
                return;
            }
            bool done = action.Type == TutorialActionType.DragBlock ? HasBeam(level, action) : stepAccepted;
            if (!done)
            {
                return;
            }
            stepAccepted = false;
            action.Activated = false;
            if (action.TweenPosition != null)
            {
                action.TweenPosition.enabled = false;
            }
            action.ActionObject.SetActive(false);
            level.Tutorial.ActionIndex++;
            if (CurrentAction(level) == null)
            {
                MainModel.Instance.Menu.GameMenu.TutorialPanel.SetActive(false);
            }
        }

        public static bool IsPlayAllowed(LevelModel level)
        {
            TutorialActionModel action = CurrentAction(level);
            if (action == null)
            {
                return true;
            }
            stepAccepted = action.Type == TutorialActionType.PressPlay;
            return stepAccepted;
        }

        /// <summary>
        /// A button step accepts its LimitBlockType button; a drag step accepts it too, to pick the
        /// beam type, but is finished only by the beam.
        /// </summary>
        public static bool IsInterfaceAllowed(LevelModel level, BlockType blockType)
        {
            TutorialActionModel action = CurrentAction(level);
            if (action == null)
            {
                return true;
            }
            bool allowed = action.Type != TutorialActionType.PressPlay && action.LimitBlockType == blockType;
            stepAccepted = allowed && action.Type == TutorialActionType.PressButton;
            return allowed;
        }

        /// <summary>
        /// Keeps the shown step over its grid points while the camera moves.
        /// </summary>
        public static void UpdateTutorialPosition(LevelModel level)
        {
            TutorialActionModel action = CurrentAction(level);
            if (action == null || !action.Activated)
            {
                return;
            }
            Transform actionTransform = action.ActionObject.transform;
            Vector3 position = ScreenPosition(level, actionTransform, action.ActionGrid1);
            if (action.Type == TutorialActionType.DragBlock && action.TweenPosition != null)
            {
                action.TweenPosition.from = position;
                action.TweenPosition.to = ScreenPosition(level, actionTransform, action.ActionGrid2);
            }
            else
            {
                actionTransform.localPosition = position;
            }
        }

        private static TutorialActionModel CurrentAction(LevelModel level)
        {
            TutorialModel tutorial = level != null ? level.Tutorial : null;
            if (tutorial == null || tutorial.ActionIndex >= tutorial.Actions.Length)
            {
                return null;
            }
            return tutorial.Actions[tutorial.ActionIndex];
        }

        private static bool HasBeam(LevelModel level, TutorialActionModel action)
        {
            var p1 = new Point(action.ActionGrid1.X, action.ActionGrid1.Y);
            var p2 = new Point(action.ActionGrid2.X, action.ActionGrid2.Y);
            Dictionary<Point, Block> adjacent;
            return level.MapAdjacentBlocks.TryGetValue(p1, out adjacent) && adjacent.ContainsKey(p2);
        }

        /// <summary>
        /// Local position, under the step object's parent, of the interface point that covers the
        /// grid point on screen.
        /// </summary>
        private static Vector3 ScreenPosition(LevelModel level, Transform actionTransform, TutorialGridPoint point)
        {
            MainModel model = MainModel.Instance;
            Vector3 screen = model.MainCamera.camera.WorldToScreenPoint(level.AnchorPosition(point.X, point.Y));
            Vector3 world = model.InterfaceCamera.ScreenToWorldPoint(screen);
            Vector3 local = actionTransform.parent != null ? actionTransform.parent.InverseTransformPoint(world) : world;
            local.z = 0;
            return local;
        }
    }
}
