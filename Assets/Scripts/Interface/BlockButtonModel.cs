/*
 * Inspector-wired parts of one block button. GameMenuBinding indexes these by BlockType and resets
 * Background to its normal sprite.
 */
using GameModel;
using UnityEngine;

namespace Assets.Scripts.Interface
{
    public class BlockButtonModel : MonoBehaviour
    {
        public BlockType BlockType;

        public GameObject Button;

        public UISprite Background;

        public UILabel Label;
    }
}
