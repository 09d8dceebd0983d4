/*
 * Builds the level-select grid at runtime. Fifty buttons are created from ButtonPrefab under
 * ButtonRoot, five to a row, each numbered and linked to the scroll view. Repeat calls to
 * Initialize do nothing, and LevelId on each button is not set here.
 */
using System;
using UnityEngine;
using Assets.Scripts.Common;

namespace Assets.Scripts.Interface
{
    public class SelectLevelMenuBinding : MonoBehaviour
    {
        public GameObject Panel;

        public GameObject ButtonPrefab;

        public string SpriteNormalButton;
        public string SpriteActiveButton;

        public string SpriteLockedIcon;
        public string SpriteUnlockedIcon;
        public string SpriteCompletedIcon;

        public GameObject ButtonRoot;
        public UIScrollView ScrollView;
        public UICenterOnChild CenterOnChild;

        public GameObject ButtonPlay;
        public GameObject ButtonBack;

        [NonSerialized, HideInInspector]
        public SelectLevelButton[] Buttons;

        private bool initialized;

        public void Initialize()
        {
            if (initialized)
            {
                return;
            }

            initialized = true;

            Transform root = ButtonRoot.transform;

            Buttons = new SelectLevelButton[50];

            int row = 0;

            // The outer loop only advances row. i advances as each button is stored, so the 50
            // buttons fill 10 rows of 5.
            for (int i = 0; i < 50; row++)
            {
                for (int j = 0; j < 5 && i < 50; j++)
                {
                    var go = (GameObject) Instantiate(ButtonPrefab);
                    go.transform.parent = root;
                    // Changing the parent keeps the world scale, so the local scale is set back to
                    // one.
                    go.transform.localScale = Vector3.one;
                    // Columns j = 0..4 give x = -264, -132, 0, 132, 264. Row 9 gives y = 74 - 1188
                    // = -1114.
                    go.transform.localPosition = new Vector3(-264 + 132*j, 74 - 132*row, 0);
                    var sb = go.GetComponent<SelectLevelButton>();
                    // Lets a drag that starts on a button scroll the list.
                    sb.DragScrollView.scrollView = ScrollView;
                    // Labels begin at 1, so level 1 reads "01".
                    sb.Label.text = StringPool.GetLevelNumber(i + 1);

                    Buttons[i++] = sb;
                }
            }

            // Recomputes the scroll bounds after the buttons have been added.
            ScrollView.UpdateScrollbars(true);
        }
    }
}
