using System;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in keeps its state in statics, as Unity does: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Starts the example game afresh in its own data folder, as a launch would, and clears it
    /// after the test.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string dataDir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

        protected GameTest()
        {
            Example.Scenes.Start(dataDir);
        }

        /// <summary>Fails the test on any exception a script threw (the engine only logs them).</summary>
        public void Dispose()
        {
            var thrown = Debug.exceptions.ToArray();
            Host.Reset();
            Directory.Delete(dataDir, true);
            Assert.Empty(thrown);
        }

        protected static string SceneName => SceneManager.GetActiveScene().name;

        protected static InputAction Action(string name) => InputSystem.actions.FindAction(name);

        /// <summary>Presses and releases an action, a frame each, as a device would.</summary>
        protected static void Press(string action)
        {
            Action(action).Press();
            Host.Frame();
            Action(action).Release();
            Host.Frame();
        }

        /// <summary>Loads a scene as the game would, and runs until it stands.</summary>
        protected static void Load(string scene)
        {
            SceneManager.LoadScene(scene);
            Host.Frame();
            Host.Frame();
        }
    }
}
