/*
 * A value key for a dictionary that groups renderers: two keys are equal when their sorting layer,
 * sorting order and material array, element by element, all match.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Common
{
    /// <summary>
    /// Groups renderers that can share one combined mesh: same materials, sorting layer and
    /// order.
    /// </summary>
    public struct MaterialKey : IEquatable<MaterialKey>
    {
        public readonly Material[] Materials;
        public readonly int SortingLayer;
        public readonly int SortingOrder;

        public MaterialKey(Material[] materials, int sortingLayer, int sortingOrder)
        {
            Materials = materials;
            SortingLayer = sortingLayer;
            SortingOrder = sortingOrder;
        }

        /// <summary>
        /// Materials are compared by reference and in order, so [A, B] and [B, A] make different
        /// keys.
        /// </summary>
        public bool Equals(MaterialKey other)
        {
            if (SortingLayer != other.SortingLayer || SortingOrder != other.SortingOrder ||
                Materials.Length != other.Materials.Length)
            {
                return false;
            }
            for (int i = 0; i < Materials.Length; i++)
            {
                if (Materials[i] != other.Materials[i])
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return obj is MaterialKey && Equals((MaterialKey) obj);
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than ^, so this is (SortingLayer * 397) ^ SortingOrder;
            // each material is then folded in by position, so equal keys always give equal hashes.
            int hash = SortingLayer * 397 ^ SortingOrder;
            foreach (Material material in Materials)
            {
                // A null slot adds 0 to the hash, matching Equals, where two null slots compare
                // equal.
                hash = hash * 31 + (material != null ? material.GetHashCode() : 0);
            }
            return hash;
        }
    }
}
