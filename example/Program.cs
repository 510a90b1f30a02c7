using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace Example
{
    /// <summary>
    /// Plays one short session: main menu, new game with the default character, level 1 to its
    /// checkpoint, the pause menu, on to level 2, and back to the main menu where the save is listed.
    /// Each step prints what the game's scripts did.
    /// </summary>
    public static class Program
    {
        static string dataDir;

        public static int Main(string[] args)
        {
            dataDir = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "trees-hate-you-example");
            if (Directory.Exists(dataDir)) Directory.Delete(dataDir, true);

            Scenes.Start(dataDir);
            Step("boot", $"scene '{Scene()}', GameManager {(GameManager.instance != null ? "up" : "missing")}, data in {dataDir}");
            Step("main menu", $"{ActiveMenu()} shown, '{Selected()}' selected");

            // New game with the default character: New Game, then Default Character.
            EventSystem.current.Submit();
            Step("new game", $"{ActiveMenu()} shown, '{Selected()}' selected");
            EventSystem.current.Submit();
            string save = Path.Combine(dataDir, "save_0.json");
            Step("default character", File.Exists(save)
                ? $"save written: {save} ({new FileInfo(save).Length} bytes)"
                : "no save written");
            if (!Expect(Host.RunUntil(() => Scene() == "level1" && PlayerController.instance != null, 5), "level1 did not load")) return 1;
            Step("level1", $"loaded, player at {PlayerController.instance.transform.position}, current level {GameManager.instance.currentLevel}");

            // Walk to the checkpoint with the Move action.
            bool reached = WalkTo(Levels.checkpointPosition, () => SavedCheckpoint(save) >= 0, 30);
            Step("checkpoint", reached
                ? $"reached at {PlayerController.instance.transform.position}, save's checkpoint = {SavedCheckpoint(save)}"
                : $"not reached (player at {PlayerController.instance.transform.position})");

            // Pause and unpause with the Pause action.
            Press("Pause");
            Step("pause", $"timeScale {Time.timeScale}, menu {(GameManager.instance.pauseMenu.showing ? "shown" : "hidden")}, '{Selected()}' selected");
            Press("Pause");
            Step("unpause", $"timeScale {Time.timeScale}, menu {(GameManager.instance.pauseMenu.showing ? "shown" : "hidden")}");

            // On to the level end; level 2 loads.
            bool next = WalkTo(Levels.levelEndPosition, () => Scene() == "level2" && PlayerController.instance != null, 30);
            if (!Expect(next, "level2 did not load")) return 1;
            Step("level end", $"level2 loaded, current level {GameManager.instance.currentLevel}, save's levelReached = {Saved(save).levelReached}");

            // Back to the main menu through the pause menu's "Main Menu" button.
            Press("Pause");
            for (int i = 0; i < 10 && Selected() != "Main Menu"; i++) EventSystem.current.Move(MoveDirection.Down);
            Step("pause menu", $"'{Selected()}' selected");
            EventSystem.current.Submit();
            if (!Expect(Host.RunUntil(() => Scene() == "mainMenu" && FindMenu() != null, 5), "main menu did not load")) return 1;
            Host.Frame();
            Step("main menu", $"{ActiveMenu()} shown, '{Selected()}' selected, timeScale {Time.timeScale}");

            // Continue lists the saves.
            EventSystem.current.Submit();
            MainMenu menu = FindMenu();
            int slots = menu.saveList.childCount;
            string label = slots > 0 ? menu.saveList.GetChild(0).GetComponentInChildren<TMP_Text>().text : "-";
            Step("saves", $"{ActiveMenu()} shown, {slots} slot(s), first: '{label}', '{Selected()}' selected");
            return 0;
        }

        static void Step(string name, string result)
        {
            Console.WriteLine($"[{name}] {result}");
        }

        static bool Expect(bool ok, string message)
        {
            if (!ok) Console.WriteLine("FAILED: " + message);
            return ok;
        }

        static string Scene()
        {
            return SceneManager.GetActiveScene().name;
        }

        static string Selected()
        {
            GameObject go = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            return go != null ? go.name : "nothing";
        }

        static MainMenu FindMenu()
        {
            return MainMenuScene.menu;
        }

        /// <summary>The names of the main menu's shown screens.</summary>
        static string ActiveMenu()
        {
            MainMenu menu = FindMenu();
            if (menu == null) return "no menu";
            string shown = "";
            foreach (Transform child in menu.transform)
            {
                if (child.gameObject.activeSelf) shown += (shown.Length > 0 ? ", " : "") + child.name;
            }
            return shown.Length > 0 ? shown : "no menu";
        }

        /// <summary>A press of the action's button, as a device would send it, then one frame.</summary>
        static void Press(string action)
        {
            InputAction a = InputSystem.actions.FindAction(action);
            a.Press();
            Host.Frame();
            a.Release();
        }

        /// <summary>Steers the player toward target with the Move action until done() or the time runs out.</summary>
        static bool WalkTo(Vector3 target, Func<bool> done, float maxSeconds)
        {
            InputAction move = InputSystem.actions.FindAction("Move");
            bool ok = Host.RunUntil(() =>
            {
                if (done()) return true;
                Vector2 dir = Vector2.zero;
                if (PlayerController.instance != null)
                {
                    Vector3 d = target - PlayerController.instance.transform.position;
                    if (new Vector2(d.x, d.z).magnitude > 0.05f) dir = new Vector2(d.x, d.z).normalized;
                }
                move.SetValue(dir);
                return false;
            }, maxSeconds);
            move.SetValue(Vector2.zero);
            return ok;
        }

        static PlayerData Saved(string path)
        {
            return JsonUtility.FromJson<PlayerData>(File.ReadAllText(path));
        }

        static int SavedCheckpoint(string path)
        {
            return File.Exists(path) ? Saved(path).checkpoint : -1;
        }
    }
}
