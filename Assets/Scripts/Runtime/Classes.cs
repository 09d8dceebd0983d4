/*
 * A state machine for a block-building puzzle. GameState subclasses drive the menus and level
 * editing and hand over control with model.SetGameState. Most of them wire UIEventListener onClick
 * handlers on shared menu buttons in PostInitialize and clear them in Destroy. Before starting a
 * transition they set ignoreEvents, so a second tap or an Escape press does not start another one.
 * InputController gives each finger an idle or touch InputState and forwards touches with the
 * current touch count to the model. EndAddBlocksGameState acts as an ICameraPeer: through
 * ProcessPeerCameraState it receives world-space drags, previews a block between two grid points
 * and places it on release.
 */
using System.Collections.Generic;
using Assets.Scripts.Box2D;
using Assets.Scripts.Common;
using Assets.Scripts.Interface;
using Assets.Scripts.Model;
using GameModel;
using UnityEngine;

namespace Assets.Scripts.Runtime
{
    /// <summary>
    /// The level's build screen. It shows the game panel, hides the build and selection indicators,
    /// and routes block, play and menu buttons to their next states.
    /// </summary>
    public class BuildGameState : GameState
    {
        private readonly LevelModel level;

        /// <summary>
        /// The level is cached once here, so this state keeps using the level that was current when
        /// it was constructed.
        /// </summary>
        public BuildGameState (MainModel model) : base (model)
        {
            level = model.CurrentLevel;
        }

        public override void PostInitialize ()
        {
            // Installs a WaitForFinishCameraState, passing it a fresh ObserveCameraState.
            model.SetCameraState (new WaitForFinishCameraState (model, new ObserveCameraState (model)));

            menu.HideAll ();
            var binding = menu.GameMenu;
            
            binding.Panel.SetActive (true);
            binding.BuildIndicator.gameObject.SetActive (false);
            binding.SelectionIndicator.gameObject.SetActive (false);
            binding.TiledBuildIndicator.gameObject.SetActive (false);
            
            binding.ButtonRemoveAll.SetActive (false);

            // Each map button gets its normal background sprite and a click handler bound to its
            // own block type.
            foreach (var entry in binding.MapButtons)
            {
                // Copying the key into a local inside the loop gives each lambda its own captured
                // BlockType.
                var type = entry.Key;
                BlockButtonModel buttonModel = entry.Value;
                buttonModel.Background.spriteName = menu.GameMenu.SpriteNormalButton;                
                UIEventListener.Get (buttonModel.Button).onClick = (go) => OnBlockButtonClick (type);
            }

            UIEventListener.Get (binding.ButtonPlay).onClick = OnPlayClick;
            UIEventListener.Get (menu.GameMenu.ButtonMenu).onClick = OnMenuClick;

            // The tutorial is started every time this state is entered, including on return from
            // the menu or from placing a block.
            TutorialController.BeginTutorial (level);
        }

        public override void Update (float deltaTime)
        {
            level.UpdateAutoSave (deltaTime);

            // Escape does the same as the menu button. OnMenuClick checks ignoreEvents again, so a
            // press after a transition has begun does nothing.
            if (!ignoreEvents && Input.GetKeyDown (KeyCode.Escape))
            {
                OnMenuClick (null);
            }
        }

        /// <summary>
        /// The buttons are shared by every state that uses the game menu. Clearing the handlers
        /// stops them calling into this state after it has been replaced.
        /// </summary>
        public override void Destroy ()
        {
            foreach (var entry in menu.GameMenu.MapButtons)
            {
                UIEventListener.Get (entry.Value.Button).onClick = null;
            }
            UIEventListener.Get (menu.GameMenu.ButtonPlay).onClick = null;
            UIEventListener.Get (menu.GameMenu.ButtonMenu).onClick = null;
        }

        public override void OnApplicationPause ()
        {
            // Writes the level into the database and then persists it, so progress survives the
            // app being suspended.
            level.SaveToDatabase (Persistence.Database);
            Persistence.SaveDatabase ();
        }

        private void OnPlayClick (GameObject go)
        {
            // Play is refused while a transition is pending or while the tutorial forbids it.
            // ignoreEvents stays false in that case, so the button can be tried again.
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

        /// <summary>
        /// A click is ignored when a transition is pending, when no blocks of that type remain, or
        /// when the tutorial forbids that button.
        /// </summary>
        private void OnBlockButtonClick (BlockType blockType)
        {
            if (ignoreEvents || !level.HasBlocks (blockType) || !TutorialController.IsInterfaceAllowed (level, blockType))
            {
                return;
            }
            ignoreEvents = true;
            // Any accepted block button ends the tutorial before its action runs.
            TutorialController.EndTutorial (level);

            // Undo stays in this state, so ignoreEvents is cleared again. The other two branches
            // leave it set because they switch state.
            if (blockType == BlockType.UndoButton)
            {
                level.Undo ();
                ignoreEvents = false;
            }
            else if (blockType == BlockType.RemoveButton)
            {
                model.SetGameState (new RemoveBlocksGameState (model));
            }
            else
            {
                model.SetGameState (new BeginAddBlocksGameState (model, blockType));
            }
        }
    }

    /// <summary>
    /// Each frame it eases the camera toward the point supplied by an ICameraPosition, and clamps
    /// the result with CameraLimits.
    /// </summary>
    public class CameraFollowState : CameraState
    {
        private readonly ICameraPosition cameraPosition;
        private readonly Camera mainCamera;
        private readonly tk2dCamera tk2DCamera;
        private readonly LevelModel level;
        private readonly Transform cameraTransform;

        public CameraFollowState (MainModel model, ICameraPosition cameraPosition) : base (model)
        {
            this.cameraPosition = cameraPosition;
            mainCamera = model.MainCamera.camera;
            tk2DCamera = model.MainCamera;
            level = model.CurrentLevel;
            cameraTransform = mainCamera.transform;
        }

        public override void Update (float deltaTime)
        {
            // While the position source reports updates as disabled, the camera stays where it is.
            if (!cameraPosition.UpdateEnabled)
            {
                // Skip updates while no single target is running
                return;
            }

            Vector3 newPosition = cameraPosition.GetPosition ();
            // z is pinned at -10, the same depth IdleCameraState uses, so only x and y follow the
            // target.
            newPosition.z = -10f;
            newPosition.y += 10f; // To see more of what lies above the target
            // t = 2·deltaTime. At 30 fps (dt ≈ 0.033) the camera closes about 6.7% of the
            // remaining gap each frame. Vector3.Lerp clamps t to 1, so a frame longer than 0.5 s
            // snaps straight to the target.
            newPosition = Vector3.Lerp (cameraTransform.position, newPosition, 2f * deltaTime);
            cameraTransform.position = CameraLimits.LimitPosition (tk2DCamera, mainCamera, level, newPosition);
        }

        /// <summary>
        /// A single-finger touch stops following and hands the camera to ObserveMoveCameraState
        /// with that finger. Multi-touch downs are ignored here.
        /// </summary>
        public override void OnTouchDown (int touchCount, Vector3 pos, int finger)
        {
            if (touchCount == 1)
            {
                model.SetCameraState (new ObserveMoveCameraState (model, pos, finger, new ObserveCameraState (model)));
            }
        }
    }

    /// <summary>
    /// Base for camera states. It holds the model, and its touch hooks are empty so subclasses
    /// override only the ones they need.
    /// </summary>
    public abstract class CameraState : GenericState
    {
        protected readonly MainModel model;

        protected CameraState (MainModel model)
        {
            this.model = model;
        }

        #region overridable methods

        public virtual void OnTouchDown (int touchCount, Vector3 pos, int finger)
        {
        }

        public virtual void OnTouchMove (int touchCount, Vector3 pos, int finger)
        {
        }

        public virtual void OnTouchUp (int touchCount, Vector3 pos, int finger)
        {
        }

        #endregion
    }

    /// <summary>
    /// The second step of placing a block. The start grid point is already chosen; drags pick and
    /// preview the end point, and lifting the finger places the block.
    /// </summary>
    public class EndAddBlocksGameState : GameState, ICameraPeer
    {
        private readonly BlockType blockType;
        private readonly Point startPoint;
        /// <summary>
        /// endPoint is the grid point currently under the finger. validPoint is the last one that
        /// passed ValidatePoint, and hasValidPoint records whether any has passed yet.
        /// </summary>
        private Point endPoint, validPoint;
        private bool hasValidPoint;
        private bool isBadPoint;
        /// <summary>
        /// The finger that began the placement. It is handed to ProcessPeerCameraState so that
        /// finger's touches reach this peer.
        /// </summary>
        private readonly int initialFinger;

        private readonly LevelModel level;
        private readonly Transform indicatorTransform;
        private readonly tk2dSprite indicatorSprite;
        private readonly tk2dTiledSprite tiledSprite;
        private readonly Transform selectionTransform;
        private readonly tk2dSprite selectionSprite;
        private Vector3 spriteOffset;
        private readonly BlockInterfaceModel block;

        public EndAddBlocksGameState (
            MainModel model, BlockType blockType, Point startPoint, int initialFinger) : base (model)
        {
            this.blockType = blockType;
            this.startPoint = startPoint;
            this.initialFinger = initialFinger;

            level = model.CurrentLevel;

            indicatorSprite = model.Menu.GameMenu.BuildIndicator;
            tiledSprite = model.Menu.GameMenu.TiledBuildIndicator;
            selectionSprite = model.Menu.GameMenu.SelectionIndicator;
            selectionTransform = selectionSprite.transform;

            // The selection marker starts on the start point in the "bad" colour until a move
            // validates a point.
            selectionTransform.position = level.AnchorPosition (startPoint);
            selectionSprite.color = model.Menu.GameMenu.BadSelection;

            block = model.MapBlocks[blockType];

            // Tiled blocks are previewed with the tiled sprite and other blocks with the plain
            // indicator. Only the chosen one is positioned and rotated.
            indicatorTransform = block.IsTiled ? tiledSprite.transform : indicatorSprite.transform;
        }

        public override void PostInitialize ()
        {
            model.SetCameraState (new ProcessPeerCameraState (model, this, initialFinger));
            
            if (block.IsTiled)
            {
                tiledSprite.SetSprite (block.SpriteBuild);
            }
            else
            {
                indicatorSprite.SetSprite (block.SpriteBuild);
            }
            // The offset is kept in the block's own frame and rotated together with the indicator
            // in OnTouchMove.
            spriteOffset = model.MapBlocks[blockType].SpriteOffset;
            // All three indicators stay hidden until the first move.
            indicatorSprite.gameObject.SetActive (false);
            indicatorTransform.position = level.AnchorPosition (startPoint);
            indicatorTransform.rotation = Quaternion.identity;
            tiledSprite.gameObject.SetActive (false);
            selectionSprite.gameObject.SetActive (false);
        }

        public override void Destroy ()
        {
            indicatorSprite.gameObject.SetActive (false);
            tiledSprite.gameObject.SetActive (false);
            selectionSprite.gameObject.SetActive (false);
        }

        #region ICameraPeer implementation

        /// <summary>
        /// Every touch down is accepted.
        /// </summary>
        public bool OnTouchDown (Vector3 worldPos, int finger)
        {
            return true;
        }

        public void OnTouchMove (Vector3 worldPos)
        {
            // endPoint has to be assigned before validation, because ValidatePoint reads the
            // endPoint field as well as its argument.
            endPoint = level.GridPoint (worldPos);

            ValidatePoint (worldPos, endPoint);

            if (block.IsTiled)
            {
                // The preview is shown while the current point is good. It also stays visible
                // after a bad point once any point was good, frozen at the last valid shape.
                tiledSprite.gameObject.SetActive (!isBadPoint || hasValidPoint);
            }
            else
            {
                indicatorSprite.gameObject.SetActive (!isBadPoint || hasValidPoint);
            }
            selectionTransform.position = level.AnchorPosition (endPoint);
            // The marker is scaled by the inverse of the camera zoom factor; for example,
            // ZoomFactor 2 gives scale 0.5.
            float scale = 1f / model.MainCamera.ZoomFactor;
            selectionSprite.scale = new Vector3 (scale, scale, scale);
            selectionSprite.gameObject.SetActive (true);
            selectionSprite.color = isBadPoint ? model.Menu.GameMenu.BadSelection : model.Menu.GameMenu.GoodSelection;

            // For a bad point, the preview geometry and validPoint are left as they were.
            if (isBadPoint)
            {
                return;
            }

            // Record good point
            validPoint = endPoint;
            hasValidPoint = true;

            // Update indicator transform
            Vector3 p1 = level.AnchorPosition (endPoint.X < startPoint.X ? endPoint : startPoint);
            // p1 is always the point with the smaller X, so deltaP.x ≥ 0 and the angle stays
            // between -90° and 90°. Example: start (2,0), end (0,2) gives p1 = end, deltaP
            // pointing right and down, and -45° if anchors are spaced equally on both axes.
            Vector3 p2 = level.AnchorPosition (endPoint.X < startPoint.X ? startPoint : endPoint);
            Vector3 deltaP = p2 - p1;
            float rotateAngle = Mathf.Atan2 (deltaP.y, deltaP.x) * Mathf.Rad2Deg;
            indicatorTransform.rotation = Quaternion.AngleAxis (rotateAngle, Vector3.forward);
            // The offset is rotated with the sprite, so it shifts the sprite along and across the
            // block's own axis.
            indicatorTransform.position = p1 + indicatorTransform.rotation * spriteOffset;
            
            if (block.IsTiled)
            {
                // The width is the tile width times the grid distance between the two points, not
                // the world distance. For example, start (0,0) and end (3,4) give 5 ×
                // TileDimensions.x, and the height stays one tile.
                tiledSprite.dimensions = new Vector2 (block.TileDimensions.x * Vector2.Distance (new Vector2 (startPoint.X, startPoint.Y), new Vector2 (endPoint.X, endPoint.Y)), block.TileDimensions.y);
            }
            else
            {
                // The plain sprite is stretched along x by the same grid distance.
                indicatorSprite.scale = new Vector3 (Vector2.Distance (new Vector2 (startPoint.X, startPoint.Y), new Vector2 (endPoint.X, endPoint.Y)), 1f, 1f);
            }
        }

        /// <summary>
        /// Sets isBadPoint for the candidate end point by checking the grid, the block's shape
        /// rules, and the blocks already attached there.
        /// </summary>
        private void ValidatePoint (Vector3 worldPos, Point point)
        {
            int index = level.GridIndex (worldPos);
            // The point is bad off the grid (index -1). Non-presser blocks need the cell's
            // direction flags to include the direction from endPoint to startPoint. Presser blocks
            // only need a cell whose value is not None.
            bool bad = index == -1 ||
                       (blockType != BlockType.PresserButton &&
                        (level.Grid[index] & DirectionModel.GetDirection (endPoint, startPoint)) == 0) ||
                       (blockType == BlockType.PresserButton && level.Grid[index] == Direction.None);
            // It is also bad when the block would have zero length, or its Chebyshev length
            // exceeds MaxLogicalDistance. A bridge fails when vertical (same X), a drop block when
            // endPoint.Y is not greater than startPoint.Y, and any block when both ends are static
            // anchors.
            isBadPoint = bad ||
                        (endPoint == startPoint) ||
                        LogicalDistance (endPoint, startPoint) > block.MaxLogicalDistance ||
                        (blockType == BlockType.BridgeButton && endPoint.X == startPoint.X) ||
                        (blockType == BlockType.DropBlockButton && endPoint.Y <= startPoint.Y) ||
                        (level.SetStaticAnchors.Contains (endPoint) && level.SetStaticAnchors.Contains (startPoint));

            if (isBadPoint)
            {
                return;
            }

            Dictionary<Point, Block> adjacent;
            // With no entry in MapAdjacentBlocks, or an empty one, nothing is attached at the end
            // point and the point stays valid.
            int count = level.MapAdjacentBlocks.TryGetValue (endPoint, out adjacent) ? adjacent.Count : 0;
            if (count == 0 || adjacent == null)
            {
                return;
            }
            
            // For now blocking commands can only be connected to one command
            if (blockType == BlockType.DropBlockButton && count > 0)
            {
                // A drop block is rejected whenever anything is already attached at its end point.
                isBadPoint = true;
            }
            
            if (blockType == BlockType.DropBlockButton)
            {
                return;
            }
            
            // In a leaf we cannot connect twice
            foreach (var entry in adjacent)
            {
                // For the other block types, the point is rejected if an attached drop block
                // already has this point as its user end point.
                if (entry.Value.Type != BlockType.DropBlockButton || entry.Value.UserEndPoint != point)
                {
                    continue;
                }
                isBadPoint = true;
                break;
            }
        }

        /// <summary>
        /// On release, the block is placed at the last valid point, not at the point where the
        /// finger lifted. Nothing is placed if no point was ever valid.
        /// </summary>
        public void OnTouchUp (Vector3 worldPos)
        {
            if (hasValidPoint)
            {
                // Placement goes through DoCommand on the level as an AddBlockCommand. Then the
                // build sound plays and the tutorial ends.
                level.DoCommand (new AddBlockCommand (blockType, startPoint, validPoint, true));
                Sounds.PlaySound ("Build");
                TutorialController.EndTutorial (level);
            }
            // While blocks of this type remain, the next placement starts straight away. Otherwise
            // the build screen returns.
            if (level.HasBlocks (blockType))
            {
                model.SetGameState (new BeginAddBlocksGameState (model, blockType));
            }
            else
            {
                model.SetGameState (new BuildGameState (model));
            }
        }

        #endregion

        /// <summary>
        /// Chebyshev distance, where a diagonal step counts as one. For example, (0,0) and (3,1)
        /// are 3 apart.
        /// </summary>
        private static int LogicalDistance (Point p1, Point p2)
        {
            return Mathf.Max (Mathf.Abs (p1.X - p2.X), Mathf.Abs (p1.Y - p2.Y));
        }
    }

    /// <summary>
    /// Leaving a level. It saves on entry, tears the level down on the first Update, and moves to
    /// level selection on the second.
    /// </summary>
    public class ExitGameState : GameState
    {
        private readonly LevelModel level;
        private bool cleanupFinished;

        public ExitGameState (MainModel model) : base (model)
        {
            level = model.CurrentLevel;
        }

        public override void PostInitialize ()
        {
            // With no current level there is nothing to save. Update also guards against the null
            // level.
            if (level == null)
            {
                return;
            }

            // Save extra-data to model
            if (level.Tutorial != null && level.Tutorial.ActionIndex >= level.Tutorial.Actions.Length)
            {
                // The tutorial counts as completed once ActionIndex has reached the number of
                // actions.
                Persistence.Database.Player.CompletedTutorials[level.Tutorial.Type] = true;
            }
            level.SaveToDatabase (Persistence.Database);
            Persistence.SaveDatabase ();
        }

        public override void Update (float deltaTime)
        {
            // The first Update destroys the level, shows the menu background and resets the
            // camera. The switch to level selection waits for the next frame.
            if (!cleanupFinished)
            {
                if (level != null)
                {
                    level.Clear ();
                    // Clear runs before the level's GameObject is destroyed, and a garbage
                    // collection is then forced.
                    Object.DestroyImmediate (level.gameObject);
                    System.GC.Collect ();
                }
                cleanupFinished = true;
                model.Menu.MenuBackground.SetActive (true);
                model.SetCameraState (new IdleCameraState (model));
            }
            else
            {
                // F.Report and an attempt to show an ad happen just before level selection is
                // entered.
                F.Report ();

                model.AdSupport.TryShow ();
                model.SetGameState (new SelectLevelGameState (model));
            }
        }
    }

    /// <summary>
    /// The in-level pause menu, with skip, continue and exit buttons.
    /// </summary>
    public class GameMenuGameState : GameState
    {
        public GameMenuGameState (MainModel model) : base (model)
        {
        }

        public override void PostInitialize ()
        {
            // Avoids losing progress
            model.CurrentLevel.SaveToDatabase (Persistence.Database);
            // The level is written to the database and persisted before the menu appears.
            Persistence.SaveDatabase ();

            menu.HideAll ();
            var binding = menu.GameMenu;
            binding.MenuPanel.SetActive (true);
            
            UIEventListener.Get (binding.ButtonSkip).onClick = OnSkipClick;
            UIEventListener.Get (binding.ButtonContinue).onClick = OnContinueClick;
            UIEventListener.Get (binding.ButtonExit).onClick = OnExitClick;
        }

        public override void Destroy ()
        {
            var binding = menu.GameMenu;
            
            UIEventListener.Get (binding.ButtonSkip).onClick = null;
            UIEventListener.Get (binding.ButtonContinue).onClick = null;
            UIEventListener.Get (binding.ButtonExit).onClick = null;
        }

        public override void Update (float deltaTime)
        {
            // Escape in this menu exits the level rather than continuing.
            if (!ignoreEvents && Input.GetKeyDown (KeyCode.Escape))
            {
                OnExitClick (null);
            }
        }

        private void OnSkipClick (GameObject go)
        {
            if (ignoreEvents)
            {
                return;
            }
            ignoreEvents = true;
            model.SetGameState (new SkipMenuGameState (model));
        }

        private void OnContinueClick (GameObject go)
        {
            if (ignoreEvents)
            {
                return;
            }
            ignoreEvents = true;
            // Continue creates a new BuildGameState, which rebinds the game buttons and restarts
            // the tutorial.
            model.SetGameState (new BuildGameState (model));
        }

        private void OnExitClick (GameObject go)
        {
            if (ignoreEvents)
            {
                return;
            }
            ignoreEvents = true;
            model.SetGameState (new ExitGameState (model));
        }
    }

    /// <summary>
    /// Base for game states. It holds the model and its menu bindings; the pause and billing
    /// callbacks do nothing unless a subclass overrides them.
    /// </summary>
    public abstract class GameState : GenericState
    {
        protected readonly MainModel model;
        protected readonly MenuBinding menu;
        /// <summary>
        /// Subclasses set this just before calling SetGameState, so later clicks or key presses in
        /// the outgoing state are dropped. BuildGameState clears it again after an undo.
        /// </summary>
        protected bool ignoreEvents; // Prevents processing events that are not relevant to an animation 

        protected GameState (MainModel model)
        {
            this.model = model;
            menu = model.Menu;
        }

        #region common processing

        public virtual void OnApplicationPause ()
        {
        }

        #endregion

        #region billing integration

        public virtual void OnBillingItemsResult(string result)
        {
        }

        public virtual void OnBillingBuyResult(string result)
        {
        }

        public virtual void OnBillingConsumeResult(string result)
        {
        }

        #endregion
    }

    /// <summary>
    /// On entry it moves the camera to the origin at depth -10 and resets zoom to 1.
    /// </summary>
    public class IdleCameraState : CameraState
    {
        public IdleCameraState (MainModel model) : base (model)
        {
        }

        public override void PostInitialize ()
        {
            model.MainCamera.transform.position = new Vector3 (0, 0, -10);
            model.MainCamera.ZoomFactor = 1f;
        }
    }

    /// <summary>
    /// Reads touches each frame, keeps an InputState per finger id, and forwards touch events to
    /// the model together with the current touch count.
    /// </summary>
    public class InputController
    {
        private readonly MainModel model;
        private readonly Dictionary<int, InputState> inputStates;

        public InputController (MainModel model)
        {
            this.model = model;
            inputStates = new Dictionary<int, InputState> ();
        }

        // Exposes current touch count to gameplay controller, used to determine multi-touch gestures
        public int TouchCount 
        { 
            get;
            private set;
        }

        public void ProcessInput ()
        {
            // The touch count is read once, so both passes cover the same touches.
            int freezedTouchCount = Input.touchCount;
            int currentTouchCount = 0;
            for (int i = 0; i < freezedTouchCount; i++)
            {
                Touch touch = Input.GetTouch (i);
                
                // The first pass counts fingers already down (stationary or moving). Touches that
                // began this frame are added one at a time in the second pass. So with one finger
                // held and two new ones, the first new down sees 2 and the second sees 3. Ended
                // and canceled touches are not counted.
                if (touch.phase == TouchPhase.Stationary || touch.phase == TouchPhase.Moved)
                {
                    currentTouchCount++;
                }
            }
            TouchCount = currentTouchCount;
            
            for (int i = 0; i < freezedTouchCount; i++)
            {
                Touch touch = Input.GetTouch (i);
                int fingerId = touch.fingerId;

                if (touch.phase == TouchPhase.Began)
                {
                    TouchCount++;
                    OnTouchDown (touch.position, fingerId);
                }
                else if (touch.phase == TouchPhase.Moved)
                {
                    OnTouchMove (touch.position, fingerId);
                }
                else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                {
                    OnTouchUp (touch.position, fingerId);
                }
            }
        }

        private void OnTouchDown (Vector2 pos, int finger)
        {
            EnsureIdleState (finger);
            // A touch that starts over a UI object is not forwarded, so that finger keeps its
            // current state and the touch never reaches the model's touch down.
            if (UICamera.hoveredObject == null)
            {
                inputStates[finger].OnTouchDown (pos, finger);
            }
        }

        private void OnTouchUp (Vector2 pos, int finger)
        {
            EnsureIdleState (finger);
            inputStates[finger].OnTouchUp (pos, finger);
        }

        private void OnTouchMove (Vector2 pos, int finger)
        {
            EnsureIdleState (finger);
            inputStates[finger].OnTouchMove (pos, finger);
        }

        /// <summary>
        /// States are created lazily per finger id and only replaced afterwards, never removed.
        /// </summary>
        private void EnsureIdleState (int finger)
        {
            if (!inputStates.ContainsKey (finger))
            {
                inputStates.Add (finger, new IdleInputState (this));
            }
        }

        #region state redirections

        public void SetInputState (InputState state, int finger)
        {
            inputStates[finger] = state;
        }

        /// <summary>
        /// Each redirect passes TouchCount as it stands at that moment in ProcessInput.
        /// </summary>
        public void RedirectTouchDown (Vector3 pos, int finger)
        {
            model.OnTouchDown (TouchCount, pos, finger);
        }

        public void RedirectTouchUp (Vector3 pos, int finger)
        {
            model.OnTouchUp (TouchCount, pos, finger);
        }

        public void RedirectTouchMove (Vector3 pos, int finger)
        {
            model.OnTouchMove (TouchCount, pos, finger);
        }

        #endregion

        #region debugging

        public void DebugReport ()
        {
            foreach (var entry in inputStates)
            {
                Debug.Log (entry.Key + " => " + entry.Value.GetType ());
            }
        }

        #endregion
    }

    /// <summary>
    /// On touch down it switches the finger to TouchInputState before forwarding, so that finger's
    /// following moves and ups are handled there.
    /// </summary>
    public class IdleInputState : InputState
    {
        public IdleInputState (InputController controller) : base (controller)
        {
        }

        #region InputState implementation

        public override void OnTouchDown (Vector3 pos, int finger)
        {
            controller.SetInputState (new TouchInputState (controller), finger);
            controller.RedirectTouchDown (pos, finger);
        }

        #endregion
    }

    /// <summary>
    /// Forwards moves while the finger is down. On touch up it returns the finger to idle first and
    /// then forwards the up.
    /// </summary>
    public class TouchInputState : InputState
    {
        public TouchInputState (InputController controller) : base (controller)
        {
        }
        
        #region InputState implementation

        public override void OnTouchUp (Vector3 pos, int finger)
        {
            controller.SetInputState (new IdleInputState (controller), finger);
            controller.RedirectTouchUp (pos, finger);
        }

        public override void OnTouchMove (Vector3 pos, int finger)
        {
            controller.RedirectTouchMove (pos, finger);
        }

        #endregion
    }

    /// <summary>
    /// The title screen, with play, sound toggle and rate buttons.
    /// </summary>
    public class MainMenuGameState : GameState
    {
        public MainMenuGameState (MainModel model) : base (model)
        {
        }

        public override void PostInitialize ()
        {
            model.Menu.HideAll ();
            model.Menu.MenuBackground.SetActive (true);
            
            MainMenuBinding binding = model.Menu.MainMenu;
            binding.Panel.SetActive (true);
            // The "sounds disabled" check mark is shown when the player's sound setting is off.
            menu.MainMenu.CheckSoundsDisabled.SetActive (!Persistence.Database.Player.SoundOn);
            
            UIEventListener.Get (binding.ButtonPlay).onClick = OnPlayClick;
            UIEventListener.Get (binding.ButtonSounds).onClick = OnSoundsClick;
            UIEventListener.Get (binding.ButtonRate).onClick = OnRateClick;
            
            // A little hacky, but this is a convenient place to save user info 
            Persistence.SaveUser ();
        }

        public override void Update (float deltaTime)
        {
            // Escape quits the application directly, without checking ignoreEvents.
            if (Input.GetKeyDown (KeyCode.Escape))
            {
                Application.Quit ();
            }
        }

        public override void Destroy ()
        {
            MainMenuBinding binding = model.Menu.MainMenu;
            UIEventListener.Get (binding.ButtonPlay).onClick = null;
            UIEventListener.Get (binding.ButtonSounds).onClick = null;
            UIEventListener.Get (binding.ButtonRate).onClick = null;
        }

        #region button processing

        private void OnPlayClick (GameObject go)
        {
            if (ignoreEvents)
            {
                return;
            }
            ignoreEvents = true;
            model.SetGameState (new SelectLevelGameState (model));
        }

        /// <summary>
        /// Toggling sound keeps this state active, so ignoreEvents is not set. The new setting is
        /// saved straight away.
        /// </summary>
        private void OnSoundsClick (GameObject go)
        {
            if (ignoreEvents)
            {
                return;
            }

            Persistence.Database.Player.SoundOn = !Persistence.Database.Player.SoundOn;
            menu.MainMenu.CheckSoundsDisabled.SetActive (!Persistence.Database.Player.SoundOn);
            Persistence.SaveDatabase ();
        }

        private void OnRateClick (GameObject go)
        {
            // Rating is allowed only while no transition is pending.
            if (!ignoreEvents)
            {
                RateHelper.Rate ();
            }
        }

        #endregion
    }
}
