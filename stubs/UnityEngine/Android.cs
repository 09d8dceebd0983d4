// Stands in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaRunnable) and the device
// behind it: the activity's runOnUiThread, the locale (from LANG) and a Google Mobile Ads interstitial.
// Any other class, method or field throws AndroidJavaException.
using System;
using System.Threading;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public sealed class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    public class AndroidJavaObject : IDisposable
    {
        private const string Activity = "com.unity3d.player.UnityPlayerActivity";
        private readonly string className;
        private bool loaded;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            switch (className)
            {
                case "com.google.android.gms.ads.InterstitialAd":
                case "com.google.android.gms.ads.AdRequest$Builder":
                case "com.unity3d.player.UnityPlayer":
                    break;
                default:
                    throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
            }
        }

        private AndroidJavaObject(string className, bool device) { this.className = className; }

        public void Call(string methodName, params object[] args) { Invoke(methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return (T)Invoke(methodName, args); }

        public T Get<T>(string fieldName)
        {
            if (className == "android.content.res.Configuration" && fieldName == "locale")
                return (T)(object)new AndroidJavaObject("java.util.Locale", true);
            throw new AndroidJavaException("java.lang.NoSuchFieldError: " + className + "." + fieldName);
        }

        public T GetStatic<T>(string fieldName)
        {
            if (className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
                return (T)(object)new AndroidJavaObject(Activity, true);
            throw new AndroidJavaException("java.lang.NoSuchFieldError: " + className + "." + fieldName);
        }

        /// <summary>
        /// Frees nothing here; in Unity, Dispose releases the Java object reference.
        /// </summary>
        public void Dispose() { }

        private object Invoke(string method, object[] args)
        {
            switch (className + "." + method)
            {
                case Activity + ".runOnUiThread":
                    RunOnUiThread((AndroidJavaRunnable)args[0]);
                    return null;
                case Activity + ".getResources":
                    return new AndroidJavaObject("android.content.res.Resources", true);
                case "android.content.res.Resources.getConfiguration":
                    return new AndroidJavaObject("android.content.res.Configuration", true);
                case "java.util.Locale.getLanguage":
                    return Language();
                case "com.google.android.gms.ads.AdRequest$Builder.addTestDevice":
                    return this;
                case "com.google.android.gms.ads.AdRequest$Builder.build":
                    return new AndroidJavaObject("com.google.android.gms.ads.AdRequest", true);
                case "com.google.android.gms.ads.InterstitialAd.setAdUnitId":
                    return null;
                case "com.google.android.gms.ads.InterstitialAd.loadAd":
                    // Loaded at once here; the real loadAd fetches in the background, so isLoaded
                    // is false until an ad arrives.
                    loaded = true;
                    return null;
                case "com.google.android.gms.ads.InterstitialAd.isLoaded":
                    return loaded;
                case "com.google.android.gms.ads.InterstitialAd.show":
                    if (loaded) Console.WriteLine("interstitial shown");
                    loaded = false;
                    return null;
                default:
                    throw new AndroidJavaException("java.lang.NoSuchMethodError: " + className + "." + method);
            }
        }

        // Android's UI thread: the runnable runs on a thread of its own, and the call returns once it has run.
        private static void RunOnUiThread(AndroidJavaRunnable runnable)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try { runnable(); }
                catch (Exception e) { error = e; }
            });
            // Android's runOnUiThread called from another thread only posts the runnable and
            // returns; this stub waits and rethrows its exception.
            thread.Start();
            thread.Join();
            if (error != null) throw new AndroidJavaException(error.ToString());
        }

        // The two-letter language of LANG, e.g. "ru_RU.UTF-8" gives "ru"; unset, "C" or "POSIX" give "en".
        private static string Language()
        {
            string lang = Environment.GetEnvironmentVariable("LANG");
            if (string.IsNullOrEmpty(lang) || lang == "C" || lang.StartsWith("C.") || lang == "POSIX") return "en";
            int end = lang.IndexOfAny(new[] { '_', '.', '@' });
            return (end < 0 ? lang : lang.Substring(0, end)).ToLowerInvariant();
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
