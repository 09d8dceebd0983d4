/*
 * Inspector parts of one level-select button. SelectLevelMenuBinding instantiates it from a prefab
 * and sets Label and DragScrollView.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Interface
{
    public class SelectLevelButton : MonoBehaviour
    {
        public UISprite Icon;

        public UISprite Background;
        
        public UILabel Label;

        public UIDragScrollView DragScrollView;

        public GameObject[] StarSlots;
        public GameObject[] Stars;

        /// <summary>
        /// Assigned only at runtime. It is not serialized, so it is not stored in the prefab.
        /// </summary>
        [NonSerialized, HideInInspector]
        public int LevelId;
    }
}
