/*
 * Runs physics scenarios inside the test process and steps the shared engine loop by hand through
 * Frames. Load builds a beam pinned between two fixed bodies, rests a weight on its middle and
 * returns the force read from the beam. Report captures what F.Report prints. Each test destroys
 * every id it created because the world outlives the test, and the teardown test uses Report to
 * check that the counts fall to zero.
 */
using System;
using System.IO;
using Assets.Scripts.Box2D;
using Assets.Scripts.Common;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// The physics world is one per process and the engine loop is global, so these run in-process
    /// one at a time.
    /// </summary>
    [Collection("Engine")]
    public class PhysicsTests
    {
        private static readonly int Road = LayerMask.NameToLayer("Road");
        private static readonly int Vehicle = LayerMask.NameToLayer("Vehicle");

        private static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineHost.Step();
            }
        }

        private static string Report()
        {
            // Console.Out is swapped for a StringWriter so the report text can be matched. The
            // finally restores the old writer even if F.Report throws; otherwise all later output
            // would go into this buffer.
            var log = new StringWriter();
            TextWriter old = Console.Out;
            Console.SetOut(log);
            try
            {
                F.Report();
            }
            finally
            {
                Console.SetOut(old);
            }
            return log.ToString();
        }

        /// <summary>
        /// The load on a 6.4 m beam pinned to two fixed anchors as SingleBlock pins it, with a weight
        /// of the given density resting on its middle.
        /// </summary>
        private static float Load(float density)
        {
            // The anchors sit at x 0 and x 6.4. The beam box is centred at (3.2, -0.4) and is 6.4
            // by 0.8, so it spans x 0 to 6.4 and y -0.8 to 0, and its two joints fall exactly at
            // its ends. The 2 by 2 weight is centred at y 1.01, so its bottom is at 0.01, just
            // above the beam's top: it settles onto the middle instead of starting inside it.
            long a1 = F.CreateBody(true, true), a2 = F.CreateBody(true, true);
            F.SetTransform(a2, 6.4f, 0, 0);
            long beam = F.CreateBody();
            F.SetFixtureLayer(F.CreateBoxFixture(beam, 3.2f, -0.4f, 6.4f, 0.8f, 0.8f, 0, 1), Road);
            F.CreateRevoluteJoint(beam, a1, 0, 0, true, 1.5f);
            F.CreateRevoluteJoint(beam, a2, 6.4f, 0, true, 1.5f);
            long weight = F.CreateBody();
            F.SetTransform(weight, 3.2f, 1.01f, 0);
            F.SetFixtureLayer(F.CreateBoxFixture(weight, 0, 0, 2, 2, 0.8f, 0, density), Vehicle);
            F.Enable(true);
            Frames(60);
            // The force is read after 60 steps while F is still enabled. All four ids are then
            // destroyed so that each of the three Load calls in a test starts from the same setup.
            float load = F.GetForce(beam);
            F.Enable(false);
            foreach (long body in new[] { a1, a2, beam, weight })
            {
                F.DestroyBody(body);
            }
            return load;
        }

        [Fact]
        public void BeamUnderGrowingLoadReportsGrowingStress()
        {
            float light = Load(1), medium = Load(10), heavy = Load(100);
            // The densities are 1, 10 and 100. The heavy load must exceed four times the medium
            // one, not merely be larger, and the message prints all three values on failure.
            Assert.True(light < medium && 4 * medium < heavy, light + " " + medium + " " + heavy);
        }

        [Fact]
        public void BodyRestingOnTheDeadlyLayerIsSeen()
        {
            var water = new GameObject("Water");
            water.layer = LayerMask.NameToLayer("Deadly Environment");
            water.transform.position = new Vector3(0, -1, 0);
            var box = water.AddComponent<Box>();
            box.Size = new Vector2(20, 2);
            Frames(1);
            long level = F.CreateBody(true, false);
            box.CreateFixtures(level);
            long beam = F.CreateBody();
            F.SetTransform(beam, 0, 1, 0);
            F.SetFixtureLayer(F.CreateBoxFixture(beam, 0, 0, 6.4f, 0.8f, 0.8f, 0, 1), Road);
            F.Enable(true);
            // The beam starts at y 1, apart from the water, so there is no deadly contact before
            // any step. After 60 steps it must touch the water, while the Ground mask must still
            // find no contact.
            Assert.False(F.CheckCollisions(beam, Constants.LayerDeadlyMask));
            Frames(60);
            Assert.True(F.CheckCollisions(beam, Constants.LayerDeadlyMask));
            Assert.False(F.CheckCollisions(beam, LayerMask.GetMask("Ground")));
            F.Enable(false);
            F.DestroyBody(beam);
            F.DestroyBody(level);
            UnityEngine.Object.DestroyImmediate(water);
        }

        [Fact]
        public void TearingDownInPlayGameStateOrderLeavesNothingAlive()
        {
            long level = F.CreateBody(true, false);
            long anchor = F.CreateBody(true, true), beam = F.CreateBody();
            F.CreateBoxFixture(beam, 3.2f, 0, 6.4f, 0.8f, 0.8f, 0, 1);
            long pin = F.CreateRevoluteJoint(beam, anchor, 0, 0, true, 1.5f);
            long chassis = F.CreateBody(false), trailer = F.CreateBody(false);
            long hitch = F.CreateDistanceJoint(chassis, trailer, Vector3.zero, new Vector3(1, 0), 1, 0.5f, 4);
            long rope = F.CreateRopeJoint(chassis, trailer, Vector3.zero, new Vector3(1, 0), 2);
            F.Enable(true);
            Frames(5);
            // Five bodies (level, anchor, beam, chassis, trailer) and three joints (pin, hitch,
            // rope) must be counted before teardown starts.
            Assert.Contains("5 bodies, 3 joints", Report());
            // Anchors stop first, taking their joints with them; then the blocks unlink; then the
            // level; the vehicles free their bodies before their joints.
            F.DestroyBody(anchor);
            F.DestroyJoint(pin);
            F.DestroyBody(beam);
            F.DestroyBody(level);
            F.DestroyBody(chassis);
            F.DestroyBody(trailer);
            F.DestroyJoint(hitch);
            F.DestroyJoint(rope);
            F.Enable(false);
            Assert.Contains("0 bodies, 0 joints", Report());
        }
    }
}
