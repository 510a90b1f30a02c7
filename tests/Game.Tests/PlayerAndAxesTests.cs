using System;
using Example;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public class PlayerAndAxesTests : GameTest
    {
        readonly ITestOutputHelper output;
        public PlayerAndAxesTests(ITestOutputHelper output) { this.output = output; }

        static PlayerController Scene(Action build)
        {
            Host.BuildScene("playground", () =>
            {
                Boot.Build();
                Box("Floor", new Vector3(0, -0.5f, 0), new Vector3(20, 1, 20));
                build();
                Levels.BuildPlayer(Vector3.zero);
            });
            Host.Frame();
            return PlayerController.instance;
        }

        static BoxCollider Box(string name, Vector3 position, Vector3 size)
        {
            var box = Wire.Obj<BoxCollider>(name);
            box.transform.position = position;
            box.size = size;
            return box;
        }

        [Theory]
        [InlineData(0.1f)]
        [InlineData(0.2f)]
        [InlineData(0.3f)]
        [InlineData(0.5f)]
        public void Explore(float rise)
        {
            var p = Scene(() => Box("Rise", new Vector3(0, rise / 2, 3), new Vector3(4, rise, 2)));
            Action("Move").SetValue(new Vector2(0, 1));
            for (int i = 0; i < 40; i++) { Host.Frame(); if (i % 3 == 0) output.WriteLine($"pos {p.transform.position} v {p.rb.linearVelocity}"); }
        }
    }
}
