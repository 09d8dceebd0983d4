/*
 * Circle attached to a segment, with its own physics settings. CreateBody stores the new body in
 * Body and must come before CreateFixture, which adds a circle of Radius at Position to that body.
 */
using System;
using Assets.Scripts.Box2D;
using UnityEngine;
using F = Assets.Scripts.Box2D.F;

namespace Assets.Scripts.Model {

	public class SegmentAttachment : Circle {

		public tk2dSprite Sprite;
		public float Restitution;
		public float GravityScale;
		public float LinearDamping;
		public float AngularDamping;

		[NonSerialized]
		[HideInInspector]
		public GameObject GameObject;

		protected override void Awake() {
			base.Awake();
			GameObject = gameObject;
		}

		public long CreateBody() {
			return Body = F.CreateBody(false, false,
				LinearDamping, AngularDamping, GravityScale);
		}

		public long CreateFixture() {
			return F.CreateCircleFixture(Body, Position.x, Position.y, Radius,
				Friction, Restitution, Density);
		}

	}

}
