/*
 * Wheel that creates its circle body at once, with twice its Density, then waits for its chassis.
 * It then attaches through a wheel joint at its own position, optionally motorized with the
 * chassis speed and torque. Between fixed steps, Update extrapolates the drawn pose from the last
 * fixed-step pose and velocity, and FixedUpdate resets that base from the body.
 */
using System.Collections;
using Assets.Scripts.Box2D;
using UnityEngine;
using F = Assets.Scripts.Box2D.F;

namespace Assets.Scripts.Model {

	public class Wheel : Circle {

		public Chasis Chasis;
		public float Damping;
		public float Frequency;
		public bool Motor;

		[System.NonSerialized]
		[HideInInspector]
		public bool IsInitialized;

		[System.NonSerialized]
		private Vector3 linearVelocity;
		[System.NonSerialized]
		private float angularVelocity;
		[System.NonSerialized]
		private float fixedUpdateTime;
		[System.NonSerialized]
		private Vector3 interpPos;
		[System.NonSerialized]
		private Vector3 interpEuler;

		private IEnumerator Start() {
			Body = F.CreateBody();
			var fixture = F.CreateCircleFixture(Body, 0f, 0f, Radius, Friction, 0f, Density * 2f);
			F.SetFixtureLayer(fixture, gameObject.layer);
			F.SetTransform(Body, Transform);

			while (!Chasis.IsInitialized)
				yield return null;

			F.CreateWheelJoint(Body, Chasis.Body, Transform.position.x, Transform.position.y,
				Damping, Frequency, Motor, Chasis.Speed, Chasis.MaxTorque);
			fixedUpdateTime = Time.time;
			interpPos = Transform.position;
			interpEuler = Transform.eulerAngles;
			IsInitialized = true;
		}

		private void OnDestroy() {
			// The body exists from the start routine on, even while the joint still waits.
			if (Body != 0)
				F.DestroyBody(Body);
		}

		private void Update() {
			if (!IsInitialized)
				return;

			// For example, 0.01 s after a fixed step at velocity (2,0), the wheel is drawn 0.02
			// further along x.
			var delta = Time.time - fixedUpdateTime;
			Transform.position = interpPos + linearVelocity * delta;
			Transform.eulerAngles = new Vector3(interpEuler.x, interpEuler.y,
				interpEuler.z + delta * angularVelocity);
		}

		private void FixedUpdate() {
			if (!IsInitialized)
				return;

			fixedUpdateTime = Time.time;
			F.LoadTransform(Body, Transform);
			var speed = F.GetVelocity(Body);
			linearVelocity = new Vector3(speed.x, speed.y);
			// The body reports radians per second, while Euler angles are in degrees.
			angularVelocity = speed.a * Mathf.Rad2Deg;
			interpPos = Transform.position;
			interpEuler = Transform.eulerAngles;
		}

	}

}
