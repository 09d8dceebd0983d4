/*
 * Drawable piece of a segment with an optional stress overlay. UpdateStressColor eases the
 * overlay's colour toward a target, or the main sprite's colour when there is no overlay, by the
 * fraction delta on each call.
 */
using Assets.Scripts.Common;
using UnityEngine;

namespace Assets.Scripts.Model {

	public class Segment : MonoBehaviour {

		public tk2dTiledSprite Sprite;
		public tk2dTiledSprite Stress;
		public tk2dSprite LeftAnchor;
		public tk2dSprite RightAnchor;

		[System.NonSerialized]
		[HideInInspector]
		public Transform Transform;
		[System.NonSerialized]
		[HideInInspector]
		public GameObject GameObject;

		[System.NonSerialized]
		private bool hasStress;

		private void Awake() {
			Transform = transform;
			GameObject = gameObject;
			// Read once in Awake, so an overlay assigned later is ignored.
			hasStress = Stress;
		}

		public void UpdateStressColor(float delta, Color color) {
			if (hasStress) {
				Stress.color = Color.Lerp(Stress.color, color, delta);
			} else {
				Sprite.color = Color.Lerp(Sprite.color, color, delta);
			}
		}

	}

}
