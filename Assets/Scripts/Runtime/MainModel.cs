/*
 * A single persistent component owns the scene's configured assets and builds lookup tables from
 * them. It also holds the current game state and camera state and routes each frame's input and
 * platform callbacks to them. Touch events reach only the camera state. Billing results and pause
 * reach only the game state. At startup the device language is read on the Android UI thread,
 * while the main thread waits on a shared lock for the result.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.Interface;
using Assets.Scripts.Model;
using GameModel;
using UnityEngine;

namespace Assets.Scripts.Runtime
{
    public class MainModel : MonoBehaviour
    {
        /// <summary>
        /// A compile-time constant, so any branch on it is fixed when the code is built.
        /// </summary>
        public const bool IsDebugMode = false;

        public tk2dCamera MainCamera;
        public Camera InterfaceCamera;
        public MenuBinding Menu;
        public BlockInterfaceModel[] Blocks;
        public AnchorInterfaceModel[] Anchors;
        public LevelModel[] Levels;
        public Sounds Sounds;
        public AnimatedSpritePool[] AnimatedSpritePools;
        public GameObject SpriteLevelHint;

        /// <summary>
        /// Not serialized, so it is null until set at runtime; ObserveMoveCameraState and
        /// ObserveScaleCameraState read it as the level whose bounds limit the camera.
        /// </summary>
        [System.NonSerialized]
        [HideInInspector]
        public LevelModel CurrentLevel;

        [System.NonSerialized]
        [HideInInspector]
        public Dictionary<BlockType, BlockInterfaceModel> MapBlocks;

        [System.NonSerialized]
        [HideInInspector]
        public Dictionary<BlockType, AnchorInterfaceModel> MapAnchors;

        [System.NonSerialized]
        [HideInInspector]
        public Dictionary<int, LevelModel> MapLevels;

        /// <summary>
        /// Maps a level Id to its 1-based position in Levels.
        /// </summary>
        [System.NonSerialized]
        [HideInInspector]
        public Dictionary<int, int> MapLevelIndex;

        [System.NonSerialized]
        [HideInInspector]
        public Dictionary<string, AnimatedSpritePool> MapAnimatedSprites;

        [System.NonSerialized]
        [HideInInspector]
        public AdSupport AdSupport;

        [System.NonSerialized]
        [HideInInspector]
        public bool IsQuit;

        [System.NonSerialized]
        private InputController inputController;
        [System.NonSerialized]
        private CameraState cameraState;
        [System.NonSerialized]
        private GameState gameState;

        /// <summary>
        /// Written by the Android UI thread and read by the main thread, only while Constants.Lock
        /// is held.
        /// </summary>
        private string lang;
        
        public static MainModel Instance { get; private set; }

        /// <summary>
        /// A second instance destroys its own game object and returns before touching any shared
        /// state. The first instance stays in place across scene loads.
        /// </summary>
        private void Awake()
        {
            if (Instance != null)
            {
                Debug.LogWarning("Duplicate Main Model");
                Destroy(this.gameObject);
                return;
            }
            // Must run before the loops, because it creates the dictionaries they fill. Add throws
            // on a duplicate block type, anchor type, level Id or pool Id.
            InitInstance();
            foreach (var block in Blocks)
            {
                MapBlocks.Add(block.Type, block);
            }
            foreach(var anchor in Anchors)
            {
                MapAnchors.Add(anchor.Type, anchor);
            }
            var i = 0;
            foreach (var level in Levels)
            {
                // Pre-increment makes indices start at 1: the first level gets 1, the third gets
                // 3.
                MapLevelIndex.Add(level.Id, ++i);
                MapLevels.Add(level.Id, level);
            }
            foreach (var sprite in AnimatedSpritePools)
            {
                // The pool is added to the map straight away and does not wait for its Initialize
                // coroutine to finish.
                StartCoroutine(sprite.Initialize());
                MapAnimatedSprites.Add(sprite.Id, sprite);
            }
            SetupLanguage();
            // This runs only after SetupLanguage returns, which may block until the UI thread
            // reports the locale.
            AdSupport = gameObject.AddComponent<AdSupport>();
        }

        private void InitInstance()
        {
            Application.targetFrameRate = 60;
            Application.runInBackground = true;
            Instance = this;
            DontDestroyOnLoad(gameObject);
            inputController = new InputController(this);
            MapBlocks = new Dictionary<BlockType, BlockInterfaceModel>();
            MapAnchors = new Dictionary<BlockType, AnchorInterfaceModel>();
            MapLevels = new Dictionary<int, LevelModel>();
            MapLevelIndex = new Dictionary<int, int>();
            MapAnimatedSprites = new Dictionary<string, AnimatedSpritePool>();
        }

        private void Start()
        {
            SetCameraState(new IdleCameraState(this));
            SetGameState(new MainMenuGameState(this));
        }

        /// <summary>
        /// Input is processed first, so touch callbacks reach the camera state before either
        /// state's Update in the same frame.
        /// </summary>
        private void Update()
        {
            var deltaTime = Time.deltaTime;
            inputController.ProcessInput();
            if (gameState != null)
                gameState.Update(deltaTime);
            if (cameraState != null)
                cameraState.Update(deltaTime);
        }

        public void SetGameState(GameState state)
        {
            GenericState.SwitchState(ref gameState, state);
        }

        public void SetCameraState(CameraState state)
        {
            GenericState.SwitchState(ref cameraState, state);
        }

        public void OnTouchDown(int touchCount, Vector3 pos, int finger)
        {
            if (cameraState != null)
                cameraState.OnTouchDown(touchCount, pos, finger);
        }

        public void OnTouchMove(int touchCount, Vector3 pos, int finger)
        {
            if (cameraState != null)
                cameraState.OnTouchMove(touchCount, pos, finger);
        }

        public void OnTouchUp(int touchCount, Vector3 pos, int finger)
        {
            if (cameraState != null)
                cameraState.OnTouchUp(touchCount, pos, finger);
        }

        /// <summary>
        /// Camera states such as WaitForFinishCameraState read this to learn whether any finger is
        /// still down.
        /// </summary>
        public int InputTouchCount { get { return inputController.TouchCount; } }
        private void OnApplicationQuit()
        {
            IsQuit = true;
        }

        /// <summary>
        /// Only the transition into pause is forwarded. Resuming is ignored.
        /// </summary>
        private void OnApplicationPause(bool paused)
        {
            if (gameState != null && paused)
                gameState.OnApplicationPause();
        }

        private void SetupLanguage()
        {
            SetupAndroidLanguage();
        }

        private void SetupAndroidLanguage()
        {
            // Posts the locale lookup to the Android UI thread and then blocks this thread until
            // lang is set.
            AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            currentActivity.Call("runOnUiThread",
                    new AndroidJavaRunnable(SetupAndroidLanguageUiThread));
            lock (Constants.Lock)
            {
                // The null check is made under the lock. If the UI thread has already stored lang
                // and pulsed, this thread skips the wait instead of waiting for a pulse that has
                // already happened. Monitor.Wait releases the lock while it waits, so the UI
                // thread can take it.
                if (lang == null)
                    System.Threading.Monitor.Wait(Constants.Lock);
                Debug.Log("Locale: " + lang);
                // Only "ru", "rus" or "Russian" choose Russian. Any other value, including an
                // empty string, falls back to English.
                if(lang == "ru" || lang == "rus" || lang == "Russian")
                    Localization.language = "Russian";
                else
                    Localization.language = "English";
            }
        }

        private void SetupAndroidLanguageUiThread()
        {
            AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject resources = currentActivity.Call<AndroidJavaObject> ("getResources");
            AndroidJavaObject configuration = resources.Call<AndroidJavaObject> ("getConfiguration");
            AndroidJavaObject locale = configuration.Get<AndroidJavaObject> ("locale");
            lock (Constants.Lock)
            {
                // The language is stored and the waiting thread is pulsed inside one lock, so the
                // reader sees lang set once it wakes.
                lang = locale.Call<string>("getLanguage");
                System.Threading.Monitor.Pulse(Constants.Lock);
            }
        }

        /// <summary>
        /// Each billing callback passes its raw result string on to the current game state and is
        /// dropped when no game state is set.
        /// </summary>
        private void OnBillingItemsResult(string result)
        {
            if (gameState != null)
                gameState.OnBillingItemsResult(result);
        }

        private void OnBillingBuyResult(string result)
        {
            if (gameState != null)
                gameState.OnBillingBuyResult(result);
        }

        private void OnBillingConsumeResult(string result)
        {
            if (gameState != null)
                gameState.OnBillingConsumeResult(result);
        }
    }
}
