/*
 * Caches layer indexes and layer masks, each looked up by name once when the class is first used,
 * plus a shared lock object. The level physics mask is the obstacle mask with the safe layer
 * added. NameToLayer returns -1 for an unknown layer name.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Common
{
    public static class Constants
    {
        public static readonly int LayerTrash = LayerMask.NameToLayer("Trash");

        public static readonly int LayerObstacleMask = LayerMask.GetMask("Ground", "Deadly Environment", "Final Trigger", "Base", "Ban");
        public static readonly int LayerLevelPhysicsMask = Constants.LayerObstacleMask | LayerMask.GetMask("Safe Environment");
        public static readonly int ConstructionMask = LayerMask.GetMask("Ground", "Road", "Construction");
        public static readonly int LayerDeadlyMask = LayerMask.GetMask("Deadly Environment");

        public static readonly int LayerAnchor = LayerMask.NameToLayer("Anchor");
        public static readonly int LayerSafe = LayerMask.NameToLayer("Safe Environment");
        public static readonly int LayerRoad = LayerMask.NameToLayer("Road");

        public static readonly object Lock = new object();
    }
}
