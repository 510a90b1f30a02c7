/*
 * Drives the main menu through its event system and checks which panels and buttons are shown,
 * what save files land in the data directory, and which scene loads afterwards. Most tests first
 * write saves with WriteSave, then call Restart so a fresh menu reads those files. They press
 * buttons with Submit, which focuses a button by its path under the menu and advances one frame.
 * Saved parses a file back from disk, so assertions see what was written rather than what is in
 * memory. Slots are told apart by their level label: a file at levelReached 0 shows "Forest Path"
 * and one at 1 shows "Old Grove".
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests
{
    public class MainMenuTests : GameTest
    {
        /// <summary>
        /// Evaluated on each use, so after Restart or a return from the end scene it refers to the
        /// menu of the scene now loaded.
        /// </summary>
        static MainMenu Menu => Example.MainMenuScene.menu;

        static GameObject Selected => EventSystem.current.currentSelectedGameObject;

        /// <summary>
        /// Paths are relative to the menu root, with slashes for nested children, as in "First
        /// Menu/Continue".
        /// </summary>
        static GameObject Find(string path) => Menu.transform.Find(path).gameObject;

        /// <summary>
        /// activeInHierarchy is false when any parent is inactive too, so a button under a hidden
        /// panel counts as not shown.
        /// </summary>
        static bool Shown(string path) => Find(path).activeInHierarchy;

        /// <summary>Focuses the menu's button at path and submits it (the focused one when path is null).</summary>
        static void Submit(string path = null)
        {
            // With no path, whatever the menu focused by default is submitted, such as New Game on
            // a first launch or Continue once a save exists.
            if (path != null) EventSystem.current.SetSelectedGameObject(Find(path));
            EventSystem.current.Submit();
            // One frame lets the menu act on the submit before the next assertion.
            Host.Frame();
        }

        /// <summary>
        /// Id 3 gives save_3.json inside this test's data directory.
        /// </summary>
        string SavePath(int id) => Path.Combine(dataDir, $"save_{id}.json");

        PlayerData Saved(int id) => JsonUtility.FromJson<PlayerData>(File.ReadAllText(SavePath(id)));

        /// <summary>
        /// The default checkpoint of -1 is the value the level-select test later expects when a
        /// level starts from its beginning.
        /// </summary>
        static void WriteSave(int id, int levelReached = 0, int checkpoint = -1, bool kaizo = false)
        {
            PlayerData.activeFile = new PlayerData
            {
                fileId = id, appearance = Example.Assets.Settings.defaultChara,
                levelReached = levelReached, checkpoint = checkpoint, kaizo = kaizo,
            };
            // Saving through GameManager writes the file the same way the game does, so the menu
            // reads it as a real save.
            GameManager.instance.Save();
        }

        /// <summary>Quits (after checking no script threw) and launches the game again on the same data.</summary>
        void Restart()
        {
            Assert.Empty(Debug.exceptions);
            // Launching on the same dataDir makes the new menu scan the files written so far.
            Example.Scenes.Start(dataDir);
        }

        /// <summary>
        /// Destroyed slots compare equal to null under Unity's equality, so the filter keeps only
        /// live entries after the list reloads.
        /// </summary>
        static Transform[] Slots => Menu.saveList.Cast<Transform>().Where(t => t != null).ToArray();

        /// <summary>
        /// Single fails unless exactly one slot shows that level, so tests that use it keep at most
        /// one save per level.
        /// </summary>
        static Transform Slot(string level) => Slots.Single(s => s.Find("Level").GetComponent<TMP_Text>().text == level);

        /// <summary>
        /// Requires both the scene name and a player instance within 5 seconds, so a test goes on
        /// only once the level's player exists.
        /// </summary>
        static bool LoadedLevel(string scene) => Host.RunUntil(() => SceneName == scene && PlayerController.instance != null, 5);

        [Fact]
        public void FirstMenuOffersContinueOnlyWithASave()
        {
            // An empty data directory gives no Continue, focuses New Game, and keeps Challenge
            // Mode hidden.
            Assert.False(Shown("First Menu/Continue"));
            Assert.Equal(Find("First Menu/New Game"), Selected);
            Assert.False(Shown("First Menu/Challenge Mode"));

            WriteSave(0);
            Restart();
            Assert.True(Shown("First Menu/Continue"));
            Assert.True(Shown("First Menu/New Game"));
            // Once a save exists, focus moves from New Game to Continue.
            Assert.Equal(Find("First Menu/Continue"), Selected);
        }

        [Fact]
        public void NewGameIsHiddenAtAHundredSaves()
        {
            // Ids 0 through 98 make 99 saves, and New Game still shows; adding id 99 makes 100 and
            // hides it.
            for (int id = 0; id < 99; id++) WriteSave(id);
            Restart();
            Assert.True(Shown("First Menu/New Game"));

            WriteSave(99);
            Restart();
            Assert.False(Shown("First Menu/New Game"));
        }

        [Fact]
        public void NewGameWithTheDefaultCharacterWritesTheFirstFileAndLoadsTheFirstLevel()
        {
            Submit();
            Assert.True(Shown("Character Choice"));
            // Challenge Info is only shown when this panel is entered through Challenge Mode.
            Assert.False(Shown("Character Choice/Challenge Info"));
            Assert.Equal(Find("Character Choice/Default Character"), Selected);

            // Default Character is focused, so this submit picks it, and the first file gets id 0.
            Submit();
            PlayerData saved = Saved(0);
            Assert.Equal(0, saved.fileId);
            Assert.False(saved.kaizo);
            // Matching the count of meshOptions checks that the appearance came from the settings'
            // default character.
            Assert.Equal(Example.Assets.Settings.defaultChara.meshOptions.Count, saved.appearance.meshOptions.Count);
            Assert.True(LoadedLevel("level1"));
            // currentLevel is zero-based, so level1 is index 0.
            Assert.Equal(0, GameManager.instance.currentLevel);
        }

        [Fact]
        public void NewGameThroughTheCreatorTakesTheIdAfterTheHighestAndOpensTheCreator()
        {
            // With ids 0 and 2 on disk, the new file takes 3, one past the highest id, not the
            // free id 1.
            WriteSave(0);
            WriteSave(2);
            Restart();
            Submit("First Menu/New Game");
            Submit("Character Choice/Custom Character");

            Assert.Equal(3, Saved(3).fileId);
            Assert.True(Host.RunUntil(() => SceneName == "characterCreator", 5));
        }

        [Fact]
        public void SaveListShowsEachFileAndOpensItsConfirm()
        {
            WriteSave(0, levelReached: 1);
            WriteSave(1, kaizo: true);
            Restart();
            // Continue is focused when saves exist, so this opens Save Select.
            Submit();
            Assert.True(Shown("Save Select"));
            Assert.Equal(2, Slots.Length);
            Assert.Contains(Slots, s => s.gameObject == Selected);

            Transform grove = Slot("Old Grove"), forest = Slot("Forest Path");
            Assert.False(grove.Find("Challenge Mode").gameObject.activeSelf);
            Assert.True(forest.Find("Challenge Mode").gameObject.activeSelf);
            foreach (Transform slot in Slots)
            {
                // Each poster needs a child Image other than the poster itself that has a sprite.
                Assert.Contains(slot.Find("Wanted Poster").GetComponentsInChildren<UnityEngine.UI.Image>(), i => i.name != "Wanted Poster" && i.sprite != null);
            }

            EventSystem.Click(grove.gameObject);
            Assert.True(Shown("File Confirm"));
            Assert.False(Shown("Save Select"));
            // The confirm text shows the chosen file's level name.
            Assert.Equal("Old Grove", Menu.fileConfirmText.text);
            Assert.Equal(Find("File Confirm/Continue"), Selected);
        }

        [Fact]
        public void ContinueLoadsTheFurthestLevelAtTheSavedCheckpoint()
        {
            // levelReached 1 is the second level, so Continue should load level2 at checkpoint 0.
            WriteSave(0, levelReached: 1, checkpoint: 0);
            Restart();
            // These three submits press Continue, then the focused slot, then File Confirm's
            // focused Continue.
            Submit();
            Submit();
            Submit();

            Assert.True(LoadedLevel("level2"));
            Host.Run(0.1f);
            Assert.Equal(1, GameManager.instance.currentLevel);
            Assert.Equal(0, PlayerData.activeFile.checkpoint);
            Vector3 respawn = Example.Levels.checkpoint.respawnPt.position;
            // The player must stand within 0.3 units of that checkpoint's respawn point.
            Assert.True(Vector3.Distance(respawn, PlayerController.instance.transform.position) < 0.3f);
        }

        [Fact]
        public void LevelSelectUnlocksUpToTheFurthestLevelAndReplaysFromTheStart()
        {
            WriteSave(0, levelReached: 1, checkpoint: 0);
            Restart();
            Submit();
            Submit();
            Submit("File Confirm/Level Select");

            RectTransform[] rows = Find("Level Select").GetComponent<LevelSelect>().rows;
            // Row 0 holds one labelled button for each reached level, 0 and 1; row 1 has two
            // children with no LabeledButton.
            Assert.Equal(new[] { "Forest Path", "Old Grove" }, rows[0].GetComponentsInChildren<LabeledButton>().Select(b => b.label.text));
            Assert.Empty(rows[1].GetComponentsInChildren<LabeledButton>());
            Assert.Equal(2, rows[1].childCount);
            Assert.Equal(rows[0].GetChild(0).gameObject, Selected);
            EventSystem.current.Move(MoveDirection.Right);
            Assert.Equal(rows[0].GetChild(1).gameObject, Selected);
            // Right then Left checks horizontal navigation and leaves focus on Forest Path for the
            // submit.
            EventSystem.current.Move(MoveDirection.Left);

            Submit();
            Assert.True(LoadedLevel("level1"));
            Host.Run(0.1f);
            Assert.True(GameManager.instance.replayMode);
            Assert.Equal(-1, PlayerData.activeFile.checkpoint);
            Assert.True(Vector3.Distance(Example.Levels.playerStart, PlayerController.instance.transform.position) < 0.3f);
            // The replay clears the checkpoint only in the active file; the file on disk still
            // holds checkpoint 0.
            Assert.Equal(0, Saved(0).checkpoint);
        }

        [Fact]
        public void DeletingReloadsTheListAndReturnsToTheFirstMenuWhenNoneRemain()
        {
            // File 0 shows "Forest Path" and file 1 shows "Old Grove".
            WriteSave(0);
            WriteSave(1, levelReached: 1);
            Restart();
            Submit();
            EventSystem.Click(Slot("Old Grove").gameObject);
            Submit("File Confirm/Delete");
            Assert.False(File.Exists(SavePath(1)));
            Assert.True(Shown("Save Select"));
            Assert.Single(Slots);

            EventSystem.Click(Slot("Forest Path").gameObject);
            // Deleting the last file leaves Save Select for the First Menu, where Continue is
            // gone.
            Submit("File Confirm/Delete");
            Assert.False(File.Exists(SavePath(0)));
            Assert.True(Shown("First Menu"));
            Assert.False(Shown("First Menu/Continue"));
            Assert.Equal(Find("First Menu/New Game"), Selected);

            // New Game, then the focused default character; id 0 is free again because no saves
            // remain.
            Submit();
            Submit();
            Assert.True(File.Exists(SavePath(0)));
        }

        [Fact]
        public void CreditsSettingsLinksAndQuit()
        {
            Submit("First Menu/Credits");
            Assert.True(Shown("Credits"));
            Assert.False(Shown("First Menu"));
            Assert.Equal(Find("Credits/Back"), Selected);
            Submit();
            Assert.True(Shown("First Menu"));

            Submit("First Menu/Settings");
            Assert.True(Shown("Settings Menu"));
            Assert.Equal(Find("Settings Menu/Audio"), Selected);
            Submit("Settings Menu/Back");
            Assert.False(Shown("Settings Menu"));
            Assert.True(Shown("First Menu"));

            // Each link button opens one URL, in the order pressed.
            Submit("First Menu/Wishlist");
            Submit("First Menu/Discord");
            Assert.Equal(2, Application.openedUrls.Count);
            Assert.Contains("store.steampowered.com", Application.openedUrls[0]);
            Assert.Contains("discord.gg", Application.openedUrls[1]);
            // No quit is requested until the Quit button is pressed.
            Assert.False(Application.quitRequested);
            Submit("First Menu/Quit");
            Assert.True(Application.quitRequested);
        }

        [Fact]
        public void FilesThatAreNotSavesLeaveTheMenuWorking()
        {
            WriteSave(0, levelReached: 1);
            // A text file, a JSON file not named like a save, and an empty file with the save
            // prefix all sit beside one real save.
            File.WriteAllText(Path.Combine(dataDir, "notes.txt"), "my notes");
            File.WriteAllText(Path.Combine(dataDir, "sharedData.json"), "{}");
            File.WriteAllText(Path.Combine(dataDir, "save_empty.json"), "");
            Restart();

            Assert.Equal(Find("First Menu/Continue"), Selected);
            Submit();
            Assert.Equal("Old Grove", Assert.Single(Slots).Find("Level").GetComponent<TMP_Text>().text);
            Submit("Save Select/Back");
            Submit("First Menu/New Game");
            Submit();
            // The new file takes id 1, one past the only real save.
            Assert.True(File.Exists(SavePath(1)));
        }

        [Fact]
        public void SavesKeepCoinsHatsAndAxesThroughWriteAndRead()
        {
            // New Game and the default character start file 0 in level1.
            Submit();
            Submit();
            Assert.True(LoadedLevel("level1"));
            PlayerData file = PlayerData.activeFile;
            file.coinsCollected.Add(Example.Levels.coinId);
            file.coinCount = 1;
            file.SetHatState(Example.Assets.Hats[1], HatState.Found);
            file.currentHat = 1;
            file.RecordAxeBreak(AxeType.Bomb);
            GameManager.instance.Save();
            Restart();

            // Continue, the only slot, then Continue on File Confirm reopens file 0.
            Submit();
            Submit();
            Submit();
            Assert.True(LoadedLevel("level1"));
            file = PlayerData.activeFile;
            Assert.Equal(new[] { Example.Levels.coinId }, file.coinsCollected);
            Assert.Equal(1, file.coinCount);
            // Hat 0 was never set and reads NotFound; hat 1 keeps Found.
            Assert.Equal(new[] { HatState.NotFound, HatState.Found }, file.hatStates);
            Assert.Equal(1, file.currentHat);
            Assert.Equal(new[] { AxeType.Bomb }, file.axesBroken);
        }

        [Fact]
        public void FinishingTheBaseGameUnlocksChallengeFiles()
        {
            Submit();
            Submit();
            Assert.True(LoadedLevel("level1"));
            // Jumps straight to the end scene from level1.
            Load("end");
            Assert.True(ReachEndScreen());
            Assert.True(Example.EndScene.screen.baseGameMessage.activeSelf);
            Assert.False(Example.EndScene.screen.kaizoMessage.activeSelf);
            EventSystem.Click(Example.EndScene.screen.transform.Find("Main Menu").gameObject);
            // The menu reference is null until the main menu scene is back, for up to one second.
            Assert.True(Host.RunUntil(() => Menu != null, 1));

            Assert.True(Shown("First Menu/Challenge Mode"));
            Submit("First Menu/Challenge Mode");
            Assert.True(Shown("Character Choice/Challenge Info"));
            // The focused default character starts the challenge file, which takes id 1 after file
            // 0.
            Submit();
            Assert.True(LoadedLevel("level1"));
            // The new file starts at the first level, not at the end the last one reached.
            Assert.True(Saved(1).kaizo && Saved(1).levelReached == 0);
            Load("end");
            Assert.True(ReachEndScreen());
            // A challenge file's end screen shows the challenge message in place of the base-game
            // one.
            Assert.False(Example.EndScene.screen.baseGameMessage.activeSelf);
            Assert.True(Example.EndScene.screen.kaizoMessage.activeSelf);
        }

        /// <summary>Walks the player into the end scene's trigger until the end screen shows.</summary>
        static bool ReachEndScreen()
        {
            // Holds Move to the right for up to 15 seconds, then releases it and runs a frame so
            // no input carries into later steps.
            var move = Action("Move");
            move.SetValue(Vector2.right);
            bool shown = Host.RunUntil(() => Example.EndScene.screen.gameObject.activeSelf, 15);
            move.SetValue(Vector2.zero);
            Host.Frame();
            return shown;
        }
    }
}
