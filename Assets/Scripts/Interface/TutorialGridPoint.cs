/*
 * A serializable X/Y grid pair that the Inspector edits as part of a tutorial action.
 */
using System;

namespace Assets.Scripts.Interface
{
    [Serializable]
    public class TutorialGridPoint
    {
        public int X;
        public int Y;
    }
}
