/*
 * A component that switches itself off in Start, so Unity stops calling its per-frame methods.
 */
using UnityEngine;

namespace Assets.Scripts.Common
{
    public class ScreenshotHelper : MonoBehaviour
    {
        private static int counter;

        private void Start()
        {
            enabled = false;
        }
    }
}
