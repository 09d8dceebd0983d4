// The scene the engine would load, made as Unity deserializes one: objects, components, fields and
// parents. Art is blank: sprites carry a sprite name only. Prefabs and level templates sit under
// the inactive "Prefabs" root, so they never run; the game instantiates them.
using System.Linq;
using Assets.Scripts.Box2D;
using Assets.Scripts.Common;
using Assets.Scripts.Interface;
using Assets.Scripts.Model;
using Assets.Scripts.Runtime;
using GameModel;
using UnityEngine;

/// <summary>
/// Build wires every object into MainModel in a single call. Each helper makes a GameObject under a
/// parent and returns the component it added, so callers can set that component's fields. Many
/// helpers default their parent to the prefabs root, which Build creates first.
/// </summary>
static class Scene
{
    // A level: grid size, the gap between the banks (grid columns), the deck and lower anchor rows,
    // block limits, and the vehicles' density and motor speed.
    class Spec
    {
        /// <summary>
        /// Width and Height count cells, and the grid built in Level has one more point each way:
        /// 21 by 11 points with the defaults. The defaults put the gap between columns 8 and 12,
        /// the deck on row 5 and the lower anchors on row 3.
        /// </summary>
        public int Id, Width = 20, Height = 10, GapLeft = 8, GapRight = 12, Deck = 5, Low = 3;
        /// <summary>
        /// Level keeps only positive limits, so a 0 here removes that block type's entry for the
        /// level.
        /// </summary>
        public int Beams = 10, Pressers = 0, Drops = 0;
        public float TractorDensity = 1, TractorSpeed = -6, TrailerDensity = 1;
        /// <summary>
        /// When set, Level adds a circular body on the Deadly Environment layer in the middle of
        /// the gap.
        /// </summary>
        public bool Rock;
    }

    /// <summary>
    /// Each entry overrides only the defaults it names. Level 1 is the plain map with 8 beams.
    /// Level 2 widens the gap to columns 7 to 13 and adds 2 pressers. The level 1 tutorial in
    /// GameMenu drags from (8,5) to (9,5), which is the left bank edge on the deck row of this
    /// default map.
    /// </summary>
    static readonly Spec[] Levels =
    {
        new Spec { Id = 1, Beams = 8 },
        new Spec { Id = 2, GapLeft = 7, GapRight = 13, Beams = 12, Pressers = 2 },
        new Spec { Id = 3, Beams = 10, Drops = 2, Rock = true, TrailerDensity = 1.5f },
        new Spec { Id = 4, GapLeft = 7, GapRight = 13, Beams = 14, Pressers = 2, Drops = 2, Rock = true },
    };

    /// <summary>
    /// Set by Build before any helper runs. Every helper whose parent argument is this root depends
    /// on that order.
    /// </summary>
    static Transform prefabs;

    public static void Build()
    {
        // Created before anything else, because the menu, block, anchor, vehicle and level helpers
        // below place objects under it.
        prefabs = new GameObject("Prefabs").transform;
        prefabs.gameObject.SetActive(false);

        var camera = new GameObject("Main Camera");
        // Placed behind the z = 0 plane, where Make puts every object it creates.
        camera.transform.position = new Vector3(0, 0, -10);
        camera.AddComponent<Camera>().orthographic = true;
        // MainModel keeps this tk2dCamera, and the tutorial code reaches the Unity Camera through
        // its camera property.
        var tk2d = camera.AddComponent<tk2dCamera>();
        // Holds the build and selection indicators that GameMenu creates, so they sit in world
        // space rather than under the UI root.
        var world = new GameObject("World").transform;

        var ui = new GameObject("UI Root").transform;
        // Becomes MainModel.InterfaceCamera. Tutorial hints are placed by turning main camera
        // screen points into this camera's world points.
        var uiCamera = Make("UI Camera", ui).AddComponent<Camera>();
        uiCamera.orthographic = true;

        var main = new GameObject("Main");
        var model = main.AddComponent<MainModel>();
        model.MainCamera = tk2d;
        model.InterfaceCamera = uiCamera;
        // GameMenu also receives the world root, for its indicator sprites.
        model.Menu = new MenuBinding
        {
            MenuBackground = UiSprite("MenuBackground", ui, "background").gameObject,
            MainMenu = MainMenu(ui),
            SelectLevelMenu = SelectLevelMenu(ui),
            GameMenu = GameMenu(ui, world),
            PlayMenu = PlayMenu(ui),
        };

        // There is one entry for each of the three buildable types, each with a prefab and a build
        // sprite, and the last number is passed as MaxLogicalDistance. Undo and Remove get only
        // their type.
        model.Blocks = new[]
        {
            BlockInterface(BlockType.BridgeButton, Beam("Beam", BlockType.BridgeButton, "Road", 1f, 2400f), "beam_build", 2),
            BlockInterface(BlockType.PresserButton, Beam("Presser", BlockType.PresserButton, "Construction", 3f, 2500f), "presser_build", 2),
            BlockInterface(BlockType.DropBlockButton, DropBlock(), "rope_build", 3, true),
            new BlockInterfaceModel { Type = BlockType.UndoButton },
            new BlockInterfaceModel { Type = BlockType.RemoveButton },
        };
        // Order follows list position: BridgeButton 1, PresserButton 2, DropBlockButton 3. Names
        // come from the enum text, for example "AnchorBridgeButton".
        model.Anchors = new[] { BlockType.BridgeButton, BlockType.PresserButton, BlockType.DropBlockButton }
            .Select((t, i) => new AnchorInterfaceModel { Type = t, Prefab = AnchorPrefab("Anchor" + t, false).gameObject, Order = i + 1 })
            .ToArray();
        // A single tractor and a single trailer prefab are built here and shared by the play model
        // of every level.
        var tractor = Vehicle("Tractor", true);
        var trailer = Vehicle("Trailer", false);
        model.Levels = Levels.Select(s => Level(s, tractor, trailer)).ToArray();

        model.Sounds = Make("Sounds", main.transform).AddComponent<Sounds>();
        // Each name becomes an AudioSource with a clip of 22050 samples at 44100 Hz, which is half
        // a second long. The same names are used as strings by Stress (Stress, Break) and Vehicle
        // (Approach, Destroy), so a rename must change both sides.
        model.Sounds.Sources = new[] { "Build", "Stress", "Break", "Approach", "Destroy" }.Select(n =>
        {
            var source = Make(n, model.Sounds.transform).AddComponent<AudioSource>();
            source.clip = AudioClip.Create(n, 22050, 1, 44100, false);
            return source;
        }).ToArray();

        var pool = Make("DestroyPool", main.transform).AddComponent<AnimatedSpritePool>();
        // The pool id matches the DestroyAnimation string in Vehicle and the clip name below.
        pool.Id = "Explosion";
        pool.InstanceCount = 2;
        var explosion = Sprite("Explosion", prefabs, "explosion_0");
        var animator = explosion.gameObject.AddComponent<tk2dSpriteAnimator>();
        animator.Library = explosion.gameObject.AddComponent<tk2dSpriteAnimation>();
        animator.Library.clips = new[]
        {
            new tk2dSpriteAnimationClip
            {
                // Six frames with sprite ids 0 to 5 at 12 fps make one play last half a second.
                name = "Explosion", fps = 12,
                frames = Enumerable.Range(0, 6).Select(i => new tk2dSpriteAnimationFrame { spriteId = i }).ToArray(),
            },
        };
        pool.Sprite = explosion.gameObject;
        model.AnimatedSpritePools = new AnimatedSpritePool[] { pool };
        model.SpriteLevelHint = Sprite("LevelHint", prefabs, "beam_build").gameObject;
    }

    #region helpers

    /// <summary>
    /// The position is local to the parent and z is always 0. The layer is looked up by name only
    /// when one is given.
    /// </summary>
    static GameObject Make(string name, Transform parent, float x = 0, float y = 0, string layer = null)
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.localPosition = new Vector3(x, y, 0);
        if (layer != null) go.layer = LayerMask.NameToLayer(layer);
        return go;
    }

    static tk2dSprite Sprite(string name, Transform parent, string sprite, float x = 0, float y = 0, string layer = null)
    {
        var s = Make(name, parent, x, y, layer).AddComponent<tk2dSprite>();
        // The sprite is chosen by name, as the scene header describes.
        s.SetSprite(sprite);
        return s;
    }

    static UISprite UiSprite(string name, Transform parent, string sprite, float x = 0, float y = 0)
    {
        var s = Make(name, parent, x, y).AddComponent<UISprite>();
        s.spriteName = sprite;
        return s;
    }

    static UILabel Label(string name, Transform parent, string text, float x = 0, float y = 0)
    {
        var l = Make(name, parent, x, y).AddComponent<UILabel>();
        l.text = text;
        return l;
    }

    /// <summary>
    /// The label is added as the button's first child. GameMenu relies on this when it reads
    /// GetChild(0) for the skip and solve labels.
    /// </summary>
    static GameObject Button(string name, Transform parent, string text, float x = 0, float y = 0)
    {
        var b = UiSprite(name, parent, "button", x, y).gameObject;
        Label(name + "Text", b.transform, text);
        return b;
    }

    #endregion

    #region menus

    static MainMenuBinding MainMenu(Transform ui)
    {
        var m = Make("MainMenu", ui).AddComponent<MainMenuBinding>();
        m.Panel = Make("MainMenuPanel", m.transform);
        var p = m.Panel.transform;
        Label("Title", p, "Bridge", 0, 150);
        m.ButtonPlay = Button("MainPlay", p, "Play", 0, 40);
        m.ButtonSounds = Button("MainSounds", p, "Sounds", -100, -80);
        // The sound-off mark is a child of the sounds button, so it moves and hides with that
        // button.
        m.CheckSoundsDisabled = UiSprite("SoundsOff", m.ButtonSounds.transform, "sound_off").gameObject;
        m.ButtonRate = Button("MainRate", p, "Rate", 100, -80);
        return m;
    }

    static SelectLevelMenuBinding SelectLevelMenu(Transform ui)
    {
        var m = Make("SelectLevelMenu", ui).AddComponent<SelectLevelMenuBinding>();
        m.Panel = Make("SelectLevelPanel", m.transform);
        var p = m.Panel.transform;
        var scroll = Make("LevelScroll", p);
        m.ScrollView = scroll.AddComponent<UIScrollView>();
        // The level buttons the game builds go under this grid root. The program's level command
        // finds them through the Buttons array.
        m.ButtonRoot = Make("LevelGrid", scroll.transform);
        m.CenterOnChild = m.ButtonRoot.AddComponent<UICenterOnChild>();
        m.ButtonPlay = Button("SelectPlay", p, "Play", 300, -200);
        m.ButtonBack = Button("SelectBack", p, "Back", -300, -200);
        m.SpriteNormalButton = "level_normal";
        m.SpriteActiveButton = "level_active";
        m.SpriteLockedIcon = "icon_locked";
        m.SpriteUnlockedIcon = "icon_unlocked";
        m.SpriteCompletedIcon = "icon_completed";

        // The button prefab sits under the inactive prefabs root. Background is the UISprite that
        // UiSprite just added to the same object.
        var b = UiSprite("LevelButton", prefabs, "level_normal").gameObject.AddComponent<SelectLevelButton>();
        b.Background = b.GetComponent<UISprite>();
        b.Icon = UiSprite("Icon", b.transform, "icon_locked");
        b.Label = Label("Number", b.transform, "00");
        b.DragScrollView = b.gameObject.AddComponent<UIDragScrollView>();
        // Three star slots and three stars are made, named 1 to 3 in creation order.
        b.StarSlots = Enumerable.Range(1, 3).Select(i => UiSprite("StarSlot" + i, b.transform, "star_slot").gameObject).ToArray();
        b.Stars = Enumerable.Range(1, 3).Select(i => UiSprite("Star" + i, b.transform, "star").gameObject).ToArray();
        m.ButtonPrefab = b.gameObject;
        return m;
    }

    static GameMenuBinding GameMenu(Transform ui, Transform world)
    {
        // GameMenu groups four panels under one root: BuildPanel, TutorialPanel, GameMenuPanel and
        // SkipPanel.
        var m = Make("GameMenu", ui).AddComponent<GameMenuBinding>();
        m.Panel = Make("BuildPanel", m.transform);
        var p = m.Panel.transform;
        m.GridBlockButtons = Make("BlockButtons", p, -300, -200).AddComponent<UIGrid>();
        // The block buttons all sit under the UIGrid, in the order Bridge, Presser, Drop, Undo,
        // Remove.
        m.Buttons = new[]
        {
            BlockButton("ButtonBridge", BlockType.BridgeButton, m.GridBlockButtons.transform),
            BlockButton("ButtonPresser", BlockType.PresserButton, m.GridBlockButtons.transform),
            BlockButton("ButtonDrop", BlockType.DropBlockButton, m.GridBlockButtons.transform),
            BlockButton("ButtonUndo", BlockType.UndoButton, m.GridBlockButtons.transform),
            BlockButton("ButtonRemove", BlockType.RemoveButton, m.GridBlockButtons.transform),
        };
        m.SpriteNormalButton = "button_normal";
        m.SpriteActiveButton = "button_active";
        // The indicators go under the world root, so the main camera draws them at grid positions.
        m.BuildIndicator = Sprite("BuildIndicator", world, "beam_build");
        m.TiledBuildIndicator = Make("TiledBuildIndicator", world).AddComponent<tk2dTiledSprite>();
        m.SelectionIndicator = Sprite("SelectionIndicator", world, "selection");
        m.GoodSelection = Color.green;
        m.BadSelection = Color.red;
        m.ButtonPlay = Button("BuildPlay", p, "Play", 340, -200);
        m.ButtonSaveData = Button("BuildSave", p, "Save", 340, 120);
        // The save button exists but starts hidden.
        m.ButtonSaveData.SetActive(false);
        m.ButtonMenu = Button("BuildMenu", p, "Menu", 340, 200);
        m.ButtonRemoveAll = Button("RemoveAll", p, "Remove all", 200, -200);

        m.TutorialPanel = Make("TutorialPanel", m.transform);
        var t = m.TutorialPanel.transform;
        // There is one tutorial, for level 1. Its steps run in order by ActionIndex: press the
        // bridge button, drag a beam from grid (8,5) to (9,5), then press Play. The drag step ends
        // only when MapAdjacentBlocks links those two points.
        m.Tutorials = new[]
        {
            new TutorialModel
            {
                Type = TutorialType.DraggingAndStacking, LoadHint = true, LevelId = 1,
                Actions = new[]
                {
                    Step(UiSprite("HintPressBridge", t, "hand"), TutorialActionType.PressButton),
                    Step(UiSprite("HintDragBeam", t, "hand"), TutorialActionType.DragBlock, 8, 5, 9, 5),
                    Step(UiSprite("HintPressPlay", t, "hand"), TutorialActionType.PressPlay),
                },
            },
        };

        m.MenuPanel = Make("GameMenuPanel", m.transform);
        p = m.MenuPanel.transform;
        Label("GameMenuTitle", p, "Pause", 0, 150);
        m.ButtonContinue = Button("MenuContinue", p, "Continue", 0, 60);
        m.ButtonSkip = Button("MenuSkip", p, "Skip", 0, -20);
        m.ButtonExit = Button("MenuExit", p, "Exit", 0, -100);

        m.SkipPanel = Make("SkipPanel", m.transform);
        p = m.SkipPanel.transform;
        m.ButtonSkipLevel = Button("SkipLevel", p, "Skip level", -150, 0);
        // GetChild(0) is the label that Button made, because the count and disabled labels are
        // added after it.
        m.LabelSkipLevel = m.ButtonSkipLevel.transform.GetChild(0).GetComponent<UILabel>();
        m.LabelSkipLevelCount = Label("SkipLevelCount", m.ButtonSkipLevel.transform, "0", 0, -40);
        // SkipMenuGameState shows this note only while the player has no skips, and shows
        // LabelSkipLevel otherwise.
        m.LabelSkipLevelDisabled = Label("SkipLevelDisabled", m.ButtonSkipLevel.transform, "No skips left").gameObject;
        m.ButtonSolveLevel = Button("SolveLevel", p, "Solve level", 150, 0);
        m.LabelSolveLevel = m.ButtonSolveLevel.transform.GetChild(0).GetComponent<UILabel>();
        m.LabelSolveLevelCount = Label("SolveLevelCount", m.ButtonSolveLevel.transform, "0", 0, -40);
        m.LabelSolveLevelDisabled = Label("SolveLevelDisabled", m.ButtonSolveLevel.transform, "No solutions left").gameObject;
        m.ButtonNoSkip = Button("NoSkip", p, "Back", 0, -150);
        return m;
    }

    // Unity's serializer never leaves a [Serializable] field null, so both grid points are set.
    static TutorialActionModel Step(UISprite hint, TutorialActionType type, int x1 = 0, int y1 = 0, int x2 = 0, int y2 = 0)
    {
        // LimitBlockType is BridgeButton for every step, so while the tutorial runs only the
        // bridge button passes IsInterfaceAllowed. The button and Play steps keep both grid points
        // at (0,0).
        return new TutorialActionModel
        {
            ActionObject = hint.gameObject, Type = type, LimitBlockType = BlockType.BridgeButton,
            ActionGrid1 = new TutorialGridPoint { X = x1, Y = y1 }, ActionGrid2 = new TutorialGridPoint { X = x2, Y = y2 },
        };
    }

    /// <summary>
    /// The button object is its own Button, and the icon sprite name is built from the enum text,
    /// for example "icon_BridgeButton". The count label sits at offset (20, -20).
    /// </summary>
    static BlockButtonModel BlockButton(string name, BlockType type, Transform parent)
    {
        var b = Make(name, parent).AddComponent<BlockButtonModel>();
        b.BlockType = type;
        b.Button = b.gameObject;
        b.Background = b.gameObject.AddComponent<UISprite>();
        UiSprite(name + "Icon", b.transform, "icon_" + type);
        b.Label = Label(name + "Count", b.transform, "0", 20, -20);
        return b;
    }

    static PlayMenuBinding PlayMenu(Transform ui)
    {
        var m = Make("PlayMenu", ui).AddComponent<PlayMenuBinding>();
        m.Panel = Make("PlayPanel", m.transform);
        var p = m.Panel.transform;
        m.ButtonStop = Button("PlayStop", p, "Stop", 340, -200);
        m.ButtonContinue = Button("PlayContinue", p, "Continue", 340, -120);
        m.InformationRoot = Make("Information", p);
        m.SpriteInformationBackground = m.InformationRoot.AddComponent<UISprite>();
        m.SpriteInformationBackground.spriteName = "banner";
        m.LabelInformation = Label("InformationText", m.InformationRoot.transform, "");
        m.InformationPositionTop = Make("InformationTop", p, 0, 150).transform;
        m.StarsRoot = Make("Stars", m.InformationRoot.transform, 0, -40);
        // With i from 1 to 3, x = 60 * i - 120 puts the stars at -60, 0 and 60.
        m.Stars = Enumerable.Range(1, 3).Select(i => UiSprite("Star" + i, m.StarsRoot.transform, "star", 60 * i - 120).gameObject).ToArray();
        m.LoseHeight = 100;
        m.WinHeight = 160;
        return m;
    }

    #endregion

    #region blocks and anchors

    /// <summary>
    /// Only tiled blocks get TileDimensions, here 10 by 6, the same size DropBlock gives its rope
    /// sprite. All other blocks get zero.
    /// </summary>
    static BlockInterfaceModel BlockInterface(BlockType type, GameObject prefab, string sprite, int distance, bool tiled = false)
    {
        return new BlockInterfaceModel
        {
            Type = type, Prefab = prefab, SpriteBuild = sprite, MaxLogicalDistance = distance,
            IsTiled = tiled, TileDimensions = tiled ? new Vector2(10, 6) : Vector2.zero,
        };
    }

    /// <summary>
    /// Sprite names are derived from one base name. For Beam this gives "beam", "beam_light" and
    /// "beam_hard". The sound strings must match the names of the AudioSources made in Build.
    /// </summary>
    static void Stress(Block b, string name, float breakStress)
    {
        b.BreakStress = breakStress;
        b.SpriteNoStress = name;
        b.SpriteLightStress = name + "_light";
        b.SpriteHardStress = name + "_hard";
        b.ColorNormal = new Color(1, 1, 1, 0);
        b.ColorLightStress = Color.yellow;
        b.ColorHardStress = Color.red;
        b.SoundStress = "Stress";
        b.SoundBreak = "Break";
        b.Friction = 0.8f;
    }

    /// <summary>
    /// Beam and Presser share this shape and differ only in layer (Road or Construction), density
    /// (1 or 3) and break stress (2400 or 2500). The size is 6.4 by 0.8, and Center is half of it
    /// with y negated: (3.2, -0.4).
    /// </summary>
    static GameObject Beam(string name, BlockType type, string layer, float density, float breakStress)
    {
        var b = Make(name, prefabs, 0, 0, layer).AddComponent<SingleBlock>();
        b.Type = type;
        Stress(b, name.ToLower(), breakStress);
        b.Density = density;
        b.Size = new Vector2(6.4f, 0.8f);
        b.Center = new Vector2(3.2f, -0.4f);
        b.MainSprite = Sprite(name + "Sprite", b.transform, name.ToLower());
        b.StressSprite = Sprite(name + "Stress", b.transform, name.ToLower() + "_stress");
        return b.gameObject;
    }

    static GameObject DropBlock()
    {
        // Segment, weight and compound block are three separate prefabs under the prefabs root.
        // Only the compound block is handed to BlockInterface, and it refers to the other two.
        var seg = Make("Segment", prefabs, 0, 0, "Construction").AddComponent<Segment>();
        seg.Sprite = Make("SegmentSprite", seg.transform).AddComponent<tk2dTiledSprite>();
        seg.Sprite.SetSprite("rope");
        seg.Sprite.dimensions = new Vector2(10, 6);
        seg.Stress = Make("SegmentStress", seg.transform).AddComponent<tk2dTiledSprite>();
        seg.Stress.SetSprite("rope_stress");
        seg.LeftAnchor = Sprite("SegmentLeft", seg.transform, "rope_end");
        seg.RightAnchor = Sprite("SegmentRight", seg.transform, "rope_end");

        var weight = Make("Weight", prefabs, 0, 0, "Construction").AddComponent<SegmentAttachment>();
        weight.Sprite = weight.gameObject.AddComponent<tk2dSprite>();
        weight.Sprite.SetSprite("weight");
        weight.Radius = 1.2f;
        weight.Density = 4;
        weight.Friction = 0.5f;
        weight.GravityScale = 1;
        weight.LinearDamping = 0.1f;
        weight.AngularDamping = 0.1f;

        var b = Make("DropBlock", prefabs, 0, 0, "Construction").AddComponent<CompoundBlock>();
        b.Type = BlockType.DropBlockButton;
        Stress(b, "rope", 3000);
        b.Density = 1;
        b.Size = new Vector2(6.4f, 0.6f);
        b.Segment = seg;
        b.Attachment = weight;
        // With CellSize 6.4, a tile of 3.2 gives two tiles per cell.
        b.Tile = 3.2f;
        b.Overlap = 0.2f;
        return b.gameObject;
    }

    static Anchor AnchorPrefab(string name, bool isStatic, Transform parent = null, float x = 0, float y = 0)
    {
        // The parent falls back to the prefabs root. Static anchors get the fixed sprite and are
        // placed inside a level by Level; the anchors in MainModel.Anchors are not static.
        var a = Sprite(name, parent ?? prefabs, isStatic ? "anchor_fixed" : "anchor", x, y, "Anchor").gameObject.AddComponent<Anchor>();
        a.IsStatic = isStatic;
        a.Radius = 0.5f;
        a.Density = 1;
        a.Friction = 0.5f;
        return a;
    }

    #endregion

    #region vehicles and levels

    /// <summary>
    /// The motor flag gives the chassis 1500 torque and turns on the motor of both wheels; the
    /// trailer gets 0 torque. The wheels sit at x = -2.2 and 2.2 and y = -1.2, and the negative one
    /// is named WheelBack.
    /// </summary>
    static ActorModel Vehicle(string name, bool motor)
    {
        var a = Sprite(name, prefabs, name.ToLower(), 0, 0, "Vehicle").gameObject.AddComponent<ActorModel>();
        a.Chasis = a.gameObject.AddComponent<Chasis>();
        a.Chasis.Size = new Vector2(6, 1.6f);
        a.Chasis.Density = 1;
        a.Chasis.Friction = 0.5f;
        a.Chasis.MaxTorque = motor ? 1500 : 0;
        a.Wheels = new[] { -2.2f, 2.2f }.Select(x =>
        {
            var w = Sprite(name + (x < 0 ? "WheelBack" : "WheelFront"), a.transform, "wheel", x, -1.2f, "Vehicle").gameObject.AddComponent<Wheel>();
            w.Chasis = a.Chasis;
            w.Radius = 1.2f;
            w.Density = 1;
            w.Friction = 0.9f;
            w.Damping = 0.7f;
            w.Frequency = 4;
            w.Motor = motor;
            return w;
        }).ToArray();
        // The trailer hitch points sit 3.5 units ahead of and behind the chassis.
        a.FrontTrailerPosition = new Vector3(3.5f, 0);
        a.BackTrailerPosition = new Vector3(-3.5f, 0);
        a.Direction = ActorDirection.Right;
        a.SoundApproach = "Approach";
        a.SoundDestroy = "Destroy";
        a.DestroyAnimation = "Explosion";
        return a;
    }

    static LevelModel Level(Spec s, ActorModel tractor, ActorModel trailer)
    {
        var level = Make("Level" + s.Id, prefabs).AddComponent<LevelModel>();
        // The level is made inactive itself as well as being placed under the inactive prefabs
        // root.
        level.gameObject.SetActive(false);
        level.Id = s.Id;
        level.Width = s.Width;
        level.Height = s.Height;
        level.CellSize = 6.4f;
        level.IsBaked = true;
        var t = level.transform;

        Vector3 P(int x, int y) => level.AnchorPosition(x, y);
        void Terrain(string name, string layer, Vector3 from, Vector3 to)
        {
            // The box is centred halfway between its two corners and sized by their difference.
            // GroundLeft with the defaults spans P(0,0) to P(8,5).
            var box = Sprite(name, t, name.ToLower(), (from.x + to.x) / 2, (from.y + to.y) / 2, layer).gameObject.AddComponent<Box>();
            box.Size = new Vector2(to.x - from.x, to.y - from.y);
            box.Friction = 0.9f;
        }
        // The banks rise to the deck row, the left one from column 0 to GapLeft and the right one
        // from GapRight to Width. The water fills the gap from row 0 up to row Low - 2, which is
        // row 1 with the defaults.
        Terrain("GroundLeft", "Ground", P(0, 0), P(s.GapLeft, s.Deck));
        Terrain("GroundRight", "Ground", P(s.GapRight, 0), P(s.Width, s.Deck));
        Terrain("Water", "Deadly Environment", P(s.GapLeft, 0), P(s.GapRight, s.Low - 2));
        if (s.Rock)
        {
            // The rock is centred between the gap columns, at the height of row Low - 2, with
            // radius 4.
            var rock = Sprite("Rock", t, "rock", (P(s.GapLeft, 0).x + P(s.GapRight, 0).x) / 2, P(0, s.Low - 2).y, "Deadly Environment").gameObject.AddComponent<Circle>();
            rock.Radius = 4;
        }

        // Each bank edge column gets one anchor on the deck row and one on the low row, four in
        // all. With the defaults these are Fixed8_5, Fixed8_3, Fixed12_5 and Fixed12_3, made under
        // the level rather than under prefabs.
        level.StaticAnchors = new[] { s.GapLeft, s.GapRight }
            .SelectMany(x => new[] { s.Deck, s.Low }.Select(y => AnchorPrefab("Fixed" + x + "_" + y, true, t, P(x, y).x, P(x, y).y)))
            .ToArray();

        // Every direction on and above the deck; below it none inside the banks and no horizontal
        // beam in the gap; nothing near the water or far above the deck.
        var all = Direction.Left | Direction.Right | Direction.Top | Direction.Bottom |
                  Direction.TopLeft | Direction.TopRight | Direction.BottomLeft | Direction.BottomRight;
        // The cell for point (x, y) is at y * (Width + 1) + x, 231 cells with the defaults. Rows 5
        // to 7 allow every direction and rows above 7 or below 2 allow none. Rows 2 to 4 allow
        // none outside columns 8 to 12. Columns 8 and 12 allow every direction on rows 3 and 4 and
        // none on row 2. Columns 9 to 11 allow all but Left and Right.
        level.Grid = new Direction[(s.Width + 1) * (s.Height + 1)];
        for (var y = 0; y <= s.Height; y++)
            for (var x = 0; x <= s.Width; x++)
                level.Grid[y * (s.Width + 1) + x] =
                    y > s.Deck + 2 || y < s.Low - 1 ? Direction.None :
                    y >= s.Deck ? all :
                    x < s.GapLeft || x > s.GapRight ? Direction.None :
                    x == s.GapLeft || x == s.GapRight ? (y >= s.Low ? all : Direction.None) :
                    all & ~(Direction.Left | Direction.Right);

        // Undo and Remove always stay with a limit of 1. Level 1 has no pressers or drops, so it
        // ends with three entries: Bridge 8, Undo and Remove.
        level.Blocks = new[]
        {
            new BlockGameModel { Type = BlockType.BridgeButton, Limit = s.Beams },
            new BlockGameModel { Type = BlockType.PresserButton, Limit = s.Pressers },
            new BlockGameModel { Type = BlockType.DropBlockButton, Limit = s.Drops },
            new BlockGameModel { Type = BlockType.UndoButton, Limit = 1 },
            new BlockGameModel { Type = BlockType.RemoveButton, Limit = 1 },
        }.Where(b => b.Limit > 0).ToArray();

        var play = Make("Play" + s.Id, prefabs).AddComponent<LevelPlayModel>();
        play.StartTime = 1;
        play.Tractor = tractor;
        play.TractorDensity = s.TractorDensity;
        play.TractorSpeed = s.TractorSpeed;
        play.Trailers = new[] { trailer };
        play.TrailerDensity = s.TrailerDensity;
        // Positions use grid columns for x and the deck height for y. With the defaults the
        // columns are 3, 5, 15 and 18, and StartPos is 2.6 above the deck.
        var deck = P(0, s.Deck).y;
        play.StartPos = new Vector3(P(3, 0).x, deck + 2.6f);
        play.ApproachPos = new Vector3(P(s.GapLeft - 3, 0).x, deck);
        play.CompletePos = new Vector3(P(s.GapRight + 3, 0).x, deck);
        play.EndPos = new Vector3(P(s.Width - 2, 0).x, deck);
        play.Direction = ActorDirection.Right;
        play.BindLength = 1;
        play.BindDamping = 0.5f;
        play.BindFrequency = 4;
        // Each level gets exactly one play model, built under the prefabs root.
        level.PlayModels = new[] { play };
        return level;
    }

    #endregion
}
