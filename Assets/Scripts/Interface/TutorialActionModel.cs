/*
 * One step of a tutorial, set up in the Inspector inside TutorialModel.Actions: the object to
 * show, the step type, two grid points and a block type. TweenPosition and Activated hold runtime
 * state only.
 */
using GameModel;
using UnityEngine;
using System;

namespace Assets.Scripts.Interface
{
    [Serializable]
    public class TutorialActionModel
    {
        public GameObject       ActionObject;
        public TutorialActionType Type;
        public TutorialGridPoint ActionGrid1;
        public TutorialGridPoint ActionGrid2;
        public BlockType        LimitBlockType;

        [HideInInspector, NonSerialized]
        public TweenPosition    TweenPosition;
        [HideInInspector, NonSerialized]
        public bool             Activated;
    }
}
