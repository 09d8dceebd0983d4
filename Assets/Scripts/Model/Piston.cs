/*
 * Builds a two-body piston between a chassis and a wheel once both have their physics ready. A
 * cylinder body slides on the chassis through a prismatic joint at ChasisPosition, and a rod body
 * turns on the cylinder there and on the wheel at WheelPosition, both positions local to this
 * transform. After setup, each fixed step copies the rod body onto this transform and the cylinder
 * body onto Cylinder.
 */
using System.Collections;
using Assets.Scripts.Box2D;
using UnityEngine;
using F = Assets.Scripts.Box2D.F;

namespace Assets.Scripts.Model {

	public class Piston : MonoBehaviour {

		public Chasis Chasis;
		public Vector2 ChasisPosition;
		public Wheel Wheel;
		public Vector2 WheelPosition;
		public Transform Cylinder;

		[System.NonSerialized]
		[HideInInspector]
		public bool IsInitialized;

		private long pistonBody;
		private long cylinderBody;
		private Transform t;

		private void Awake() {
			t = base.transform;
		}

		/// <summary>
		/// Start runs as a coroutine and polls once a frame until both the chassis and the wheel
		/// are ready.
		/// </summary>
		private IEnumerator Start() {
			while (!Chasis.IsInitialized || !Wheel.IsInitialized)
				yield return null;

			pistonBody = F.CreateBody();
			// Small frictionless circles of radius 0.1 sit at both ends of the rod body.
			long fixture = F.CreateCircleFixture(pistonBody,
				WheelPosition.x, WheelPosition.y, 0.1f, 0f, 0f, 1f);
			F.SetFixtureLayer(fixture, gameObject.layer);
			fixture = F.CreateCircleFixture(pistonBody,
				ChasisPosition.x, ChasisPosition.y, 0.1f, 0f, 0f, 1f);
			F.SetFixtureLayer(fixture, gameObject.layer);
			F.SetTransform(pistonBody, t);

			cylinderBody = F.CreateBody();
			fixture = F.CreateCircleFixture(cylinderBody, 0f, 0f, 0.1f, 0f, 0f, 1f);
			F.SetFixtureLayer(fixture, gameObject.layer);
			var chasisWorld = t.TransformPoint(ChasisPosition);
			F.SetTransform(cylinderBody, chasisWorld.x, chasisWorld.y, 0f);

			F.CreatePrismaticJoint(Chasis.Body, cylinderBody, chasisWorld.x, chasisWorld.y);
			F.CreateRevoluteJoint(cylinderBody, pistonBody, chasisWorld.x, chasisWorld.y);

			var wheelWorld = t.TransformPoint(WheelPosition);
			F.CreateRevoluteJoint(pistonBody, Wheel.Body, wheelWorld.x, wheelWorld.y);

			IsInitialized = true;
		}

		private void OnDestroy() {
			// The bodies exist only after setup in Start has finished.
			if (!IsInitialized)
				return;

			F.DestroyBody(pistonBody);
			F.DestroyBody(cylinderBody);
		}

		private void FixedUpdate() {
			if (!IsInitialized)
				return;

			F.LoadTransform(pistonBody, t);
			F.LoadTransform(cylinderBody, Cylinder);
		}

	}
}
