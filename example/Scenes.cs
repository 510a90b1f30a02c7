using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace Example
{
    /// <summary>The build's scene list, and the start of a play session (what Unity does on launch).</summary>
    public static class Scenes
    {
        public static void RegisterAll()
        {
            SceneManager.Register("mainMenu", 0, () => MainMenuScene.Build());
            SceneManager.Register("level1", 1, () => Levels.BuildLevel1());
            SceneManager.Register("level2", 2, () => Levels.BuildLevel2());
            SceneManager.Register("characterCreator", 3, () => CharacterCreatorScene.Build());
            SceneManager.Register("end", 4, () => EndScene.Build());
            SceneManager.Register("afterlife", 5, () => Levels.BuildAfterlife());
        }

        /// <summary>
        /// Starts the game afresh with its data folder at dataDir: clears the engine and the game's
        /// static state, sets the project-wide input actions, makes the assets, registers the
        /// scenes, loads the first scene and runs one frame.
        /// </summary>
        public static void Start(string dataDir)
        {
            Host.Reset();
            Directory.CreateDirectory(dataDir);
            Application.persistentDataPath = dataDir;

            // A new process starts with the game's statics empty.
            PlayerData.activeFile = null;
            PlayerData.sharedData = null;
            CustomButton.lastSelectedWithMouse = false;

            InputSystem.actions = new InputSystem_Actions().asset;
            Assets.Create();
            RegisterAll();
            SceneManager.LoadScene(0);
            Host.Frame();
        }
    }
}
