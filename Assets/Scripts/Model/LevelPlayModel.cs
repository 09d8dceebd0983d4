/*
 * Runs one scripted convoy on a level. After a countdown of StartTime seconds in fixed steps, it
 * spawns a tractor and its trailers in a row at StartPos and joins each neighbouring pair with a
 * distance joint. It then tracks the front and rearmost actors against marker x positions along
 * Direction. Finished turns true once the rearmost actor passes CompletePos, and the actors are
 * destroyed once it passes EndPos. The approach sound plays once, when the tractor passes
 * ApproachPos. Actors report failures back through IFailListener, and a failure stops all further
 * checks.
 */
using System.Linq;
using Assets.Scripts.Box2D;
using Assets.Scripts.Common;
using Assets.Scripts.Runtime;
using UnityEngine;
using F = Assets.Scripts.Box2D.F;

namespace Assets.Scripts.Model {
	public class LevelPlayModel : MonoBehaviour, IFailListener {

		public float StartTime;

		public ActorModel Tractor;
		public float TractorDensity;
		public float TractorSpeed;
		public Vector2 TractorImpulse;
		public ActorModel[] Trailers;
		public float TrailerDensity;

		public Vector3 StartPos;
		public Vector3 ApproachPos;
		public Vector3 CompletePos;
		public Vector3 EndPos;
		public ActorDirection Direction;

		public float BindLength;
		public float BindDamping;
		public float BindFrequency;

		[System.NonSerialized]
		[HideInInspector]
		public bool Started;
		[System.NonSerialized]
		[HideInInspector]
		public bool Finished;
		[System.NonSerialized]
		[HideInInspector]
		public bool Failed;

		[System.NonSerialized]
		private ActorModel[] objects;
		[System.NonSerialized]
		private float time;
		[System.NonSerialized]
		private bool actorsDestroyed;

		/// <summary>
		/// Shared by every instance and never reset here. Each initialized actor lowers it by 10,
		/// so every later actor, in this convoy or the next, draws its sprites 10 sorting orders
		/// below the one before.
		/// </summary>
		public static int SortOffset;

		private void Start() {
			// These checks only warn. With a Direction other than Left or Right, PointReached is
			// always false, so the convoy would never finish or be removed.
			if (Direction == ActorDirection.Right && StartPos.x >= EndPos.x)
				Debug.LogWarning("Direction is right, but end is to the left of start");
			else if (Direction == ActorDirection.Left && StartPos.x <= EndPos.x)
				Debug.LogWarning("Direction is left, but end is to the right of start");
			else if (Direction != ActorDirection.Left && Direction != ActorDirection.Right)
				Debug.LogWarning("Invalid play model direction");

			time = StartTime;
		}

		private void FixedUpdate() {
			if (Started)
				UpdateAfterStart();
			else
				UpdateBeforeStart();
		}

		private void UpdateAfterStart() {
			// Failed stops these checks for good but leaves the actors in place; they go only when
			// this component is destroyed.
			if (actorsDestroyed || Failed)
				return;

			// With no trailers, the tractor is both the front and the rearmost actor.
			var rearmost = objects.Last();
			if (!Finished)
				Finished = PointReached(rearmost, CompletePos);

			if (PointReached(rearmost, EndPos))
				DestroyActors();

			var tractor = objects[0];
			if (!tractor.ApproachPositionReached && PointReached(tractor, ApproachPos)) {
				tractor.ApproachPositionReached = true;
				Sounds.PlaySound(tractor.SoundApproach);
			}
		}

		private bool PointReached(ActorModel actor, Vector3 point) {
			// Only x is compared. Moving right, a point counts as reached at or beyond it; moving
			// left, at or before it.
			return Direction == ActorDirection.Right && actor.Transform.position.x >= point.x
				|| Direction == ActorDirection.Left && actor.Transform.position.x <= point.x;
		}

		private void UpdateBeforeStart() {
			// Counts down by the fixed step, so StartTime 1 with a 0.02 step starts on the 50th
			// step.
			time -= Time.fixedDeltaTime;
			if (time > 0)
				return;

			Started = true;
			CreateActors();
			BindActors();
		}

		private void CreateActors() {
			objects = new ActorModel[1 + Trailers.Length];

			var tractor = (ActorModel) Instantiate(Tractor, StartPos, Quaternion.identity);
			tractor.OverrideDensity(TractorDensity);
			tractor.OverrideSpeed(TractorSpeed);
			tractor.OverrideImpulse(TractorImpulse);
			objects[0] = tractor;

			// Each trailer is placed so that the anchor facing the previous actor (front when
			// moving right, back when moving left) lands at that actor's world anchor. With the
			// previous anchor at x -2 and a trailer anchor at local x 1.5, the trailer goes to x
			// -3.5.
			var nextPos = tractor.transform.TransformPoint(objects[0].BackTrailerPosition);
			for (var i = 0; i < Trailers.Length; i++) {
				var trailer = (ActorModel) Instantiate(Trailers[i]);
				trailer.OverrideDensity(TrailerDensity);
				objects[1 + i] = trailer;

				var prevAnchor = Direction == ActorDirection.Left ? trailer.BackTrailerPosition : trailer.FrontTrailerPosition;
				// y and z come from StartPos, so every actor sits on the start line whatever its
				// anchor heights.
				trailer.transform.position = new Vector3(nextPos.x - prevAnchor.x, StartPos.y, StartPos.z);
				nextPos = trailer.transform.TransformPoint(Direction == ActorDirection.Left
					? trailer.FrontTrailerPosition : trailer.BackTrailerPosition);
			}
		}

		private void BindActors() {
			// Every chassis is initialized first, because the joints below are built from each
			// Chasis.Body.
			for (var i = 0; i < objects.Length; i++)
				InitializeActor(objects[i]);

			for (var i = 0; i < objects.Length - 1; i++) {
				var first = objects[i];
				var second = objects[i + 1];
				// The tractor always couples at its back anchor. Trailers couple at the back when
				// moving right and at the front when moving left, matching how CreateActors laid
				// them out.
				var firstAnchor = first.transform.TransformPoint(i == 0 || Direction == ActorDirection.Right
					? first.BackTrailerPosition : first.FrontTrailerPosition);
				var secondAnchor = second.transform.TransformPoint(Direction == ActorDirection.Right
					? second.FrontTrailerPosition : second.BackTrailerPosition);
				// All three settings must be positive; otherwise the joint uses length 0.1,
				// damping 0.5 and frequency 4.
				if (BindFrequency > 0f && BindDamping > 0f && BindLength > 0f) {
					F.CreateDistanceJoint(first.Chasis.Body, second.Chasis.Body, firstAnchor,
						secondAnchor, BindLength, BindDamping, BindFrequency);
				} else { // Fallback settings
					F.CreateDistanceJoint(first.Chasis.Body, second.Chasis.Body, firstAnchor,
						secondAnchor, 0.1f, 0.5f, 4f);
				}
			}
		}

		private void InitializeActor(ActorModel actor) {
			actor.Chasis.Initialize();
			actor.FailListener = this;

			foreach (var sprite in actor.GetComponentsInChildren<tk2dBaseSprite>())
				sprite.SortingOrder += SortOffset;

			if (actor.ParticleSystem && actor.ParticleSystemSortingSprite) {
				actor.ParticleSystem.renderer.sortingLayerID = actor.ParticleSystemSortingSprite.renderer.sortingLayerID;
				// The particles draw one order below the chosen sprite, read after that sprite
				// already got its offset.
				actor.ParticleSystem.renderer.sortingOrder = actor.ParticleSystemSortingSprite.SortingOrder - 1;
			}
			SortOffset -= 10;
		}

		private void OnDestroy() {
			if (Started && !actorsDestroyed)
				DestroyActors();
		}

		private void DestroyActors() {
			// The flag makes removal run once, whether it comes from reaching EndPos or from
			// OnDestroy.
			if (actorsDestroyed)
				return;

			actorsDestroyed = true;
			for (var i = 0; objects != null && i < objects.Length; i++) {
				// Skips actors already destroyed elsewhere.
				if (objects[i] && objects[i].gameObject)
					DestroyImmediate(objects[i].gameObject);
			}
		}

		/// <summary>
		/// The position is not used; any failure just sets Failed.
		/// </summary>
		public void ReportFailure(Vector3 pos) {
			Failed = true;
		}

		public Vector3 GetCameraPosition() {
			// Valid only after the countdown ends, since objects is null before CreateActors.
			return objects[0].Transform.position;
		}

	}

}
