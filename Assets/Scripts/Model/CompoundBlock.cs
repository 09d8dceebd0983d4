/*
 * CompoundBlock builds a block as a chain of tiled sprite segments between its two grid points,
 * with an optional attachment sprite at the user's end point. UpdateModel must run first, because
 * it sets chainCount and tileSize and creates the segments. WarmSimulation then creates one F body
 * per segment, joins neighbours, adds a rope joint between the first and last body and optionally
 * joins the attachment. FixedUpdate reads the body transforms back each step, tracks stress and
 * moves through Alive, Broken and Destroyed. StopSimulation rebuilds the straight rest layout and
 * clears the body and fixture lists so the next WarmSimulation starts fresh.
 */
using System.Collections.Generic;
using Assets.Scripts.Box2D;
using Assets.Scripts.Common;
using Assets.Scripts.Runtime;
using UnityEngine;

namespace Assets.Scripts.Model {
    public class CompoundBlock : Block {
        public Segment Segment;

        public SegmentAttachment Attachment;

        public float Tile;

        public float Overlap;

        [System.NonSerialized]
        private int defLayer;

        /// <summary>
        /// Per-unit-length sprite dimensions read from the Segment prefab in Awake. UpdateModel
        /// scales x by each segment's width.
        /// </summary>
        [System.NonSerialized]
        private Vector2 dimensions;

        [System.NonSerialized]
        private List<Segment> segments;

        /// <summary>
        /// Instance created from the Attachment prefab by UpdateModel, or null when there is none.
        /// Every runtime check uses this field, not the prefab.
        /// </summary>
        [System.NonSerialized]
        private SegmentAttachment attachment;

        /// <summary>
        /// Handles from F, one per segment and in segment order, so bodies[i] pairs with
        /// segments[i]. Zero is treated as no handle.
        /// </summary>
        [System.NonSerialized]
        private List<long> bodies;

        [System.NonSerialized]
        private long attachmentBody;

        /// <summary>
        /// Segment fixtures come first, in segment order, and the attachment fixture is added last,
        /// so fixtures[i] matches segments[i].
        /// </summary>
        [System.NonSerialized]
        private List<long> fixtures;

        [System.NonSerialized]
        private int chainCount;

        [System.NonSerialized]
        private float tileSize;

        [System.NonSerialized]
        private long ropeJoint;

        /// <summary>
        /// Shared by every CompoundBlock and raised by 5 on each UpdateModel, so later rebuilt
        /// blocks get higher sorting orders.
        /// </summary>
        public static int SortOrderOffset;

        protected override void Awake() {
            base.Awake();
            dimensions = Segment.Sprite.dimensions;
            segments = new List<Segment>();
            bodies = new List<long>();
            fixtures = new List<long>();
            attachmentBody = 0;
        }

        public override void WarmSimulation() {
            // save original properties
            defLayer = gameObject.layer;

            // get block length
            var length = Vector2.Distance(StartPosition, EndPosition);

            // get layer
            var layer = gameObject.layer;

            // create segment physics
            for (var i = 0; i < chainCount; ++i) {
                // One body per segment. Each box starts at the body origin and extends width along
                // the local x axis.
                var body = F.CreateBody(false, false);
                bodies.Add(body);
                F.SetTransform(body, segments[i].Transform);
                // Every tile but the last is widened by Overlap. Example: length 10 and Tile 3
                // give chainCount 4 and tileSize 2.5, so with Overlap 0.2 the widths are 2.7, 2.7,
                // 2.7, 2.5.
                var width = tileSize + (i == chainCount - 1 ? 0 : Overlap);
                var fixture = F.CreateBoxFixture(body,
                    width / 2, 0,
                    width, Size.y,
                    Friction, 0, Density, false);
                F.SetFixtureLayer(fixture, layer);
                fixtures.Add(fixture);
            }

            // create joints
            for (var i = 1; i < chainCount; ++i) {
                // tileSize * i / length equals i / chainCount, so joint i sits at the start of
                // segment i; with 4 segments the first joint is a quarter of the way along.
                var anchor = Vector2.Lerp(StartPosition, EndPosition, tileSize * i / length);
                F.CreateRevoluteJoint(bodies[i - 1], bodies[i], anchor.x, anchor.y, false, 1);
            }

            // create draggable rope
            ropeJoint = F.CreateRopeJoint(bodies[0], bodies[bodies.Count - 1],
                StartPosition,
                EndPosition,
                length);

            // The chain is complete at this point; the rest only runs when UpdateModel created an
            // attachment instance.
            if (!attachment) return;
            attachmentBody = attachment.CreateBody();
            F.SetTransform(attachmentBody, attachment.Transform);
            var fAttachment = attachment.CreateFixture();
            F.SetFixtureLayer(fAttachment, layer);
            fixtures.Add(fAttachment);

            // The attachment hangs from whichever end body lies at the user's end point: the first
            // body if that point is StartPoint, otherwise the last.
            var anchorBody = bodies[UserEndPoint == StartPoint ? 0 : bodies.Count - 1];
            F.CreateRevoluteJoint(attachmentBody, anchorBody, UserEndPosition.x, UserEndPosition.y, false, 0);
        }

        public override void StopSimulation() {
            // Runs before the bodies are destroyed below.
            UnlinkPhysics();

            // get block length
            var length = Vector2.Distance(StartPosition, EndPosition);
            var rotation = transform.rotation;

            // destroy Box2D bodies
            for (var i = 0; i < chainCount; ++i) {
                if (bodies[i] != 0) F.DestroyBody(bodies[i]);
                var segment = segments[i];
                // Uses the same interpolation as UpdateModel, so segments return to their straight
                // rest positions after the simulation moved them.
                segment.Transform.position = Vector2.Lerp(StartPosition, EndPosition, tileSize * i / length);
                segment.Transform.rotation = rotation;
                // Segments hidden by UpdateSegments after touching a deadly layer are shown again
                // here.
                segment.GameObject.SetActive(true);
                segment.Sprite.color = Color.white;
            }

            if (attachment) {
                attachment.GameObject.SetActive(true);
                F.DestroyBody(attachmentBody);
                attachmentBody = 0;
                attachment.Transform.position = UserEndPosition;
                attachment.Transform.rotation = Quaternion.identity;
            }

            // clear lists
            bodies.Clear();
            // The next WarmSimulation appends to these lists, so they must be empty before it
            // runs.
            fixtures.Clear();

            // restore original state
            gameObject.SetActive(true);
            gameObject.layer = defLayer;

            // restore internal state
            blockState = BlockState.None;
            breakTime = 0;
            stress = 0;
            MaxStress = 0;
        }

        /// <summary>
        /// Joins the anchor to the end body that lies on the anchor's point. The joint goes into
        /// the inherited joints list and the anchor's connection count goes up.
        /// </summary>
        public override void JoinAnchor(Anchor anchor) {
            var localAnchor = StartPoint == anchor.Location ? StartPosition : EndPosition;
            joints.Add(F.CreateRevoluteJoint(
                StartPoint == anchor.Location ? bodies[0] : bodies[bodies.Count - 1],
                anchor.Body,
                localAnchor.x, localAnchor.y, false, 1.15f));
            anchors.Add(anchor);
            anchor.ConnectedBlocks++;
        }

        #region Model updates

        public override void UpdateModel() {
            // Destroys the segments and attachment from any earlier build before the new chain is
            // created.
            ClearModel();

            SortOrderOffset += 5;

            var length = Vector2.Distance(StartPosition, EndPosition);
            Size = new Vector2(length, Size.y);
            Center = new Vector2(length / 2, Center.y);

            // Rounding up keeps every tile no longer than Tile. Example: length 7 and Tile 3 give
            // 3 segments of 2.333.
            chainCount = Mathf.CeilToInt(length / Tile);
            // A zero-length block makes chainCount 0, and 0/0 here gives NaN.
            tileSize = length / chainCount;

            // create segments
            var rotation = transform.rotation;
            for (var i = 0; i < chainCount; ++i) {
                var anchor = Vector2.Lerp(StartPosition, EndPosition, tileSize * i / length);
                var anchor2 = Vector2.Lerp(StartPosition, EndPosition,
                    (tileSize * (i + 1) + (i == chainCount - 1 ? 0 : Overlap)) / length);
                var segment = (Segment) Instantiate(Segment, anchor, rotation);
                segment.GameObject.hideFlags = HideFlags.HideInHierarchy;
                segment.Sprite.dimensions = new Vector2(
                    dimensions.x * (tileSize + (i == chainCount - 1 ? 0 : Overlap)),
                    dimensions.y);
                segment.LeftAnchor.transform.position = anchor;
                // Only the first segment shows its left anchor, so each joint point is drawn by
                // one right anchor instead of two.
                segment.LeftAnchor.gameObject.SetActive(i == 0);
                segment.RightAnchor.transform.position = anchor2;
                segment.Sprite.SortingOrder += SortOrderOffset;
                segment.LeftAnchor.SortingOrder += SortOrderOffset;
                segment.RightAnchor.SortingOrder += SortOrderOffset;
                segments.Add(segment);
            }

            // attachment sprite
            if (Attachment)
                attachment = (SegmentAttachment) Instantiate(Attachment, UserEndPosition, Quaternion.identity);
        }

        /// <summary>
        /// Yields three mesh filters per segment, in left, right, sprite order, and then the
        /// attachment sprite's filter when there is one.
        /// </summary>
        public override IEnumerable<MeshFilter> GetMeshFilters() {
            foreach (var s in segments) {
                yield return s.LeftAnchor.GetComponent<MeshFilter>();
                yield return s.RightAnchor.GetComponent<MeshFilter>();
                yield return s.Sprite.GetComponent<MeshFilter>();
            }

            if (attachment) {
                yield return attachment.Sprite.GetComponent<MeshFilter>();
            }
        }

        private void ClearModel() {
            // segments is null until Awake runs, and OnDestroy calls this method too.
            if (segments == null) return;
            for (var i = 0; i < segments.Count; ++i)
                if (segments[i] && segments[i].GameObject) {
                    Destroy(segments[i].GameObject);
                }

            segments.Clear();

            if (attachment && attachment.GameObject) {
                Destroy(attachment.GameObject);
            }

            attachment = null;
        }

        #endregion

        #region Model update and physics sync

        public void FixedUpdate() {
            if (blockState == BlockState.Alive) UpdateAliveBlock(Time.fixedDeltaTime);
            else if (blockState == BlockState.Broken) UpdateBrokenBlock(Time.fixedDeltaTime);
            else if (blockState == BlockState.Destroyed) UpdateDestroyedBlock();
        }

        /// <summary>
        /// Once destroyed, the block only syncs transforms and keeps running deadly-layer checks.
        /// </summary>
        private void UpdateDestroyedBlock() {
            UpdateSegments();
        }

        /// <summary>
        /// breakTime is set to 0.5 s when the block breaks. Until it runs out, segments fade toward
        /// the hard-stress colour; after that, only transforms are synced.
        /// </summary>
        private void UpdateBrokenBlock(float dt) {
            for (var i = 0; i < segments.Count; ++i) F.LoadTransform(bodies[i], segments[i].Transform);
            if (attachmentBody != 0) F.LoadTransform(attachmentBody, attachment.Transform);
            if (breakTime <= 0) return;
            breakTime -= dt;
            for (var i = 0; i < segments.Count; ++i) segments[i].UpdateStressColor(15f * dt, ColorHardStress);
            if (breakTime > 0) return;
            // When the countdown ends, the block and its segment fixtures move to the trash layer.
            // The attachment fixture is the last entry in fixtures, so the loop leaves it alone.
            gameObject.layer = Constants.LayerTrash;
            for (var i = 0; i < segments.Count; ++i) {
                segments[i].Sprite.color = Color.white;
                F.SetFixtureLayer(fixtures[i], Constants.LayerTrash);
            }

            F.DestroyJoint(ropeJoint);
            UnlinkPhysics();
            Sounds.PlaySound(SoundBreak);
        }

        private void UpdateAliveBlock(float dt) {
            // Runs first, because a deadly contact can switch the block to Destroyed, and the rest
            // of the step is then skipped.
            UpdateSegments();
            if (blockState == BlockState.Destroyed) return;

            // Low-pass filter on the rope joint's F reaction force: with a 0.02 s step, stress
            // moves 10% of the way toward the new value.
            stress = Mathf.Lerp(stress, F.GetReactionForce(ropeJoint, dt), 5f * dt);
            MaxStress = Mathf.Max(stress, MaxStress);
            for (var i = 0; i < segments.Count; ++i)
                if (stress < LightStress) {
                    segments[i].UpdateStressColor(2.5f * dt, ColorNormal);
                } else if (stress < HardStress) {
                    segments[i].UpdateStressColor(15f * dt, ColorLightStress);
                } else if (stress < BreakStress) {
                    segments[i].UpdateStressColor(15f * dt, ColorHardStress);
                }

            // At or above BreakStress no colour is updated this step. The block switches to Broken
            // and UpdateBrokenBlock handles it from the next step.
            if (stress >= BreakStress) {
                blockState = BlockState.Broken;
                breakTime = 0.5f;
                ReportFailure();
            }

            if (blockState == BlockState.Alive) UpdateStressSound();
        }

        private void UpdateSegments() {
            for (var i = 0; i < segments.Count; ++i) {
                var body = bodies[i];
                var segment = segments[i];
                F.LoadTransform(body, segment.Transform);

                // Any segment touching a deadly layer is hidden and disabled and the whole block
                // counts as destroyed; the loop keeps going, so one frame can report failure more
                // than once, but the rope joint is destroyed only the first time.
                if (!F.CheckCollisions(body, Constants.LayerDeadlyMask)) continue;
                segments[i].GameObject.SetActive(false);
                F.EnableBody(body, false);
                if (ropeJoint != 0) F.DestroyJoint(ropeJoint);
                ropeJoint = 0;
                blockState = BlockState.Destroyed;
                ReportFailure();
                Sounds.PlaySound(SoundBreak);
            }

            // Attachment contact also destroys the block but, unlike a segment contact, plays no
            // sound and leaves the rope joint in place.
            if (attachmentBody == 0) return;
            F.LoadTransform(attachmentBody, attachment.Transform);
            if (!F.CheckCollisions(attachmentBody, Constants.LayerDeadlyMask)) return;
            attachment.GameObject.SetActive(false);
            F.EnableBody(attachmentBody, false);
            blockState = BlockState.Destroyed;
            ReportFailure();
        }

        private void OnDestroy() {
            ClearModel();

            // While the application quits, the leftover-body checks below are skipped.
            if (MainModel.Instance.IsQuit)
                return;

            // StopSimulation normally zeroes these handles, so any nonzero one left here is logged
            // and destroyed.
            if (attachmentBody != 0) {
                Debug.LogWarning("Compound Block attachment has an active body");
                F.DestroyBody(attachmentBody);
                attachmentBody = 0;
            }

            for (var i = 0; i < bodies.Count; ++i) {
                if (bodies[i] == 0) continue;
                Debug.LogWarning("Compound Block segment has an active body");
                F.DestroyBody(bodies[i]);
                bodies[i] = 0;
            }

            bodies.Clear();
        }

        #endregion
    }
}
