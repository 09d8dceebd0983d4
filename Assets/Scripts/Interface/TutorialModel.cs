/*
 * One tutorial, tied to a LevelId and holding its ordered actions. ActionIndex is runtime-only,
 * and GameMenuBinding sets it back to 0. DisableActions throws if Actions or any ActionObject is
 * unassigned.
 */
using System;
using GameModel;
using UnityEngine;

namespace Assets.Scripts.Interface
{ 
    [Serializable]
    public class TutorialModel
    {
        public TutorialType   Type;
        public bool           LoadHint;
        public int            LevelId;
        public TutorialActionModel[]    Actions;

        [HideInInspector, NonSerialized]
        public int            ActionIndex;

        public void DisableActions()
        {
            for (int i = 0; i < Actions.Length; i++)
            {
                Actions[i].ActionObject.SetActive(false);
            }
        }
    }
}
