/*
 * Shows full-screen interstitial ads on Android by calling the Java ad SDK through Unity's JNI
 * bridge, and can also place a banner over the activity. Start captures the current activity and
 * queues the first load. After that, every SDK call is posted with runOnUiThread, so the
 * Do-prefixed methods run on the Android UI thread rather than on Unity's thread.
 * TryEnableForLevel arms a pending interstitial in the persisted player data, TryShow consumes it,
 * and a successful show records the level. The lock guards those persisted fields because both
 * threads read and write them.
 */
using UnityEngine;
using System;

namespace Assets.Scripts.Common
{
    public class AdSupport : MonoBehaviour
    {
        const int InterstitialRate = 7;

        private AndroidJavaObject activity, interstitial;
        private readonly object lockObject = new object();

        void Start()
        {
            // The activity is assigned only here, so every other method depends on Start having
            // run first.
            AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            activity = activityClass.GetStatic<AndroidJavaObject>("currentActivity");
            LoadInterstitialAndroid();
        }

        public void TryLoad()
        {
            LoadIfNotLoadedAndroid();
        }

        public void TryShow()
        {
            // Only the check is locked, because the UI-thread show callback clears this flag; the
            // show itself is queued after the lock is released.
            lock (lockObject)
            {
                if (!Persistence.Database.Player.ShowInterstitial)
                {
                    return;
                }
            }
            ShowInterstitialAndroid();
        }

        public void TryEnableForLevel(int levelIndex, int levelId)
        {
            // Custom logic to decide whether to show interstitials.
            if (levelIndex % 2 != 0 || levelIndex < 4)
            {
                return;
            }
            // Only even indexes of 4 or more reach this point: 4 and 6 pass, while 2 and 5 return
            // above. Nothing is armed while another interstitial is pending or when this level ID
            // is already recorded, so a pending level is never overwritten.
            lock (lockObject)
            {
                if (Persistence.Database.Player.ShowInterstitial || Persistence.Database.World.MapInterstitials.ContainsKey(levelId))
                {
                    return;
                }
                // The level ID is stored with the flag so the show callback can record which level
                // the ad belonged to.
                Persistence.Database.Player.ShowInterstitial = true;
                Persistence.Database.Player.InterstitialLevelId = levelId;
            }
        }

        void LoadIfNotLoadedAndroid()
        {
            activity.Call("runOnUiThread", new AndroidJavaRunnable(DoLoadIfNotLoadedAndroid));
        }

        /// <summary>
        /// Runs on the UI thread. It creates the ad object if needed and requests a new ad only
        /// when none is ready, so repeated TryLoad calls do not replace an ad that has already
        /// loaded.
        /// </summary>
        void DoLoadIfNotLoadedAndroid()
        {
            DoCreateInterstitialAndroid();
            if (!interstitial.Call<bool>("isLoaded"))
            {
                DoLoadInterstitialAndroid();
            }
        }

        void LoadInterstitialAndroid()
        {
            activity.Call("runOnUiThread", new AndroidJavaRunnable(DoLoadInterstitialAndroid));
        }

        /// <summary>
        /// Builds a request with three test devices and loads it into the shared interstitial. Any
        /// exception from the bridge is logged and the application quits.
        /// </summary>
        void DoLoadInterstitialAndroid()
        {
            try
            {
                DoCreateInterstitialAndroid();

                using (AndroidJavaObject builder = new AndroidJavaObject("com.google.android.gms.ads.AdRequest$Builder"))
                {
                    builder.Call<AndroidJavaObject>("addTestDevice", "TEST_DEVICE_ID_1");
                    builder.Call<AndroidJavaObject>("addTestDevice", "TEST_DEVICE_ID_2");
                    builder.Call<AndroidJavaObject>("addTestDevice", "TEST_DEVICE_ID_3");
                    using (AndroidJavaObject request = builder.Call<AndroidJavaObject>("build"))
                    {
                        interstitial.Call("loadAd", request);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to enable interstitials: " + e);
                Application.Quit();
            }
        }

        /// <summary>
        /// Creates the interstitial at most once and binds it to its ad unit. Both load paths call
        /// this first, so whichever runs first creates it.
        /// </summary>
        void DoCreateInterstitialAndroid()
        {
            if (interstitial != null)
            {
                return;
            }
            interstitial = new AndroidJavaObject("com.google.android.gms.ads.InterstitialAd", activity);
            interstitial.Call("setAdUnitId", "ca-app-pub-XXXXXXXXXXXXXXXX/INTERSTITIAL_AD_UNIT_ID");
        }

        void ShowInterstitialAndroid()
        {
            activity.Call("runOnUiThread", new AndroidJavaRunnable(DoShowInterstitialAndroid));
        }

        /// <summary>
        /// If no ad is ready yet, a load is started and the pending flag stays set, so the next
        /// TryShow tries again.
        /// </summary>
        void DoShowInterstitialAndroid()
        {
            if (!interstitial.Call<bool>("isLoaded"))
            {
                DoLoadInterstitialAndroid();
                return;
            }

            interstitial.Call("show");

            // The flag is cleared and the level recorded together under the lock, so
            // TryEnableForLevel never sees one change without the other.
            lock(lockObject) {
                Persistence.Database.Player.ShowInterstitial = false;
                Persistence.Database.World.MapInterstitials.Add(Persistence.Database.Player.InterstitialLevelId, true);
            }
        }

        void InitializeBannerAndroid()
        {
            activity.Call("runOnUiThread", new AndroidJavaRunnable(DoInitializeBannerAndroid));
        }

        /// <summary>
        /// Adds a full-size vertical LinearLayout with top gravity over the activity's content and
        /// puts a smart-size banner in it, so the banner sits at the top of the screen. The banner
        /// then loads a request with the same test devices.
        /// </summary>
        void DoInitializeBannerAndroid()
        {
            using (AndroidJavaObject layout = new AndroidJavaObject("android.widget.LinearLayout", activity))
            {
                using (AndroidJavaClass linearClass = new AndroidJavaClass("android.widget.LinearLayout"))
                {
                    using (AndroidJavaClass gravity = new AndroidJavaClass("android.view.Gravity"))
                    {
                        using (AndroidJavaClass viewClass = new AndroidJavaClass("android.view.ViewGroup$LayoutParams"))
                        {
                            int top = gravity.GetStatic<int>("TOP");
                            layout.Call("setGravity", top);

                            int vertical = linearClass.GetStatic<int>("VERTICAL");
                            layout.Call("setOrientation", vertical);

                            int matchParent = viewClass.GetStatic<int>("MATCH_PARENT");
                            using (AndroidJavaObject layoutParams = new AndroidJavaObject("android.widget.LinearLayout$LayoutParams", matchParent, matchParent))
                            {
                                activity.Call("addContentView", layout, layoutParams);
                            }

                            using (AndroidJavaObject adView = new AndroidJavaObject("com.google.android.gms.ads.AdView", activity))
                            {
                                using (AndroidJavaClass adSize = new AndroidJavaClass("com.google.android.gms.ads.AdSize"))
                                {
                                    adView.Call("setAdSize", adSize.GetStatic<AndroidJavaObject>("SMART_BANNER"));
                                    adView.Call("setAdUnitId", "ca-app-pub-XXXXXXXXXXXXXXXX/BANNER_AD_UNIT_ID");
                                    layout.Call("addView", adView);
                                    using (var builder = new AndroidJavaObject("com.google.android.gms.ads.AdRequest$Builder"))
                                    {
                                        builder.Call<AndroidJavaObject>("addTestDevice", "TEST_DEVICE_ID_1");
                                        builder.Call<AndroidJavaObject>("addTestDevice", "TEST_DEVICE_ID_2");
                                        builder.Call<AndroidJavaObject>("addTestDevice", "TEST_DEVICE_ID_3");
                                        adView.Call("loadAd", builder.Call<AndroidJavaObject>("build"));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
