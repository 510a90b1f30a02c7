/*
 * Tests small gameplay helper components: trigger and collision events, a force event, a spawner,
 * a rotator and tweens, an animation selector, the interact prompt, and a dynamic-bone plane
 * collider. Most tests build objects through the SceneTest helpers (Scene, Box, Crate, Wire). They
 * then advance simulated time with Host.Run or Host.Frame and assert on counters, poses or values.
 */
using Example;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Game.Tests
{
    public class HelperTests : SceneTest
    {
        [Fact]
        public void SimpleTriggerEventFiresOnceForThePlayerOrForAnything()
        {
            // Both start as null because they are assigned inside the Scene lambda, and C#
            // requires captured locals to be definitely assigned before they are read afterwards.
            SimpleTriggerEvent playerOnly = null, any = null;
            Scene(() =>
            {
                playerOnly = Box<SimpleTriggerEvent>(new Vector3(0, 1, 2), new Vector3(4, 2, 1));
                any = Box<SimpleTriggerEvent>(new Vector3(4, 1, 0), new Vector3(2, 2, 2));
                (any.triggeredByNonPlayer, any.disableAfter) = (true, false);
                // This crate drops over playerOnly's box, so it checks that a non-player body
                // never fires that event. The second crate drops into any's box.
                Crate(new Vector3(1.5f, 4, 2));
                Crate(new Vector3(4, 4, 0));
            });
            int[] counts = new int[2];
            playerOnly.onTrigger.AddListener(() => counts[0]++);
            any.onTrigger.AddListener(() => counts[1]++);
            Host.Run(1);
            // After one second only the falling crate has entered a box, so only any has counted.
            Assert.Equal(new[] { 0, 1 }, counts);
            // The player walks in, back out and in again. playerOnly's count stays at 1 because
            // the second entry is ignored, which is what "fires once" means here.
            Walk(0, 1, 0.6f);
            Walk(0, -1, 0.8f);
            Walk(0, 1, 0.6f);
            Assert.Equal(new[] { 1, 1 }, counts);
        }

        [Fact]
        public void OnCollideEventFiresOnceForAHardEnoughHit()
        {
            // The event is created here and wired by field name so the test can subscribe after
            // the scene is built.
            var onCollide = new UnityEvent();
            Rigidbody crate = null;
            Scene(() =>
            {
                var collide = (crate = Crate(new Vector3(3, 1, 0))).gameObject.AddComponent<OnCollideEvent>();
                Wire.Set(collide, "minRelativeVelocity", 5f);
                Wire.Set(collide, "onCollide", onCollide);
            });
            int hits = 0;
            onCollide.AddListener(() => hits++);
            // A short drop, then two from higher up.
            foreach (int expected in new[] { 0, 1, 1 })
            {
                // Each pass gives the crate a second to fall and land, then lifts it to y = 3. The
                // first landing, from y = 1, stays under the 5 threshold. The drop from 3 fires
                // it, and the second drop from 3 does not fire again.
                Host.Run(1);
                Assert.Equal(expected, hits);
                crate.position = new Vector3(3, 3, 0);
            }
        }

        [Fact]
        public void ForceEventPushesAndSpinsItsBody()
        {
            var force = Wire.Obj<ForceEvent>("Force Event");
            (force.rb = Wire.Obj<Rigidbody>("Body")).useGravity = false;
            (force.linearForce, force.torque) = (new Vector3(0, 0, 100), new Vector3(0, 50, 0));
            // Gravity is off, so only the applied force and torque change the body. Angular
            // velocity is compared normalized because its size depends on the body's inertia,
            // while its direction should follow the +y torque.
            force.ApplyForce();
            Host.Frame();
            Near(new Vector3(0, 0, 2), force.rb.linearVelocity);
            Near(Vector3.up, force.rb.angularVelocity.normalized);
        }

        [Fact]
        public void SpawnerSpawnsItsObjectInPlaceAndScaled()
        {
            var spawner = Wire.Obj<Spawner>("Spawner");
            spawner.transform.position = new Vector3(1, 2, 3);
            (spawner.transform.rotation, spawner.scale) = (Quaternion.Euler(0, 90, 0), 3);
            spawner.objectToSpawn = Prefab(Wire.Obj("Thing").transform).gameObject;
            // The spawn scale multiplies the prefab's own local scale: (1, 2, 1) times 3 gives the
            // expected (3, 6, 3).
            spawner.objectToSpawn.transform.localScale = new Vector3(1, 2, 1);
            // Spawned.all is a static list, so it is cleared first; otherwise Assert.Single could
            // see objects left from other tests.
            Spawned.all.Clear();
            spawner.Spawn();
            Transform thing = Assert.Single(Spawned.all).transform;
            Near(new Vector3(1, 2, 3), thing.position);
            // A 90° yaw turns the default +z forward onto +x.
            Near(Vector3.right, thing.forward);
            Near(new Vector3(3, 6, 3), thing.localScale);
        }

        [Fact]
        public void RotatorAndTweensTurnAndMoveTheirObject()
        {
            var rotator = Wire.Obj<Rotator>("Rotator");
            Wire.Set(rotator, "axis", Vector3.up);
            Wire.Set(rotator, "speed", 90f);
            // The door hangs in a frame turned a quarter, so its start pose faces +x.
            var frame = Wire.Obj("Frame").transform;
            frame.eulerAngles = new Vector3(0, 90, 0);
            var door = Wire.Obj("Door", frame).transform;
            door.position = new Vector3(2, 0, 2);
            var (turn, slide) = (door.gameObject.AddComponent<TweenRot>(), door.gameObject.AddComponent<TweenedPos>());
            (turn.rotChange, turn.time, slide.posChange, slide.time) = (new Vector3(0, 90, 0), 0.3f, Vector3.up * 2, 0.3f);
            // The door starts facing +x. Adding a 90° yaw over 0.3 s gives a total yaw of 180°, so
            // it ends facing -z. The slide raises it by 2 to (2, 2, 2); the frame only yaws, so up
            // is the same in both spaces.
            turn.Tween();
            slide.Tween();
            Host.Run(1);
            // At 90 degrees per second about up for one second, the rotator turns a quarter from
            // +z to +x.
            Near(Vector3.right, rotator.transform.forward, 0.05f);
            Near(new Vector3(2, 2, 2), door.position);
            Near(Vector3.back, door.forward);
            turn.UnTween();
            slide.UnTween();
            // 0.4 s is longer than the 0.3 s tween time, so both reverse tweens have finished.
            Host.Run(0.4f);
            Near(new Vector3(2, 0, 2), door.position);
            Near(Vector3.right, door.forward);
        }

        [Fact]
        public void DemoAnimationSelectorSetsTheModeOnceAModelIsThere()
        {
            var selector = Wire.Obj<DemoAnimationSelector>("Demo");
            // This call comes before any Animator child exists and must not throw. The next call,
            // with the model in place, is the one that sets Mode.
            selector.SwitchAnimation(2);
            var anim = Wire.Obj<Animator>("Model", selector.transform);
            selector.SwitchAnimation(3);
            Assert.Equal(3, anim.GetInteger("Mode"));
        }

        [Fact]
        public void InteractPromptFollowsItsTargetUntilItIsGone()
        {
            InteractPrompt prompt = GameManager.instance.interactPrompt;
            Transform target = Point("Target", new Vector3(2, 0, 3));
            prompt.Set(target, "Open", 1.5f);
            Assert.Equal("Open", prompt.label.text);
            target.position += Vector3.right;
            Host.Frame();
            Vector3 screen = Camera.main.WorldToScreenPoint(target.position + Vector3.up * 1.5f);
            // The prompt's anchored position is the screen point of the target raised by the given
            // 1.5, measured from the screen centre and divided by the canvas scale factor.
            Vector2 expected = new Vector2(screen.x - Screen.width / 2f, screen.y - Screen.height / 2f) / prompt.canvas.scaleFactor;
            Near(expected, ((RectTransform)prompt.transform).anchoredPosition);
            Object.Destroy(target.gameObject);
            // Once its target is destroyed, the prompt hides itself within a tenth of a second.
            Host.Run(0.1f);
            Assert.False(prompt.gameObject.activeSelf);
        }

        [Fact]
        public void DynamicBonePlaneColliderPutsParticlesBackOnItsSide()
        {
            var plane = Wire.Obj<DynamicBonePlaneCollider>("Plane");
            (plane.transform.position, plane.transform.rotation) = (new Vector3(0, 1, 0), Quaternion.Euler(90, 0, 0));
            // Euler(90, 0, 0) turns the plane's up onto +z, so the plane is z = 0 through (0, 1,
            // 0). Prepare runs after the pose is set and before any Collide call.
            plane.Prepare();
            Vector3 behind = new Vector3(3, 1, -0.5f), ahead = new Vector3(3, 1, 2);
            Assert.True(plane.Collide(ref behind, 0.1f));
            Assert.False(plane.Collide(ref ahead, 0.1f));
            Near(new Vector3(3, 1, 0), behind);
            // With the Inside bound the kept side flips, so the point ahead is now pushed back
            // onto the plane.
            plane.m_Bound = DynamicBoneColliderBase.Bound.Inside;
            Assert.True(plane.Collide(ref ahead, 0.1f));
            Near(new Vector3(3, 1, 0), ahead);
        }
    }
}
