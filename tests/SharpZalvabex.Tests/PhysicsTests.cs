/*
 * Runs the physics layer through a GameView. One test has a sphere body and a box collider report
 * contacts to their notify targets, and one drives a PhysicsObject from a rigid body through an
 * offset. A third checks that the world of a view that never added physics creates nothing and
 * never hits. A world is usable only after addPhysics, so World calls it before getPhysics.
 */
using System.Collections.Generic;
using SharpZalvabexGfx;
using SharpZalvabexMath;
using SharpZalvabexPhysics;
using Xunit;

namespace SharpZalvabex.Tests
{
    public class PhysicsTests
    {
        // Declares only the contact methods, so only they are requested from the engine.
        class Probe : PhysicsNotifyTarget
        {
            /// <summary>
            /// Holds one entry per callback, "start", "contact" or "end" plus the partner's ID, in
            /// call order. The assertions compare the whole sequence.
            /// </summary>
            public List<string> log = new List<string>();
            void onStartContact(PhysicsNotifyTarget other, Vector3 position, Vector3 normal) { log.Add("start " + other.getID()); }
            void onContact(PhysicsNotifyTarget other, Vector3 position, Vector3 normal) { log.Add("contact " + other.getID()); }
            void onEndContact(PhysicsNotifyTarget other, Vector3 position, Vector3 normal) { log.Add("end " + other.getID()); }
        }

        /// <summary>
        /// Adds physics to the view and then fetches its world. The last test calls getPhysics
        /// alone to get the inert world.
        /// </summary>
        static PhysicsBase World(GameView view)
        {
            view.addPhysics();
            return view.getPhysics();
        }

        static void Near(Vector3 expected, Vector3 v)
        {
            Assert.Equal(expected.x, v.x, 3);
            Assert.Equal(expected.y, v.y, 3);
            Assert.Equal(expected.z, v.z, 3);
        }

        [Fact]
        public void ContactCallbacksReachTheNotifyTargetsOfOverlappingBodies()
        {
            using (var view = new GameView())
            {
                PhysicsBase world = World(view);
                // With no gravity the ball cannot fall, so only setWorldMatrix moves it into or
                // out of contact.
                world.setGravity(0, 0, 0);
                RigidBody ball = world.createSphereRigidBody(1, 1, false, Matrix4.identity(), 1, 0xFFFF);
                // The box is placed at x 1.5 so that it overlaps the ball at the origin on the
                // first update.
                Collider wall = world.createBoxCollider(1, 1, 1, Matrix4.translate(1.5f, 0, 0), 1, 0xFFFF);
                Probe a = new Probe(), b = new Probe();
                ball.setNotifyTarget(a);
                wall.setNotifyTarget(b);
                Assert.Same(b, wall.getNotifyTarget());
                // The first update gives the start callback and the second gives the continuing
                // contact. Moving the ball up to y 5 then gives the end callback.
                world.update(0.1f);
                world.update(0.1f);
                ball.setWorldMatrix(Matrix4.translate(0, 5, 0));
                world.update(0.1f);
                // Each probe logs the other as its partner, so the two logs mirror each other.
                Assert.Equal(new[] { "start " + b.getID(), "contact " + b.getID(), "end " + b.getID() }, a.log);
                Assert.Equal(new[] { "start " + a.getID(), "contact " + a.getID(), "end " + a.getID() }, b.log);

                // A contact whose partner target is gone is dropped; Dispose may come twice.
                b.Dispose();
                b.Dispose();
                // A disposed target can no longer be found by its ID.
                Assert.Null(PhysicsNotifyTarget.find(b.getID()));
                ball.setWorldMatrix(Matrix4.identity());
                world.update(0.1f);
                // Putting the ball back into overlap adds nothing to a's log, because its partner
                // is disposed, so the count stays at three.
                Assert.Equal(3, a.log.Count);
                a.Dispose();
            }
        }

        [Fact]
        public void ObjectFollowsItsControllingBodyThroughTheInvertedOffset()
        {
            using (var view = new GameView())
            using (var obj = new PhysicsObject())
            {
                PhysicsBase world = World(view);
                RigidBody body = world.createBoxRigidBody(1, 1, 1, 1, true, Matrix4.translate(0, 5, 0), 1, 0xFFFF);
                // The offset is inverted, so a body at y 5 puts the object at 5 - 1 = 4.
                obj.setRigidBody(body, Matrix4.translate(0, 1, 0));
                obj.updateMatrix();
                Near(new Vector3(0, 4, 0), obj.getWorldMatrix().translation());
                // The name passed in does not matter here; the test only checks that the same
                // underlying body comes back.
                Assert.Equal(body.obj, obj.getRigidBody("noname").obj);
                obj.disable();
                Assert.False(obj.isEnableInHierarchy());
            }
        }

        [Fact]
        public void WorldOfAViewWithoutPhysicsIgnoresEveryCall()
        {
            using (var view = new GameView())
            {
                PhysicsBase world = view.getPhysics();
                // Without addPhysics, creating a collider returns null and a ray cast reports no
                // hit.
                Assert.Null(world.createSphereCollider(1, Matrix4.identity(), 1, 0xFFFF));
                Assert.False(world.rayCast(Vector3.zero, new Vector3(0, 0, -1), 0xFFFF, new RayCastHit()));
            }
        }
    }
}
