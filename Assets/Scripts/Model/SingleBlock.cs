/*
 * Straight block between two grid points, simulated as one box body. WarmSimulation saves its pose
 * and creates the body, and JoinAnchor pins it to anchors. Each fixed step smooths the body's
 * force into a stress value that drives colour, sprite and breaking. StopSimulation removes the
 * body and restores everything that was saved. A block goes from Alive to Broken when stress
 * reaches BreakStress and moves to the trash layer half a second later, or goes to Destroyed when
 * it touches a deadly layer.
 */
using System.Collections.Generic;
using Assets.Scripts.Box2D;
using Assets.Scripts.Common;
using Assets.Scripts.Runtime;
using GameModel;
using UnityEngine;
using F = Assets.Scripts.Box2D.F;

namespace Assets.Scripts.Model {

	public class SingleBlock : Block {

		public tk2dSprite MainSprite;
		public tk2dSprite StressSprite;

		[System.NonSerialized]
		private Vector3 defPosition;
		[System.NonSerialized]
		private Quaternion defRotation;
		[System.NonSerialized]
		private int defLayer;
		[System.NonSerialized]
		private string currentSprite;

		[System.NonSerialized]
		private bool hasStressSprite;
		[System.NonSerialized]
		private bool stressSpriteActive;

		protected override void Awake() {
			base.Awake();
			MainSprite.SetSprite(currentSprite = SpriteNoStress);
			hasStressSprite = StressSprite;
			if (hasStressSprite)
				StressSprite.color = ColorNormal;
		}

		public override void WarmSimulation() {
			// Stress values are cleared so each run starts from zero; the body takes the current
			// transform and layer.
			defPosition = transform.position;
			defRotation = transform.rotation;
			defLayer = gameObject.layer;
			stress = 0f;
			MaxStress = 0f;
			breakTime = 0f;
			if (hasStressSprite)
				StressSprite.gameObject.SetActive(stressSpriteActive = false);

			Body = F.CreateBody();
			F.SetTransform(Body, Transform);
			Fixture = F.CreateBoxFixture(Body, Center.x, Center.y, Size.x, Size.y, Friction, 0f, Density);
			F.SetFixtureLayer(Fixture, defLayer);
		}

		public override void StopSimulation() {
			UnlinkPhysics();
			F.DestroyBody(Body);
			Body = 0;
			gameObject.SetActive(true);
			transform.position = defPosition;
			transform.rotation = defRotation;
			gameObject.layer = defLayer;
			MainSprite.enabled = true;
			MainSprite.SetSprite(currentSprite = SpriteNoStress);
			MainSprite.color = Color.white;
			if (hasStressSprite) {
				StressSprite.color = ColorNormal;
				StressSprite.gameObject.SetActive(stressSpriteActive = false);
			}
			blockState = BlockState.None;
			breakTime = 0f;
			stress = 0f;
			MaxStress = 0f;
		}

		public override void JoinAnchor(Anchor anchor) {
			// The joint goes at whichever end matches the anchor's grid location; any other anchor
			// is joined at EndPosition.
			var pos = StartPoint == anchor.Location ? StartPosition : EndPosition;
			joints.Add(F.CreateRevoluteJoint(Body, anchor.Body, pos.x, pos.y, true, 1.5f));
			anchors.Add(anchor);
			anchor.ConnectedBlocks++;
		}

		public override void UpdateModel() {
			// Sprite length is the grid distance between the end points, so points (0,0) and (3,4)
			// give scale 5. The box uses the world distance instead, with its centre halfway
			// along.
			MainSprite.scale = new Vector3(Vector2.Distance(new Vector2(StartPoint.X, StartPoint.Y),
				new Vector2(EndPoint.X, EndPoint.Y)), 1f, 1f);
			if (hasStressSprite) {
				StressSprite.scale = MainSprite.scale;
				StressSprite.gameObject.SetActive(stressSpriteActive = false);
			}

			var distance = Vector2.Distance(StartPosition, EndPosition);
			Size = new Vector2(distance, Size.y);
			Center = new Vector2(distance / 2f, Center.y);
		}

		public override IEnumerable<MeshFilter> GetMeshFilters() {
			yield return MainSprite.GetComponent<MeshFilter>();
		}

		private void UpdateAliveBlock(float dt) {
			var value = F.GetForce(Body);
			// Smoothed by 5 times dt per step. With a 0.02 step, stress 0 and a force of 100,
			// stress becomes 10.
			stress = Mathf.Lerp(stress, value, 5f * dt);
			MaxStress = Mathf.Max(stress, MaxStress);

			// Below LightStress the colour eases back slowly; the higher bands move three times
			// faster toward their colours.
			if (stress < LightStress) {
				UpdateStressColor(2.5f * dt, ColorNormal);
			} else if (stress < HardStress) {
				UpdateStressColor(15f * dt, ColorLightStress);
			} else if (stress < BreakStress) {
				UpdateStressColor(15f * dt, ColorHardStress);
			} else {
				// Reaching BreakStress fails the level and starts the 0.5 second break countdown.
				blockState = BlockState.Broken;
				breakTime = 0.5f;
				ReportFailure();
			}

			// This check runs even on the step the block broke, so a squished block ends Destroyed
			// instead of Broken.
			if (F.CheckCollisions(Body, Constants.LayerDeadlyMask)) { // Squished
				gameObject.SetActive(false);
				F.EnableBody(Body, false);
				blockState = BlockState.Destroyed;
				UnlinkPhysics();
				ReportFailure();
				Sounds.PlaySound(SoundBreak);
			} else if (blockState == BlockState.Alive) {
				UpdateStressSound();
			}
		}

		private void UpdateBrokenBlock(float dt) {
			if (breakTime <= 0f)
				return;

			breakTime -= dt;
			UpdateStressColor(15f * dt, ColorHardStress);
			// When the countdown ends, the block leaves its joints and moves to the trash layer.
			// Its body keeps running, and FixedUpdate still copies its pose onto the transform.
			if (breakTime <= 0f) {
				gameObject.layer = Constants.LayerTrash;
				F.SetFixtureLayer(Fixture, Constants.LayerTrash);
				MainSprite.color = Color.white;
				if (hasStressSprite)
					StressSprite.color = ColorNormal;
				UnlinkPhysics();
				Sounds.PlaySound(SoundBreak);
			}
		}

		private void UpdateStressColor(float delta, Color color) {
			if (hasStressSprite) {
				StressSprite.color = Color.Lerp(StressSprite.color, color, delta);
			} else {
				MainSprite.color = Color.Lerp(MainSprite.color, color, delta);
			}

			UpdateSprite();
		}

		private void UpdateSprite() {
			string sprite;
			// The main sprite follows peak stress, so it never returns to a lighter look until
			// StopSimulation resets MaxStress.
			if (MaxStress < LightStress) {
				sprite = SpriteNoStress;
			} else if (MaxStress < HardStress) {
				sprite = SpriteLightStress;
			} else {
				sprite = SpriteHardStress;
			}

			if (currentSprite != sprite)
				MainSprite.SetSprite(currentSprite = sprite);

			if (!hasStressSprite)
				return;

			// The overlay instead follows current stress, and its active state changes only when
			// it crosses LightStress.
			if (stressSpriteActive && stress < LightStress) {
				StressSprite.gameObject.SetActive(stressSpriteActive = false);
			} else if (!stressSpriteActive && stress >= LightStress) {
				StressSprite.gameObject.SetActive(stressSpriteActive = true);
			}
		}

		public void FixedUpdate() {
			switch (blockState) {
			case BlockState.Alive:
				UpdateAliveBlock(Time.fixedDeltaTime);
				break;
			case BlockState.Broken:
				UpdateBrokenBlock(Time.fixedDeltaTime);
				break;
			// Blocks in any other state skip the transform copy and stay where they are.
			default:
				return;
			}
			F.LoadTransform(Body, Transform);
		}

		private void OnDestroy() {
			// A nonzero Body here was not cleared by StopSimulation. It is freed with a warning,
			// except while the application is quitting.
			if (Body == 0 || MainModel.Instance.IsQuit)
				return;

			Debug.LogWarning("Single Block has an active body");
			F.DestroyBody(Body);
			Body = 0;
		}

	}

}
