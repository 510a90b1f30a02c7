/*
 * Hazard tests build a small scene for each hazard, drive the player with input and simulated
 * time, and assert on what the hazard did. SceneTest.Scene builds the boot objects, a floor and
 * the player, then runs the test's own build callback so the hazard can be wired to the player.
 * After one frame, the test moves the player through the Move action and advances time through
 * Host. It then checks death, positions, animator states, event counts and feedback play counts.
 * Prefab marks objects with Spawned, whose static list lets tests count and order the clones a
 * hazard creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BigRookGames.Weapons;
using Example;
using LORMEZA;
using MoreMountains.Feedbacks;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Game.Tests
{
    /// <summary>Records every live copy of a prefab that carries it.</summary>
    public class Spawned : MonoBehaviour
    {
        /// <summary>
        /// Static and shared by all tests; only Scene empties it, so counts always start from zero
        /// per scene. Nothing here removes an entry when a clone is destroyed.
        /// </summary>
        public static readonly List<Spawned> all = new List<Spawned>();
        /// <summary>
        /// Game time at Awake; the apple launcher test subtracts neighbouring entries to get the
        /// gaps between launches.
        /// </summary>
        public float time;

        /// <summary>
        /// Awake runs once per instance, so each clone adds itself in creation order.
        /// </summary>
        void Awake() { time = Time.time; all.Add(this); }
    }

    /// <summary>A small scene: the boot objects, a floor (top at y=0) and the player, built then run one frame.</summary>
    public abstract class SceneTest : GameTest
    {
        /// <summary>
        /// Assigned inside the build callback, so it is null until Scene has run; build callbacks
        /// may already use it because the player is built before them.
        /// </summary>
        protected PlayerController player;

        /// <summary>
        /// Order matters: the list is cleared before building so clones from an earlier test cannot
        /// be counted, and build() runs last so it can refer to the player and the floor. The floor
        /// is a 60x60 box one unit tall centred at y=-0.5, so its top is at y=0 where the player
        /// stands.
        /// </summary>
        protected void Scene(Action build)
        {
            Spawned.all.Clear();
            Host.BuildScene("hazard", () =>
            {
                Boot.Build();
                Box<BoxCollider>(new Vector3(0, -0.5f, 0), new Vector3(60, 1, 60), false);
                player = Levels.BuildPlayer(Vector3.zero);
                build();
            });
            // One frame lets the built objects start; the push tree and rolling rock tests rely on
            // this, asserting state set up in that frame right after Scene returns.
            Host.Frame();
        }

        /// <summary>A box collider (a trigger unless told otherwise) carrying a T.</summary>
        protected static T Box<T>(Vector3 position, Vector3 size, bool trigger = true) where T : Component
        {
            // The object is named after T, e.g. "Damager", and always gets a BoxCollider first.
            var box = Wire.Obj<BoxCollider>(typeof(T).Name);
            (box.transform.position, box.size, box.isTrigger) = (position, size, trigger);
            // When T is BoxCollider the collider itself is returned; any other T is added next to
            // it, e.g. Box<Rigidbody> gives a solid box with a rigidbody.
            return box as T ?? box.gameObject.AddComponent<T>();
        }

        protected static Rigidbody Crate(Vector3 position) { return Box<Rigidbody>(position, Vector3.one, false); }

        /// <summary>
        /// A bare transform used as a waypoint, goal, gun point or room anchor.
        /// </summary>
        protected static Transform Point(string name, Vector3 position)
        {
            Transform point = Wire.Obj(name).transform;
            point.position = position;
            return point;
        }

        /// <summary>
        /// Spawned is added before the object becomes a prefab, so every copy made from it carries
        /// Spawned and registers in the list. The same component is returned so it can go straight
        /// into a hazard's prefab field.
        /// </summary>
        protected static T Prefab<T>(T component) where T : Component
        {
            component.gameObject.AddComponent<Spawned>();
            Host.MakePrefab(component.gameObject);
            return component;
        }

        /// <summary>
        /// The value persists until changed, so Move(0, 1) keeps the player walking along +z across
        /// later frames.
        /// </summary>
        protected static void Move(float x, float y) { Action("Move").SetValue(new Vector2(x, y)); }

        /// <summary>
        /// Stops input after the given seconds; the player may still drift while slowing down.
        /// </summary>
        protected static void Walk(float x, float y, float seconds)
        {
            Move(x, y);
            Host.Run(seconds);
            Move(0, 0);
        }

        /// <summary>
        /// Checks layer 0 only.
        /// </summary>
        protected static bool InState(Animator anim, string state) { return anim.GetCurrentAnimatorStateInfo(0).IsName(state); }

        /// <summary>
        /// Passes when the straight-line distance is within the tolerance, 0.01 by default.
        /// </summary>
        protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
        {
            Assert.True(Vector3.Distance(expected, actual) <= tolerance, $"expected {expected}, got {actual}");
        }
    }

    public class HazardTests : SceneTest
    {
        [Fact]
        public void DamagerKillsThePlayerWhoWalksIn()
        {
            Damager damager = null;
            // The 2x2x1 trigger sits at z=2, so walking along +z for a second carries the player
            // into it.
            Scene(() => damager = Box<Damager>(new Vector3(0, 1, 2), new Vector3(2, 2, 1)));
            int hits = 0;
            damager.onDamage.AddListener(() => hits++);
            Walk(0, 1, 1);
            Assert.True(player.dead);
            // One damage event, even though the player stays inside the trigger after dying.
            Assert.Equal(1, hits);
        }

        [Fact]
        public void ProximitySpikeKillsLaunchesAndRises()
        {
            ProximitySpike spike = null;
            Scene(() =>
            {
                spike = Box<ProximitySpike>(new Vector3(0, 1, 2), new Vector3(2, 2, 1));
                (spike.spike, spike.aud) = (Wire.Obj("Spike", spike.transform).transform, spike.gameObject.AddComponent<AudioSource>());
            });
            Move(0, 1);
            // RunUntil returns false if the condition is not met within the given seconds, which
            // fails the assert.
            Assert.True(Host.RunUntil(() => player.dead, 1));
            // One more frame before reading the ragdoll, so the launch velocity applied on death
            // is visible.
            Host.Frame();
            Vector3 launch = player.ragdoll.rigidbodies[0].linearVelocity;
            // Launched up and back along -z, away from the spike ahead at z=2.
            Assert.True(launch.y > 1 && launch.z < 0);
            Host.Run(0.5f);
            // Half a second later the spike child has risen to y=4 above its base at z=2.
            Near(new Vector3(0, 4, 2), spike.spike.position);
        }

        [Fact]
        public void PunchTreeHitsOnlyAfterItsDelayedPunch()
        {
            PunchTree tree = null;
            Scene(() =>
            {
                // The trigger starts disabled, so only the delayed punch can enable a hit.
                tree = Box<PunchTree>(new Vector3(0, 1, 0.5f), new Vector3(2, 2, 2));
                (tree.trigger, tree.anim) = (tree.GetComponent<BoxCollider>(), tree.gameObject.AddComponent<Animator>());
                (tree.trigger.enabled, tree.effect, tree.punchForce) = (false, Wire.Obj("Effect", tree.transform, false), new Vector3(0, 5, 8));
            });
            // With a 0.3 s delay the player is still alive at 0.2 s and must die within the next
            // 0.3 s.
            tree.DoPunchDelayed(0.3f);
            Host.Run(0.2f);
            Assert.False(player.dead);
            Assert.True(Host.RunUntil(() => player.dead, 0.3f));
            Assert.True(InState(tree.anim, "punch") && tree.effect.activeSelf);
            // The head is the second ragdoll body; its velocity should come to within 0.5 of
            // punchForce (0, 5, 8).
            Rigidbody head = player.ragdoll.rigidbodies[1];
            Assert.True(Host.RunUntil(() => head.linearVelocity.z > 0, 0.1f));
            Near(tree.punchForce, head.linearVelocity, 0.5f);
        }

        [Fact]
        public void CowerLoopGroundPunchesFromEachTreeInTurn()
        {
            var trees = new PunchTree[2];
            var effects = new ParticleSystem[2];
            Scene(() =>
            {
                // Fields are set by name: "tree" + (i + 1) gives tree1 and tree2, and likewise ps1
                // and ps2.
                var loop = Wire.Obj<CowerLoop>("Cower Loop");
                for (int i = 0; i < 2; i++)
                {
                    trees[i] = Wire.Obj<PunchTree>("Tree");
                    (trees[i].anim, effects[i]) = (trees[i].gameObject.AddComponent<Animator>(), trees[i].gameObject.AddComponent<ParticleSystem>());
                    Wire.Set(loop, "tree" + (i + 1), trees[i]);
                    Wire.Set(loop, "ps" + (i + 1), effects[i]);
                }
                Wire.Set(loop, "playerAnim", player.anim);
                Wire.Set(loop, "timeBetweenPunches", 0.5f);
                Wire.Set(loop, "aud", loop.gameObject.AddComponent<AudioSource>());
            });
            // Within 0.1 s the player is cowering and hit, and the first tree has ground-punched
            // with its particles played once.
            Host.Run(0.1f);
            Assert.True(player.anim.GetBool("cower") && InState(player.anim, "takeHit") && InState(trees[0].anim, "groundPunch"));
            Assert.Equal((1, 0), (effects[0].playCount, effects[1].playCount));
            // After timeBetweenPunches (0.5 s) the second tree takes its turn and plays its
            // particles once; the first tree's count stays at one.
            Host.Run(0.5f);
            Assert.True(InState(trees[1].anim, "groundPunch"));
            Assert.Equal((1, 1), (effects[0].playCount, effects[1].playCount));
        }

        [Fact]
        public void AxeStumpSwingsOnAClockOnceThePlayerComes()
        {
            AxeStump stump = null;
            Scene(() =>
            {
                // The stump's trigger is at z=2, ahead of the player.
                stump = Box<AxeStump>(new Vector3(0, 1, 2), new Vector3(2, 2, 1));
                (stump.anim, stump.timeBetweenAttacks) = (stump.gameObject.AddComponent<Animator>(), 0.5f);
            });
            Move(0, 1);
            // The activated flag goes up once the player reaches the trigger; the player then
            // stops.
            Assert.True(Host.RunUntil(() => stump.anim.GetBool("activated"), 1));
            Move(0, 0);
            // No swing at 0.4 s, but one within the next 0.2 s, so the first swing waits about
            // timeBetweenAttacks (0.5 s) instead of coming at once.
            Host.Run(0.4f);
            Assert.False(InState(stump.anim, "swing"));
            Assert.True(Host.RunUntil(() => InState(stump.anim, "swing"), 0.2f));
        }

        /// <summary>
        /// A sphere collider with a rigidbody and two feedback children: one played on a hit, one
        /// on reaching the ground.
        /// </summary>
        static RollingTree RollingTree(Vector3 position, Vector3 velocity)
        {
            var tree = Wire.Obj<SphereCollider>("Rolling Tree").gameObject.AddComponent<RollingTree>();
            (tree.transform.position, tree.rb, tree.startVelocity) = (position, tree.gameObject.AddComponent<Rigidbody>(), velocity);
            tree.feedbacks = Wire.Obj<MMF_Player>("Hit Feedbacks", tree.transform);
            tree.groundFeedback = Wire.Obj<MMF_Player>("Ground Feedbacks", tree.transform);
            return tree;
        }

        [Fact]
        public void RollingTreeKillsUntilItSlowsThenFreezes()
        {
            RollingTree faller = null, roller = null, killer = null;
            Scene(() =>
            {
                // Starts 5 units to the side and 3 up, moving sideways, with freezing on and a
                // freeze height of 0.5.
                faller = RollingTree(new Vector3(5, 3, 0), new Vector3(3, 0, 0));
                (faller.freezeAfter, faller.freezeHeight) = (true, 0.5f);
                // Rolls toward the player from z=-6 at 2.5 per second, with a short minimum live
                // time of 0.2 s.
                roller = RollingTree(new Vector3(0, 2, -6), new Vector3(0, 0, 2.5f));
                roller.minLiveTime = 0.2f;
                // Comes from z=15 at 5 per second, with its speed check on all axes and a minimum
                // live time of 5 s.
                killer = RollingTree(new Vector3(0, 0.5f, 15), new Vector3(0, 0, -5));
                (killer.limitSpeedCheckToY, killer.minLiveTime) = (false, 5);
            });
            int landed = 0;
            faller.onCollide.AddListener(() => landed++);
            // The fast tree is the one that kills.
            Assert.True(Host.RunUntil(() => player.dead, 4));
            Assert.True(roller.transform.position.z > -0.8f, "the slowed tree rolled up to the player first");
            // The slowed roller got within reach of the player but played no hit feedback; only
            // the killer played its hit feedback once.
            Assert.Equal((0, 1), (roller.feedbacks.playCount, killer.feedbacks.playCount));
            // The faller collided once, played its ground feedback once and then froze, leaving
            // its rigidbody kinematic.
            Assert.Equal((1, 1), (landed, faller.groundFeedback.playCount));
            Assert.True(faller.rb.isKinematic);
        }

        [Fact]
        public void LinearFlyTreeKillsOnItsWayAndStopsAtTheEnd()
        {
            LinearFlyTree tree = null;
            Scene(() =>
            {
                // Starts at z=5 and moves by totalChange (0, 0, -8) in total.
                tree = Box<LinearFlyTree>(new Vector3(0, 1, 5), Vector3.one, false);
                (tree.feedbacks, tree.totalChange) = (Wire.Obj<MMF_Player>("Feedbacks", tree.transform), new Vector3(0, 0, -8));
            });
            Assert.True(Host.RunUntil(() => player.dead, 1));
            // Exactly one hit feedback for the kill.
            Assert.Equal(1, tree.feedbacks.playCount);
            Host.Run(1);
            // The tree keeps going after the kill and stops exactly at 5 + (-8) = -3 on z.
            Assert.Equal(new Vector3(0, 1, -3), tree.transform.position);
        }

        [Fact]
        public void WaypointFlyFollowsItsSpeedCurveKillsAndRestarts()
        {
            WaypointFly fly = null;
            Scene(() =>
            {
                // Starts 2.09 short of the first waypoint on z; the second waypoint lies 7.91
                // along x, so the whole path is 2.09 + 7.91 = 10 long.
                fly = Box<WaypointFly>(new Vector3(-4, 1, -2.09f), Vector3.one, false);
                fly.waypoints = new[] { Point("Waypoint", new Vector3(-4, 1, 0)), Point("Waypoint", new Vector3(3.91f, 1, 0)) };
                (fly.maxSpeed, fly.speedCurve, fly.resetAfter) = (2, AnimationCurve.Linear(0, 1, 1, 10), true);
                fly.feedbacks = Wire.Obj<MMF_Player>("Feedbacks", fly.transform);
                // Keeps the object active whenever onReset fires, so the final frame can see it
                // move again.
                fly.onReset.AddListener(() => fly.gameObject.SetActive(true));
            });
            // The path (10 long) runs along +z then +x; the first waypoint falls within a step.
            float Covered() => fly.transform.position.z + 2.09f + fly.transform.position.x + 4;
            // Covered() is 0 at the start and 10 at the last waypoint.
            float before = Covered();
            for (int frames = 0; frames < 100; frames++)
            {
                Host.Frame();
                float after = Covered();
                // Zero distance means the fly reset to its start, so the run is over.
                if (after == 0) break;
                // Each frame's step must equal curve(covered / 10) * maxSpeed * 0.02, which means
                // 0.02 s frames. At the start that is 1 * 2 * 0.02 = 0.04; at the halfway point,
                // curve(0.5) = 5.5 gives 0.22.
                Assert.True(Math.Abs(fly.speedCurve.Evaluate(before / 10) * 2 * 0.02f - (after - before)) < 1e-5f, $"step at {before}");
                before = after;
            }
            Assert.True(player.dead);
            Assert.Equal(1, fly.feedbacks.playCount);
            // After the reset the fly is exactly back at its start.
            Assert.Equal(new Vector3(-4, 1, -2.09f), fly.transform.position);
            Host.Frame();
            // One more frame and it has started along the path again.
            Assert.True(fly.transform.position.z > -2.09f);
        }

        [Fact]
        public void PeakFallZoneKillsWithoutRespawnAndTakesTheCamera()
        {
            PeakFallZone zone = null;
            Scene(() =>
            {
                zone = Box<PeakFallZone>(new Vector3(0, 1, 2), new Vector3(4, 2, 1));
                zone.cam = Wire.Obj<CinemachineCamera>("Fall Camera");
                zone.cam.Priority = new PrioritySettings { Value = 10 };
                // The zone's Fall only runs through this trigger relay.
                zone.gameObject.AddComponent<SimpleTriggerEvent>().onTrigger.AddListener(zone.Fall);
            });
            Move(0, 1);
            Assert.True(Host.RunUntil(() => player.dead, 1));
            // The zone's camera, given priority 10, has become the live camera.
            Assert.Same(zone.cam, GameManager.instance.cineBrain.ActiveVirtualCamera);
            Host.Run(3);
            // Unity's overloaded equality makes a destroyed object compare equal to null, so this
            // shows the player object is still there 3 s later.
            Assert.True(player != null);
        }

        [Fact]
        public void GunTreeShootsThePlayerItSees()
        {
            GunTree tree = null;
            Scene(() =>
            {
                // The trigger covers z=1..5, and the gun point at z=5 is turned 180 degrees to
                // face back along -z toward the player.
                tree = Box<GunTree>(new Vector3(0, 1, 3), new Vector3(2, 2, 4));
                (tree.anim, tree.lr) = (tree.gameObject.AddComponent<Animator>(), tree.gameObject.AddComponent<LineRenderer>());
                (tree.gunpoint, tree.layermask) = (Point("Gunpoint", new Vector3(0, 1, 5)), LayerMask.GetMask("Default"));
                (tree.lr.enabled, tree.gunpoint.rotation) = (false, Quaternion.Euler(0, 180, 0));
                tree.feedbacks = Wire.Obj<MMF_Player>("Feedbacks", tree.transform);
            });
            Move(0, 1);
            // The shoot state starts once the player walks in; the player then stands still and
            // must die within 0.4 s.
            Assert.True(Host.RunUntil(() => InState(tree.anim, "shoot"), 1));
            Move(0, 0);
            Assert.True(Host.RunUntil(() => player.dead, 0.4f));
            Assert.True(tree.lr.enabled);
            // The laser's end point lands on the player at about chest height, on the side facing
            // the gun, within 0.3.
            Near(player.transform.position + new Vector3(0, 1, 0.3f), tree.lr.GetPosition(1), 0.3f);
        }

        /// <summary>
        /// One trigger sphere, raised 1 unit and given the requested radius, serves as both the hit
        /// and the damage collider.
        /// </summary>
        static MurderTree MurderTree(Vector3 position, float radius)
        {
            var tree = Wire.Obj<SphereCollider>("Murder Tree").gameObject.AddComponent<MurderTree>();
            (tree.transform.position, tree.hitCollider, tree.anim) = (position, tree.GetComponent<SphereCollider>(), tree.gameObject.AddComponent<Animator>());
            (tree.hitCollider.isTrigger, tree.hitCollider.center, tree.hitCollider.radius) = (true, new Vector3(0, 1, 0), radius);
            tree.damageCollider = tree.hitCollider;
            return tree;
        }

        [Fact]
        public void MurderTreeIsMovedUpToThePlayerAndSlams()
        {
            MurderTree tree = null;
            Scene(() =>
            {
                // The tree starts 6 units ahead; the mover's 12x12 zone already contains the
                // player, so the idle wait of 0.2 s starts at once.
                tree = MurderTree(new Vector3(0, 0, 6), 1.2f);
                var mover = Box<TreeMover>(new Vector3(0, 1, 0), new Vector3(12, 2, 12));
                Wire.Set(mover, "tree", tree);
                (mover.idleTime, mover.moveTime) = (0.2f, 0.3f);
            });
            int hits = 0;
            tree.onHit.AddListener(() => hits++);
            Assert.True(Host.RunUntil(() => player.dead, 1));
            // The slam hits exactly once.
            Assert.Equal(1, hits);
            Host.Run(0.3f);
            // The tree comes to rest one unit in front of the player, turned so that its right
            // axis points back along -z.
            Near(new Vector3(0, 0, 1), tree.transform.position);
            Near(Vector3.back, tree.transform.right);
        }

        [Fact]
        public void TreeMoverMovesOnceAnIdleWaitAfterThePlayerComesBack()
        {
            MurderTree tree = null;
            Scene(() =>
            {
                // The mover's zone is only 2x2 around the player, with a 1.2 s idle wait and
                // distAway 5.
                tree = MurderTree(new Vector3(0, 0, 8), 1);
                var mover = Box<TreeMover>(new Vector3(0, 1, 0), new Vector3(2, 2, 2));
                Wire.Set(mover, "tree", tree);
                (mover.idleTime, mover.moveTime, mover.distAway) = (1.2f, 0.1f, 5);
            });
            // Out and back in during the idle wait: only the second wait ends in a move.
            Walk(1, 0, 0.4f);
            // Back in after 0.8 s. If the first wait had kept running, 0.4 + 0.4 + 0.6 = 1.4 s
            // would exceed the 1.2 s wait before the next check.
            Walk(-1, 0, 0.4f);
            Host.Run(0.6f);
            // About 1.0 s after coming back, the tree has not moved.
            Near(new Vector3(0, 0, 8), tree.transform.position);
            Host.Run(0.6f);
            // By about 1.6 s after coming back, the wait has ended and the tree has come closer
            // than z=6.
            Assert.True(tree.transform.position.z < 6);
        }

        [Fact]
        public void MurderTreeStartsNoSecondAttackWhileOneRuns()
        {
            MurderTree tree = null;
            Scene(() =>
            {
                tree = MurderTree(new Vector3(0, 0, 3), 1);
                (tree.slamTime, tree.cooldown) = (0.6f, 1.5f);
            });
            Move(0, 1);
            // The attack begins when the walking player reaches the tree's sphere.
            Assert.True(Host.RunUntil(() => InState(tree.anim, "attack"), 1));
            // Out before the slam, and back in while it cools down.
            Walk(0, -1, 0.5f);
            // The player steps out for 0.5 s, before the slam, then returns during the cooldown
            // and stays; surviving the next 2 s shows no second attack started.
            Walk(0, 1, 0.6f);
            Host.Run(2);
            Assert.False(player.dead);
        }

        [Fact]
        public void BazookaTreeRisesAimsFiresAndSinks()
        {
            GunfireController bazooka = null;
            Transform reveal = null;
            Scene(() =>
            {
                // The reveal marker is a child placed 2 up and 1 forward at double scale, as the
                // target the bazooka rises to.
                var tree = Box<BazookaTree>(new Vector3(0, 1, 3), new Vector3(2, 2, 2));
                (bazooka, reveal) = (tree.bazooka = Wire.Obj<GunfireController>("Bazooka", tree.transform), tree.revealPos = Wire.Obj("Reveal", tree.transform).transform);
                (reveal.localPosition, reveal.localScale) = (new Vector3(0, 2, 1), Vector3.one * 2);
            });
            Move(0, 1);
            // A growing bazooka scale shows it has begun moving toward the reveal marker.
            Assert.True(Host.RunUntil(() => bazooka.transform.localScale.x > 1, 1));
            Move(0, 0);
            Assert.True(Host.RunUntil(() => bazooka.shotsFired == 1, 1));
            // The shot aims from the bazooka to one unit above the player's feet, within 0.05 on
            // the normalised direction.
            Near((player.transform.position + Vector3.up - bazooka.transform.position).normalized, bazooka.lastShotDirection, 0.05f);
            Host.Run(1.5f);
            // The bazooka sinks back to the tree's own position and fires no second shot.
            Near(new Vector3(0, 1, 3), bazooka.transform.position);
            Assert.Equal(1, bazooka.shotsFired);
        }

        [Fact]
        public void AppleLauncherThrowsApplesEverFasterThenTheBrick()
        {
            Scene(() =>
            {
                // Set 2 up and 10 ahead; fields are set by name, with a 0.2 s gap between launches
                // and a 0.6 reduction factor.
                var launcher = Wire.Obj<AppleLauncher>("Apple Launcher");
                launcher.transform.position = new Vector3(0, 2, 10);
                Wire.Set(launcher, "timeBetweenLaunches", 0.2f);
                Wire.Set(launcher, "timeReduction", 0.6f);
                Wire.Set(launcher, "apple", Prefab(Wire.Obj<Rigidbody>("Apple")));
                Wire.Set(launcher, "brick", Prefab(Wire.Obj<Rigidbody>("Brick")));
            });
            // Four clones within a second.
            Assert.True(Host.RunUntil(() => Spawned.all.Count == 4, 1));
            // The fourth clone, the brick, flies at speed 20 along (0, 0.5, -10): mostly toward
            // the player, slightly upward.
            Near(new Vector3(0, 0.5f, -10).normalized * 20, Spawned.all[3].GetComponent<Rigidbody>().linearVelocity, 0.5f);
            Host.Run(0.5f);
            // Clone names use Unity's "(Clone)" suffix; three apples then the brick, and nothing
            // more half a second later.
            Assert.Equal(new[] { "Apple(Clone)", "Apple(Clone)", "Apple(Clone)", "Brick(Clone)" }, Spawned.all.Select(s => s.name));
            float[] gaps = Enumerable.Range(1, 3).Select(i => Spawned.all[i].time - Spawned.all[i - 1].time).ToArray();
            // Each gap between launches is shorter than the one before.
            Assert.True(gaps[0] > gaps[1] && gaps[1] > gaps[2], string.Join(", ", gaps));
        }

        [Fact]
        public void BurningGrassSpreadsToGrassInReach()
        {
            var grass = new BurnableGrass[4];
            Scene(() =>
            {
                // Centres sit 1.5, 1.5 and 3 apart; with spreadDistance 1.2, the fire is expected
                // to reach the first three patches and stop before the last.
                float[] xs = { 5, 6.5f, 8, 11 };
                // One fire prefab is shared by all patches, so each clone in Spawned marks one
                // patch catching fire.
                GameObject fire = Prefab(Wire.Obj("Fire").transform).gameObject;
                for (int i = 0; i < 4; i++)
                {
                    grass[i] = Box<BurnableGrass>(new Vector3(xs[i], 0.1f, 0), new Vector3(1, 0.2f, 1));
                    (grass[i].fire, grass[i].spreadTime, grass[i].spreadDistance) = (fire, 0.5f, 1.2f);
                }
            });
            grass[0].Burn();
            // 1.6 s allows two hops of spreadTime (0.5 s) with time to spare.
            Host.Run(1.6f);
            Assert.Equal(new[] { true, true, true, false }, grass.Select(g => g.burning));
            // The fire clones sit at the burning patches, in the order the patches caught.
            Assert.Equal(grass.Take(3).Select(g => g.transform.position), Spawned.all.Select(s => s.transform.position));
        }

        /// <summary>
        /// Roots are placed on Ignore Raycast while growing against Default, so a root's own
        /// collider is not in its growth mask.
        /// </summary>
        static ProcRoots Root(string name, Vector3 position, int iterations)
        {
            var root = Wire.Obj<MeshFilter>(name).gameObject.AddComponent<ProcRoots>();
            (root.transform.position, root.gameObject.layer) = (position, LayerMask.NameToLayer("Ignore Raycast"));
            (root.growthLayerMask, root.iterationTime, root.maxIterations) = (LayerMask.GetMask("Default"), 0.1f, iterations);
            return root;
        }

        /// <summary>
        /// Reads the shared mesh's vertex count.
        /// </summary>
        static int Vertices(Component root) { return root.GetComponent<MeshFilter>().sharedMesh.vertices.Length; }

        [Fact]
        public void ProcRootsGrowNodeByNodeAndBranch()
        {
            ProcRoots root = null;
            Scene(() =>
            {
                root = Root("Root", new Vector3(5, 1, 5), 8);
                (root.chanceOfSubRoot, root.subRootPrefab) = (1, Prefab(Root("Sub Root", Vector3.zero, 0)));
            });
            // A ring of 8 vertices per segment and one at the tip.
            Assert.Equal(8 + 1, Vertices(root));
            // The collider uses the same mesh instance as the filter.
            Assert.Same(root.GetComponent<MeshFilter>().sharedMesh, root.GetComponent<MeshCollider>().sharedMesh);
            Host.Run(0.1f);
            // One iteration (0.1 s) later there are two segments, giving 17 vertices.
            Assert.Equal(2 * 8 + 1, Vertices(root));
            Host.Run(1.5f);
            // By maxIterations (8), there are 8 * 8 + 1 = 65.
            Assert.Equal(8 * 8 + 1, Vertices(root));
            Assert.Equal(3, Spawned.all.Count);
            foreach (ProcRoots sub in Spawned.all.Select(s => s.GetComponent<ProcRoots>()))
                Assert.Equal((4, 0.05f, 4 * 8 + 1), (sub.maxIterations, sub.radius, Vertices(sub)));
        }

        [Fact]
        public void ProcRootsGrowAlikeFromOneSeedInChallengeMode()
        {
            // Set on the active save before the scene is built.
            PlayerData.activeFile.kaizo = true;
            ProcRoots a = null, b = null;
            Scene(() =>
            {
                (a, b) = (Root("Root", new Vector3(5, 1, 5), 6), Root("Root", new Vector3(8, 1, 5), 6));
                (a.maxTurn, b.maxTurn, a.chanceOfSubRoot, b.chanceOfSubRoot) = (40, 40, 0, 0);
            });
            Host.Run(1);
            // Identical vertex arrays, so both roots turned the same way at each step.
            Assert.Equal(a.GetComponent<MeshFilter>().sharedMesh.vertices, b.GetComponent<MeshFilter>().sharedMesh.vertices);
        }

        // Pushers and followers

        [Fact]
        public void PushTreePushesThePlayerOutThenGoesHome()
        {
            PushTree tree = null;
            Scene(() =>
            {
                // The zone covers the player; the heavy tree body floats at x=4 with its goal at
                // x=-4.
                tree = Box<PushTree>(new Vector3(0, 1, 0), new Vector3(4, 2, 4));
                (tree.rb, tree.moveGoal) = (Wire.Obj<Rigidbody>("Push Tree"), Point("Goal", new Vector3(-4, 1, 0)));
                (tree.rb.position, tree.rb.useGravity, tree.rb.mass) = (new Vector3(4, 1, 0), false, 100);
                tree.pushCollider = tree.rb.gameObject.AddComponent<BoxCollider>();
                // Disabled during build so that its being enabled after the first frame proves the
                // push has started.
                tree.pushCollider.enabled = false;
            });
            Assert.True(tree.pushCollider.enabled);
            Assert.True(Host.RunUntil(() => !tree.pushCollider.enabled, 2));
            // The player has been shoved past x=-2 by the time the push collider switches off.
            Assert.True(player.transform.position.x < -2);
            // The tree then returns to within 0.2 of its start at x=4.
            Assert.True(Host.RunUntil(() => Vector3.Distance(tree.rb.position, new Vector3(4, 1, 0)) <= 0.2f, 2));
        }

        [Fact]
        public void TreeMoverFollowChasesThePlayerUntilDead()
        {
            TreeMoverFollow follow = null;
            Scene(() =>
            {
                var tree = Wire.Obj<Rigidbody>("Follow Tree");
                (tree.position, tree.useGravity) = (new Vector3(4, 0, 0), false);
                // The damager becomes a child of the tree body while keeping its world position,
                // so it moves with the tree and kills on contact.
                Box<Damager>(new Vector3(4, 1, 0), new Vector3(1, 2, 1)).transform.SetParent(tree.transform, true);
                follow = Box<TreeMoverFollow>(new Vector3(0, 1, 0), new Vector3(12, 2, 12));
                (follow.tree, follow.speedCurve, follow.maxSpeed, follow.timeToMaxSpeed) = (tree, AnimationCurve.Linear(0, 0, 1, 1), 4, 1);
            });
            Host.Run(0.5f);
            // At 0.5 s: curve(0.5) * 4 = 2 per second along -x, toward the player.
            Assert.InRange(follow.tree.linearVelocity.x, -2.2f, -1.8f);
            Assert.True(Host.RunUntil(() => player.dead, 2));
            // On reaching the player the tree faces with its right axis along -x.
            Near(Vector3.left, follow.tree.transform.right, 0.05f);
            Host.Frame();
            // The frame after the kill, the tree is stopped.
            Assert.Equal(Vector3.zero, follow.tree.linearVelocity);
        }

        [Fact]
        public void SneakTreeFollowsWhileUnseenAndHidesWhenSeen()
        {
            SneakTree tree = null;
            UnityEvent onFollow = new UnityEvent(), onHide = new UnityEvent();
            Scene(() =>
            {
                tree = Wire.Obj<SneakTree>("Sneak Tree");
                tree.transform.position = new Vector3(-5, 0, 0);
                Wire.Set(tree, "speedCurve", AnimationCurve.Constant(0, 1, 1));
                Wire.Set(tree, "maxSpeed", 2f);
                // Hide spots at x=-6, -2 and 2; following runs from x=-5 to x=5.
                Wire.Set(tree, "hideSpots", new[] { -6f, -2f, 2f }.Select(x => Point("Spot", new Vector3(x, 0, 0))).ToArray());
                Wire.Set(tree, "followStart", Point("Follow Start", new Vector3(-5, 0, 0)));
                Wire.Set(tree, "followEnd", Point("Follow End", new Vector3(5, 0, 0)));
                Wire.Set(tree, "OnFollow", onFollow);
                Wire.Set(tree, "OnHide", onHide);
            });
            int follows = 0, hides = 0;
            onFollow.AddListener(() => follows++);
            onHide.AddListener(() => hides++);
            tree.StartFollowing();
            Host.Run(1);
            Assert.Equal(1, follows);
            // One second at 1 * 2 per second takes the tree from x=-5 to about x=-3.
            Assert.InRange(tree.transform.position.x, -3.1f, -2.9f);
            // Walking along -x turns the player toward the tree.
            Walk(-1, 0, 0.1f);
            Assert.Equal(1, hides);
            Host.Run(0.3f);
            // Within 0.3 s the tree sits exactly on the hide spot at x=-2.
            Assert.Equal(new Vector3(-2, 0, 0), tree.transform.position);
        }

        [Fact]
        public void TreesLookAtFollowAndRollAtThePlayer()
        {
            Transform looker = null, follower = null;
            BallTree ball = null;
            Scene(() =>
            {
                (looker = Wire.Obj<TreeLookAt>("Look Tree").transform).position = new Vector3(3, 5, 3);
                var follow = Wire.Obj<SimpleFollow>("Follower");
                (follower = follow.transform).position = new Vector3(5, 3, 0);
                (follow.target, follow.speed) = (player.transform, 2);
                ball = Wire.Obj<SphereCollider>("Ball Tree").gameObject.AddComponent<BallTree>();
                (ball.transform.position, ball.rb) = (new Vector3(-8, 0.5f, 0), ball.gameObject.AddComponent<Rigidbody>());
                // Kinematic, so the ball stays in place until StartRolling.
                ball.rb.isKinematic = true;
            });
            Host.Run(1);
            // At speed 2 for one second, the follower moves from x=5 to x=3 at the same height.
            Near(new Vector3(3, 3, 0), follower.position, 0.05f);
            Assert.Equal(new Vector3(-8, 0.5f, 0), ball.transform.position);
            ball.StartRolling();
            Walk(1, -1, 0.5f);
            Host.Frame();
            Vector3 toPlayer = player.transform.position - looker.position;
            // The look tree turns only about the vertical axis: its forward matches the flattened
            // direction to the player.
            Near(new Vector3(toPlayer.x, 0, toPlayer.z).normalized, looker.forward);
            // The ball rolls toward the player along +x at more than 5 per second.
            Assert.True(ball.rb.linearVelocity.x > 5);
        }

        [Fact]
        public void StickerbushSticksToALimbAndHalvesSpeed()
        {
            Stickerbush bush = null;
            Scene(() =>
            {
                bush = Box<Stickerbush>(new Vector3(0, 1, 2), Vector3.one);
                // Attach is reached only through this trigger relay.
                bush.gameObject.AddComponent<SimpleTriggerEvent>().onTrigger.AddListener(bush.Attach);
            });
            Move(0, 1);
            Assert.True(Host.RunUntil(() => player.speedMult == 0.5f, 1));
            Host.Run(0.3f);
            // Once attached, the bush is parented to one of the ragdoll bodies and kept within
            // 0.35 of it.
            Assert.Contains(bush.transform.parent, player.ragdoll.rigidbodies.Select(r => r.transform));
            Assert.InRange(bush.transform.localPosition.magnitude, 0, 0.35f);
            Vector3 velocity = player.rb.linearVelocity;
            // Horizontal walking speed is 3, compared to one decimal place.
            Assert.Equal(3, new Vector3(velocity.x, 0, velocity.z).magnitude, 1);
        }

        [Fact]
        public void RollingRockRaisesHandsWhileFacedAndInRange()
        {
            Rigidbody rock = null;
            Scene(() =>
            {
                var range = Wire.Obj<SphereCollider>("Rolling Rock");
                (range.isTrigger, range.radius, range.transform.position) = (true, 2, new Vector3(0, 1, 1.5f));
                range.gameObject.AddComponent<RollingRock>();
                rock = range.gameObject.AddComponent<Rigidbody>();
                (rock.useGravity, rock.linearVelocity) = (false, new Vector3(0, 0, 4));
            });
            // Hands are already up after the first frame, with the player in range and facing the
            // rock.
            Assert.True(player.anim.GetBool("handsUp"));
            Assert.True(Host.RunUntil(() => !player.anim.GetBool("handsUp"), 2));
            // They come down only after the rock has moved past z=2.3.
            Assert.True(rock.position.z > 2.3f, "lowered on leaving the range");
        }

        [Fact]
        public void MusicSpeedsUpInTheZoneAndResetsOnLeaving()
        {
            // The zone covers the player, with a timeToMax of 2 s.
            Scene(() => Box<MusicSpeedUp>(new Vector3(0, 1, 0), new Vector3(4, 2, 4)).timeToMax = 2);
            AudioSource music = GameManager.instance.musicSource;
            Host.Run(1);
            // Halfway to timeToMax, the pitch is about 1.5.
            Assert.InRange(music.pitch, 1.45f, 1.55f);
            GameManager.instance.audioMixer.GetFloat("MusicPitch", out float mixerPitch);
            // The mixer's MusicPitch holds the reciprocal of the source pitch: for example, 1.5
            // gives 0.6667, to four decimal places.
            Assert.Equal(1 / music.pitch, mixerPitch, 4);
            Walk(0, 1, 1);
            GameManager.instance.audioMixer.GetFloat("MusicPitch", out mixerPitch);
            // Leaving the zone puts both back to exactly 1.
            Assert.Equal((1f, 1f), (music.pitch, mixerPitch));
        }

        [Fact]
        public void PalmTreeCyclesFasterWithThePlayerInRange()
        {
            PalmTreeCycle palm = null;
            Scene(() =>
            {
                palm = Box<PalmTreeCycle>(new Vector3(0, 1, 0), new Vector3(4, 2, 4));
                Wire.Set(palm, "anim", palm.gameObject.AddComponent<Animator>());
                foreach (string time in new[] { "fallenTime", "raisedTime" }) Wire.Set(palm, time, 1f);
                // In-range times of 0.3 s replace the normal 1 s, and the player starts in range.
                foreach (string time in new[] { "inRangeFallenTime", "inRangeRaisedTime" }) Wire.Set(palm, time, 0.3f);
            });
            int hits = 0;
            palm.onHitGround.AddListener(() => hits++);
            Animator anim = palm.GetComponent<Animator>();
            Host.Run(0.3f);
            Assert.True(anim.GetBool("fallen"));
            // Fallen after 0.3 s, with one hit of the ground.
            Assert.Equal(1, hits);
            Host.Run(0.2f);
            // Raised again 0.2 s later.
            Assert.False(anim.GetBool("fallen"));
            Host.Run(0.4f);
            // Fallen a second time by 0.9 s, so the shorter in-range times were used.
            Assert.Equal(2, hits);
        }

        [Fact]
        public void PressureButtonFlattensTheTreeOnceAndReleases()
        {
            PressureButton button = null;
            FlattenTree tree = null;
            Scene(() =>
            {
                (button, tree) = (Wire.Obj<PressureButton>("Button"), Wire.Obj<FlattenTree>("Flat Tree"));
                (tree.transform.localScale, tree.flatScale) = (Vector3.one * 2, new Vector3(1, 0.1f, 1));
                (tree.flattenTime, tree.stayFlatTime, tree.unflattenTime) = (0.2f, 0.2f, 0.5f);
                button.onPress.AddListener(tree.Flatten);
            });
            int flats = 0, releases = 0;
            tree.onFlat.AddListener(() => flats++);
            button.onRelease.AddListener(() => releases++);
            // Each push moves the button to the given height and runs one frame.
            void Push(float y) { button.transform.position = new Vector3(0, y, 0); Host.Frame(); }
            Push(-0.15f);
            Host.Run(0.25f);
            // After flattenTime (0.2 s), the scale is flatScale times the starting scale: (1, 0.1,
            // 1) * 2 = (2, 0.2, 2).
            Near(new Vector3(2, 0.2f, 2), tree.transform.localScale);
            Push(0);
            // One release, then a second press while the tree is still flat.
            Push(-0.15f);
            Host.Run(0.8f);
            // That second press did not start another flattening.
            Assert.Equal((1, 1), (flats, releases));
            // After the flat stay and unflatten times, the tree is back at its starting scale of
            // 2.
            Near(Vector3.one * 2, tree.transform.localScale);
        }

        [Fact]
        public void TreeBlockerSignalsOnceEveryBlockWasVisited()
        {
            TreeBlocker tree = null;
            Scene(() =>
            {
                (tree = Wire.Obj<TreeBlocker>("Blocker Tree")).anim = tree.gameObject.AddComponent<Animator>();
                string[] blocks = { "left", "middle", "right" };
                for (int i = 0; i < 3; i++)
                {
                    // Triggers at z=2, 4 and 6 along the player's forward path, named left, middle
                    // and right.
                    var trigger = Box<TreeBlockTrigger>(new Vector3(0, 1, 2 + 2 * i), new Vector3(2, 2, 0.5f));
                    (trigger.tree, trigger.blockName) = (tree, blocks[i]);
                }
            });
            int visits = 0;
            tree.onAllStatesVisited.AddListener(() => visits++);
            Move(0, 1);
            Assert.True(Host.RunUntil(() => tree.anim.GetBool("left"), 1));
            // One block visited is not enough for the event.
            Assert.Equal(0, visits);
            Host.Run(1.2f);
            Walk(0, -1, 2);
            // Crossing all three blocks and walking back raises the event once.
            Assert.Equal(1, visits);
            // Afterwards every block flag is cleared.
            Assert.False(tree.anim.GetBool("left") || tree.anim.GetBool("middle") || tree.anim.GetBool("right"));
        }

        [Fact]
        public void LostWoodsMovesReplaceTheRoomsAndWarpThePlayer()
        {
            LostWoodsChanger woods = null;
            LostWoodsRoom a = null, b = null, c = null;
            Scene(() =>
            {
                woods = Wire.Obj<LostWoodsChanger>("Lost Woods");
                (woods.RoomMiddlePos, woods.RoomNorthPos, woods.RoomSouthPos) = (Point("Middle", Vector3.zero), Point("North", new Vector3(0, 0, 16)), Point("South", new Vector3(0, 0, -16)));
                (woods.RoomEastPos, woods.RoomWestPos) = (Point("East", new Vector3(16, 0, 0)), Point("West", new Vector3(-16, 0, 0)));
                (a, b, c) = (Wire.Obj<LostWoodsRoom>("A"), Wire.Obj<LostWoodsRoom>("B"), Wire.Obj<LostWoodsRoom>("C"));
                (a.RoomNorth, a.RoomEast, b.RoomSouth, c.RoomWest, woods.currentRoom) = (b, c, a, a, a);
            });
            Transform cam = GameManager.instance.cineCam.transform;
            Vector3 camStart = cam.position;
            woods.GoNorth();
            // Going north warps the player 16 back along -z, and the camera moves by the same
            // offset.
            Near(new Vector3(0, 0, -16), player.transform.position, 0.05f);
            Near(camStart + new Vector3(0, 0, -16), cam.position);
            // B now sits in the middle and A to the south, while C, not adjacent to B, is hidden.
            Assert.Equal((Vector3.zero, new Vector3(0, 0, -16), false), (b.transform.position, a.transform.position, c.gameObject.activeSelf));
            woods.GoSouth();
            woods.GoEast();
            // After going back south and then east, C is in the middle, A is to the west and B is
            // hidden.
            Assert.Equal((Vector3.zero, new Vector3(-16, 0, 0), false), (c.transform.position, a.transform.position, b.gameObject.activeSelf));
            woods.GoWest();
            Near(Vector3.zero, player.transform.position, 0.05f);
            // Going west returns the player to the origin with A current again, so B and C are
            // both shown and C is back in the east slot.
            Assert.True(a.gameObject.activeSelf && b.gameObject.activeSelf && c.transform.position == new Vector3(16, 0, 0));
        }
    }
}
