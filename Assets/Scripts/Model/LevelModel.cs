/*
 * LevelModel keeps a level's editor state on an integer grid whose points run from 0 to Width and
 * 0 to Height, and converts between grid points and world positions. Placed blocks are indexed in
 * MapAdjacentBlocks by grid point; UpdateAnchors builds one anchor object per point from the
 * blocks there, skipping static anchors. Edits go through DoCommand, so they can be undone, and
 * block counts against each type's Limit drive the menu button labels. Initialize must run before
 * any other member is used; Awake calls it. Placed blocks are saved to and restored from the
 * Database, which UpdateAutoSave writes every 15 seconds.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.Interface;
using Assets.Scripts.Runtime;
using GameModel;
using UnityEngine;
using Object = UnityEngine.Object;
using Point = GameModel.Point;

namespace Assets.Scripts.Model {
    public class LevelModel : MonoBehaviour {
        public int Id;

        [NonSerialized]
        [HideInInspector]
        public int Index;

        public int Width;
        public int Height;
        public float CellSize;

        public LevelPlayModel[] PlayModels;
        public BlockGameModel[] Blocks;
        [HideInInspector]
        public Anchor[] StaticAnchors;
        [HideInInspector]
        public Direction[] Grid;

        public bool ShowGrid;

        [NonSerialized]
        [HideInInspector]
        public Dictionary<BlockType, int> BlockCount;

        [NonSerialized]
        [HideInInspector]
        public Dictionary<Point, Dictionary<Point,Block>> MapAdjacentBlocks;

        [NonSerialized] [HideInInspector]
        public HashSet<Point> SetStaticAnchors;

        [NonSerialized]
        [HideInInspector]
        public Dictionary<Point, AnchorGameModel> MapAnchors;

        [NonSerialized]
        [HideInInspector]
        public float AutoSaveTime;

        /// <summary>
        /// Holds only commands whose Do succeeded, so Undo never reverses a command that did
        /// nothing.
        /// </summary>
        [NonSerialized]
        private ArrayStack<ILevelCommand> commandHistory;

        [NonSerialized]
        [HideInInspector]
        public TutorialModel Tutorial;

        [HideInInspector]
        public bool IsBaked;

        [NonSerialized]
        [HideInInspector]
        public bool CreatedFromPrefab;

        [NonSerialized]
        private bool initialized;

        /// <summary>
        /// Unity calls this when the component is added or reset in the editor; it restores a 10 by
        /// 10 grid with 6.4-unit cells and empty arrays.
        /// </summary>
        private void Reset() {
            Id = 0;
            Width = 10;
            Height = 10;
            CellSize = 6.4f;
            PlayModels = new LevelPlayModel[0];
            Blocks = new BlockGameModel[0];
            StaticAnchors = new Anchor[0];
            Grid = new Direction[0];
            ShowGrid = true;

            BlockCount = null;
            MapAdjacentBlocks = null;
            SetStaticAnchors = null;
            MapAnchors = null;
            commandHistory = null;
            initialized = false;
        }

        #region Initialization

        private void Awake() {
            Initialize();
            if (!IsBaked && CreatedFromPrefab) Debug.LogWarning("Level Model is not baked");
        }

        public void Initialize() {
            // Safe to call repeatedly; everything below runs only once per instance.
            if (initialized) return;
            BlockCount = new Dictionary<BlockType, int>();
            MapAdjacentBlocks = new Dictionary<Point, Dictionary<Point,Block>>();
            SetStaticAnchors = new HashSet<Point>();
            foreach (var anchor in StaticAnchors) {
                var location = GridPoint(anchor.transform.position);
                // A duplicate only logs an error; the HashSet keeps a single entry, and the anchor
                // still gets its location.
                if (SetStaticAnchors.Contains(location)) {
                    Debug.LogError("Duplicate static anchor");
                }
                SetStaticAnchors.Add(location);
                anchor.Location = location;
            }
            MapAnchors = new Dictionary<Point, AnchorGameModel>();
            commandHistory = new ArrayStack<ILevelCommand>();
            // Levels not created from a prefab stay inactive after initialization.
            if (!CreatedFromPrefab)
                gameObject.SetActive(false);
            initialized = true;
        }

        public void Clear() {
            BlockCount.Clear();
            foreach (var kvp1 in MapAdjacentBlocks) {
                foreach (var kvp2 in kvp1.Value) {
                    // Skips entries not keyed by the block's StartPoint, so each block is
                    // destroyed once.
                    if (kvp2.Value.StartPoint != kvp1.Key)
                        continue;
                    Destroy(kvp2.Value.gameObject);
                }
            }
            MapAdjacentBlocks.Clear();
            foreach (var kvp in MapAnchors) {
                Destroy(kvp.Value.GameObject);
            }
            MapAnchors.Clear();
            commandHistory.Clear();
        }

        public void RestoreFromDatabase(Database database) {
            LevelData levelData;
            if (!database.World.Levels.TryGetValue(Id, out levelData))
                return;

            // Commands are run directly rather than through DoCommand, so restored blocks cannot
            // be undone. Anchors are rebuilt once, after all blocks are added.
            foreach (var blockData in levelData.Blocks) {
                var command = new AddBlockCommand(blockData.BlockType, blockData.A, blockData.B, false);
                command.Do(this);
            }

            UpdateAnchors();
        }

        public void SaveToDatabase(Database database) {
            LevelData levelData;
            if (!database.World.Levels.TryGetValue(Id, out levelData)) {
                database.World.Levels.Add(Id, levelData = new LevelData());
            }

            // The stored list is replaced, not merged, so blocks removed since the last save
            // disappear from the data.
            levelData.Blocks.Clear();
            SaveToLevelData(levelData);
        }

        private void SaveToLevelData(LevelData data) {
            foreach (var adjacentBlocks in MapAdjacentBlocks) {
                foreach (var blockItem in adjacentBlocks.Value) {
                    var block = blockItem.Value;
                    if (block.StartPoint != adjacentBlocks.Key)
                        continue;
                    // The second stored point is EndPoint when the user's end point equals it,
                    // otherwise StartPoint.
                    if (block.UserEndPoint == block.EndPoint)
                        data.Blocks.Add(new BlockData(block.Type, block.StartPoint, block.EndPoint));
                    else
                        data.Blocks.Add(new BlockData(block.Type, block.EndPoint, block.StartPoint));
                }
            }
        }

        #endregion

        #region Game Flow

        public void UpdateAutoSave(float deltaTime) {
            // AutoSaveTime starts at 0, so the first call saves at once; after that, saves come
            // every 15 seconds of accumulated deltaTime.
            AutoSaveTime -= deltaTime;
            if (AutoSaveTime > 0)
                return;
            AutoSaveTime = 15;
            SaveToDatabase(Persistence.Database);
            Persistence.SaveDatabase();
        }

        #endregion

        #region Helpers 

        /// <summary>
        /// Example: Width 10 and CellSize 6.4 give a width of 64, so GridLeft is -32 and GridRight
        /// is 32.
        /// </summary>
        public float GridWidth { get { return Width * CellSize; } }
        public float GridHeight { get { return Height * CellSize; } }
        public float GridLeft { get { return -GridWidth / 2; } }
        public float GridRight { get { return GridWidth / 2; } }
        public float GridBottom { get { return -GridHeight / 2; } }
        public float GridTop { get { return GridHeight / 2; } }

        public Vector3 AnchorPosition(int x, int y) {
            // Point 0 lies on the grid's left and bottom edges, also for an odd Width or Height:
            // Width 5 with CellSize 6.4 maps x = 0 to -16.
            return new Vector3((x - Width / 2f) * CellSize, (y - Height / 2f) * CellSize);
        }

        public Vector3 AnchorPosition(Point p) {
            // Same mapping as the integer overload.
            return new Vector3((p.X - Width / 2f) * CellSize, (p.Y - Height / 2f) * CellSize);
        }

        public Point GridPoint(Vector3 v) {
            // Inverse of AnchorPosition, with halves rounded away from zero.
            return new Point((int)Math.Round(v.x / CellSize + Width / 2.0f, MidpointRounding.AwayFromZero),
                (int)Math.Round(v.y / CellSize + Height / 2.0f, MidpointRounding.AwayFromZero));
        }

        public int GridIndex(Vector3 v) {
            var p = GridPoint(v);
            // Valid points run from 0 to Width inclusive, giving Width + 1 columns. Example: Width
            // 10 and point (3,2) give 2 * 11 + 3 = 25; anything outside gives -1.
            if (p.X < 0 || p.X > Width || p.Y < 0 || p.Y > Height) return -1;
            return p.Y * (Width + 1) + p.X;
        }

        #endregion

        #region Commands

        public void DoCommand(ILevelCommand command) {
            if (command.Do(this)) commandHistory.Push(command);
        }

        public void Undo() {
            // With an empty history, this does nothing.
            if (commandHistory.Count > 0)
                commandHistory.Pop().Undo(this);
        }

        public void ClearHistory() {
            commandHistory.Clear();
        }

        #endregion

        #region Anchors

        public void UpdateAnchors() {
            foreach (var kvp in MapAdjacentBlocks) {
                var point = kvp.Key;
                // Static anchor points are skipped, so no anchor object is ever created there.
                if (SetStaticAnchors.Contains(point)) continue;
                AnchorGameModel anchorModel;
                var hadAnchor = MapAnchors.TryGetValue(point, out anchorModel);
                var bestType = BestBlockType(kvp.Value);
                if (bestType == BlockType.None) {
                    if (hadAnchor && anchorModel.GameObject) 
                        Destroy(anchorModel.GameObject);
                    MapAnchors.Remove(point);
                    continue;
                }

                // An existing anchor of the right type is kept; one of another type is replaced
                // with a new object from that type's prefab.
                if (hadAnchor && anchorModel.GameObject && anchorModel.Type == bestType) continue;

                if (hadAnchor && anchorModel.GameObject && anchorModel.Type != bestType)
                    Destroy(anchorModel.GameObject);

                var anchor = (GameObject) Instantiate(
                    MainModel.Instance.MapAnchors[bestType].Prefab,
                    AnchorPosition(point), Quaternion.identity);
                anchor.hideFlags = HideFlags.HideInHierarchy;
                var model = new AnchorGameModel(bestType, anchor);
                model.Anchor.Location = point;
                MapAnchors[point] = model;
            }

            // Only the counts are refreshed, so the set of visible buttons stays unchanged.
            UpdateButtons(true);
        }

        public void UpdateButtons(bool onlyCount) {
            var buttons = MainModel.Instance.Menu.GameMenu.GetButtons();

            // Full refresh: hides every button except Test and Simulate, then shows only the types
            // this level lists in Blocks.
            if (!onlyCount) {
                foreach (var kvp in buttons) {
                    if ((int)kvp.Key == (int)MetaType.Test || (int)kvp.Key == (int)MetaType.Simulate) {
                        continue;
                    }

                    kvp.Value.Button.SetActive(false);
                }
            }

            foreach (var block in Blocks) {
                int count;
                BlockCount.TryGetValue(block.Type, out count);
                var go = buttons[block.Type];
                // Label shows the remaining count; a type with no placed blocks reads its Limit.
                go.Label.text = StringPool.GetSimpleNumber(block.Limit - count);
                if (!onlyCount)
                    go.Button.SetActive(true);
            }

            MainModel.Instance.Menu.GameMenu.GridBlockButtons.Reposition();
            MainModel.Instance.Menu.GameMenu.GridBlockButtons.repositionNow = true;
        }

        public bool HasBlocks(BlockType blockType) {
            if (blockType == BlockType.None)
                return false;
            // Test and Simulate are MetaType values compared as ints, and they always count as
            // available.
            if ((int) blockType == (int) MetaType.Test || (int) blockType == (int) MetaType.Simulate)
                return true;
            // The first Blocks entry of the type decides. Example: Limit 5 with 5 placed gives
            // false.
            foreach (var blockModel in Blocks) {
                if (blockModel.Type != blockType)
                    continue;
                int count;
                BlockCount.TryGetValue(blockType, out count);
                return blockModel.Limit - count > 0;
            }
            return false;
        }

        public bool HasBlocks() {
            foreach (var blockModel in Blocks) {
                int count;
                BlockCount.TryGetValue(blockModel.Type, out count);
                if (blockModel.Limit - count > 0) return true;
            }
            return false;
        }

        /// <summary>
        /// Picks the type whose anchor Order is highest; ties keep the first one seen. Orders of 0
        /// or less never win, so such points get None and lose their anchor.
        /// </summary>
        private static BlockType BestBlockType(Dictionary<Point, Block> blocks) {
            if (blocks.Count == 0) return BlockType.None;
            var bestType = BlockType.None;
            var bestOrder = 0;
            foreach (var kvp in blocks) {
                var type = kvp.Value.Type;
                var order = MainModel.Instance.MapAnchors[type].Order;
                if (order <= bestOrder)
                    continue;
                bestType = type;
                bestOrder = order;
            }
            return bestType;
        }

        #endregion

        #region Custom levels

        public void LoadHint() {
            // Shows the stored block layout for this level as half-transparent build sprites
            // parented to the level.
            var levelData = Persistence.LoadData<LevelData>("Level-" + Id);
            if (levelData == null)
                return;
            for (var i = 0; i < levelData.Blocks.Count; ++i) {
                var go = (GameObject) Instantiate(MainModel.Instance.SpriteLevelHint);
                go.transform.parent = transform;
                var sprite = go.GetComponent<tk2dSprite>();
                var blockInterfaceModel = MainModel.Instance.MapBlocks[levelData.Blocks[i].BlockType];
                sprite.SetSprite(blockInterfaceModel.SpriteBuild);
                sprite.color = new Color(1, 1, 1, 0.5f);
                var a = levelData.Blocks[i].A;
                var b = levelData.Blocks[i].B;
                // Orders the endpoints so the sprite runs from the point with smaller X. Example:
                // A (4,1) and B (1,1) give angle 0 from (1,1).
                var sa = b.X < a.X ? b : a;
                var sb = b.X < a.X ? a : b;
                var anchorDelta = AnchorPosition(sb) - AnchorPosition(sa);
                var angle = Mathf.Atan2(anchorDelta.y, anchorDelta.x) * Mathf.Rad2Deg;
                go.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
                go.transform.position = AnchorPosition(sa) +
                                        go.transform.rotation * blockInterfaceModel.SpriteOffset;
                // Scale uses the distance in grid units, not world units: (1,1) to (4,1) gives an
                // x scale of 3.
                sprite.scale = new Vector3(
                    Vector2.Distance(
                        new Vector2(sa.X, sa.Y),
                        new Vector2(sb.X, sb.Y)),
                    1, 1);
            }
        }

        public void LoadData() {
            var levelData = Persistence.LoadData<LevelData>("Level-" + Id);
            if (levelData == null)
                return;
            foreach (var blockData in levelData.Blocks) {
                // Same replay as RestoreFromDatabase, but the blocks come from the data stored
                // under the level's Id key.
                var command = new AddBlockCommand(blockData.BlockType, blockData.A, blockData.B, false);
                command.Do(this);
            }
            UpdateAnchors();
        }

        private void OnDestroy() {
            if (MainModel.Instance.IsQuit)
                return;

            // Blocks and anchors should be cleared before the level is destroyed; leftovers are
            // only logged.
            if (MapAdjacentBlocks.Count != 0) Debug.LogWarning("Level Model has blocks");
            if (MapAnchors.Count != 0) Debug.LogWarning("Level Model has anchors");
        }

        #endregion
    }
}
