/*
 * Plays two scenes through the GameTest host: spider plants that a coordinator shuffles onto
 * destinations, and the ray and sphere cast wrappers fired at a few colliders. Spider builds each
 * plant at rest and hands it its parts by field name. The first test steps time in stages and
 * checks the wake, walk and settle states in that order. The second test only queries physics once
 * the scene is built.
 */
using System.Linq;
using ProceduralSpider;
using ProceduralSpider.Raycasting;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SpiderTests : GameTest
    {
        /// <summary>
        /// Builds the plant at rest: kinematic body, sphere collider off, box collider left on,
        /// controller off. The walk test expects each of these to flip while walking and to return
        /// on settling.
        /// </summary>
        static SpiderPlant Spider(Vector3 position)
        {
            var spider = new GameObject("Spider Plant").AddComponent<SpiderPlant>();
            spider.transform.position = position;
            var rb = spider.gameObject.AddComponent<Rigidbody>();
            rb.isKinematic = true;
            var col = spider.gameObject.AddComponent<SphereCollider>();
            col.radius = 0.3f;
            col.enabled = false;
            var inactiveCol = spider.gameObject.AddComponent<BoxCollider>();
            inactiveCol.center = new Vector3(0, 0.5f, 0);
            var leg = new GameObject("Leg").transform;
            leg.SetParent(spider.transform, false);
            spider.controller = spider.gameObject.AddComponent<SpiderNPCController>();
            spider.controller.enabled = false;
            // Wire.Set gives the plant each part under the named field; the controller is the only
            // script listed in scriptsToActivate.
            Example.Wire.Set(spider, "scriptsToActivate", new MonoBehaviour[] { spider.controller });
            Example.Wire.Set(spider, "col", (Collider)col);
            Example.Wire.Set(spider, "inactiveCol", (Collider)inactiveCol);
            Example.Wire.Set(spider, "rb", rb);
            Example.Wire.Set(spider, "legs", new[] { leg });
            return spider;
        }

        [Fact]
        public void ShuffledSpidersWakeWalkToTheirTargetsAndSettle()
        {
            SpiderCoordinator coordinator = null;
            Host.BuildScene("spiders", () =>
            {
                Example.Boot.Build();
                var floor = new GameObject("Floor").AddComponent<BoxCollider>();
                // A floor 1 unit thick centred at y -0.5 puts its top at y 0, where the spiders
                // start.
                floor.size = new Vector3(40, 1, 40);
                floor.transform.position = new Vector3(0, -0.5f, 0);
                coordinator = new GameObject("Coordinator").AddComponent<SpiderCoordinator>();
                coordinator.spiders = new[] { Spider(new Vector3(0, 0, 0)), Spider(new Vector3(2, 0, 0)) };
                coordinator.destinations = new[] { new Vector3(0, 0, 6), new Vector3(4, 0, 6) }
                    .Select(p => { var t = new GameObject("Destination").transform; t.position = p; return t; }).ToArray();
                coordinator.triggers = new[] { new GameObject("Trigger A"), new GameObject("Trigger B") };
            });
            Host.Frame();

            // Comparing both lists sorted by x checks that the spiders got different destinations,
            // whichever pairing the shuffle chose.
            coordinator.Shuffle(coordinator.triggers[0]);

            Assert.False(coordinator.triggers[0].activeSelf);
            Assert.True(coordinator.triggers[1].activeSelf);
            var targets = coordinator.spiders.Select(s => s.controller.followTarget).ToArray();
            Assert.Equal(coordinator.destinations.OrderBy(d => d.position.x), targets.OrderBy(t => t.position.x));
            // After 0.2 s the spiders should be awake: physics live, the resting box off, the
            // sphere on.
            Host.Run(0.2f);
            Assert.All(coordinator.spiders, s =>
            {
                Assert.False(s.GetComponent<Rigidbody>().isKinematic);
                Assert.False(s.GetComponent<BoxCollider>().enabled);
                Assert.True(s.GetComponent<SphereCollider>().enabled);
            });
            // Controllers come on later than physics, so a further 0.5 s passes before checking
            // them.
            Host.Run(0.5f);
            Assert.All(coordinator.spiders, s => Assert.True(s.controller.enabled));

            // A spider switching its controller off marks arrival. The wait is capped at 15, after
            // which each spider must be within 0.5 of its target and back at rest.
            Assert.True(Host.RunUntil(() => coordinator.spiders.All(s => !s.controller.enabled), 15));
            Assert.All(coordinator.spiders, s =>
            {
                Assert.True(Vector3.Distance(s.transform.position, s.controller.followTarget.position) < 0.5f);
                Assert.True(s.GetComponent<BoxCollider>().enabled);
                Assert.True(s.GetComponent<Rigidbody>().isKinematic);
            });
        }

        [Fact]
        public void CastsHitTheScenesColliders()
        {
            Host.BuildScene("casts", () =>
            {
                foreach (float z in new[] { 3f, 6f })
                {
                    // Unit boxes at z 3 and 6 have near faces at z 2.5 and 5.5; the trigger sphere
                    // at z 1 sits in front of both.
                    var box = new GameObject("Box").AddComponent<BoxCollider>();
                    box.transform.position = new Vector3(0, 0, z);
                }
                var trigger = new GameObject("Trigger").AddComponent<SphereCollider>();
                trigger.isTrigger = true;
                trigger.transform.position = new Vector3(0, 0, 1);
            });

            var ray = new RayCast(Vector3.zero, Vector3.forward, 10);
            // Mask ~0 takes every layer; the first solid hit is the face at 2.5, the trigger being
            // passed over.
            Assert.True(ray.CastRay(out RaycastHit hit, ~0));
            Assert.Equal(2.5f, hit.distance, 3);
            Assert.Equal(2, ray.CastRayAll(~0).Length);
            Assert.Equal(3, ray.CastRayAll(~0, QueryTriggerInteraction.Collide).Length);
            // A one-slot buffer caps the count at 1.
            Assert.Equal(1, ray.CastRayAllNonAlloc(~0, new RaycastHit[1]));

            // At x 0.9 the line passes 0.4 outside the boxes' 0.5 half-width, so a sphere of
            // radius 0.5 meets both boxes while a plain ray along the same line misses.
            var sphere = new SphereCast(new Vector3(0.9f, 0, 0), new Vector3(0.9f, 0, 10), 0.5f);
            Assert.True(sphere.CastRay(out hit, ~0));
            Assert.Equal(2, sphere.CastRayAllNonAlloc(~0, new RaycastHit[4]));
            Assert.False(new RayCast(new Vector3(0.9f, 0, 0), new Vector3(0.9f, 0, 10)).CastRay(out hit, ~0));
            // Only layer 5 is taken, and every collider here is on the default layer.
            Assert.False(ray.CastRay(out hit, 1 << 5));
        }
    }
}
