using System;
using Example;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Hazard and helper tests: a small scene with a floor (top at y=0), the boot objects and the player.</summary>
    public abstract class SceneTest : GameTest
    {
        protected PlayerController player;

        protected void Scene(Action build, Vector3 playerPos = default)
        {
            Host.BuildScene("hazard", () =>
            {
                Boot.Build();
                Box("Floor", new Vector3(0, -0.5f, 0), new Vector3(60, 1, 60), false);
                player = Levels.BuildPlayer(playerPos);
                build();
            });
            Host.Frame();
        }

        protected static GameObject Box(string name, Vector3 position, Vector3 size, bool trigger = true)
        {
            var box = Wire.Obj<BoxCollider>(name);
            box.transform.position = position;
            box.size = size;
            box.isTrigger = trigger;
            return box.gameObject;
        }

        protected static void Walk(Vector2 direction, float seconds)
        {
            Action("Move").SetValue(direction);
            Host.Run(seconds);
            Action("Move").SetValue(Vector2.zero);
        }
    }

    public class HazardTests : SceneTest
    {
        [Fact]
        public void DamagerKillsThePlayerWhoWalksIn()
        {
            Damager damager = null;
            int hits = 0;
            Scene(() => damager = Box("Damager", new Vector3(0, 1, 2), new Vector3(2, 2, 1)).AddComponent<Damager>());
            damager.onDamage.AddListener(() => hits++);
            Walk(Vector2.up, 1);
            Assert.True(player.dead);
            Assert.Equal(1, hits);
            Console.WriteLine(player.transform.position);
        }
    }
}
