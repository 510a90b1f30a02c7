/*
 * Checks the in-level systems: the pause menu and its hat menu, the attack tree, chests, coins, a
 * hat thief, road-sign dialogue and an arcade cabinet. Each test plays in level1 or in a scene
 * built on top of it. The player is moved by setting the Move action's value inside Host.RunUntil
 * on each step and resetting it to zero afterwards; WalkTo and SteerIntoTree share this pattern.
 * The thief and arcade scenes are built by hand from Levels.BuildLevel1 plus wired objects, so
 * every field those components read is assigned in the builder. Menu, Player and Save are
 * properties read on each use, so after a Load they follow the new scene's objects and the current
 * file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Example;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using Xunit;

namespace Game.Tests
{
    public class PauseAndItemsTests : GameTest
    {
        /// <summary>
        /// The thief stands at z = -3, and the cabinet sits 3 units to its right.
        /// </summary>
        static readonly Vector3 thiefPosition = new Vector3(0, 0, -3);
        static readonly Vector3 cabinetPosition = new Vector3(3, 0, -3);

        static PauseMenu Menu => GameManager.instance.pauseMenu;
        static PlayerController Player => PlayerController.instance;
        static PlayerData Save => PlayerData.activeFile;
        static GameObject FirstMenu => Menu.transform.Find("First Menu").gameObject;
        /// <summary>
        /// The null-conditional gives null when nothing is selected, which the tests assert after
        /// the menu closes and after dialogue ends.
        /// </summary>
        static string Selected => EventSystem.current.currentSelectedGameObject?.name;
        static bool Prompted => GameManager.instance.interactPrompt.gameObject.activeSelf;

        /// <summary>
        /// Asserting Click's result fails the test as soon as a click on that path does not go
        /// through.
        /// </summary>
        static void Click(string path) => Assert.True(EventSystem.Click(Menu.transform.Find(path).gameObject));

        /// <summary>
        /// Child i of Hat List is the button for Assets.Hats[i]; the tests check that the child
        /// count matches the number of hats and that each icon matches its hat.
        /// </summary>
        static HatBtn HatButton(int i) => Menu.transform.Find("Hat Menu/Hat List").GetChild(i).GetComponent<HatBtn>();

        /// <summary>
        /// GetComponentInChildren gives null when no Hat exists under the player, which the tests
        /// read as no hat being worn.
        /// </summary>
        static Hat WornHat => Player.GetComponentInChildren<Hat>();

        /// <summary>Steers the player toward target with the Move action until done().</summary>
        static bool WalkTo(Vector3 target, Func<bool> done, float maxSeconds = 10)
        {
            bool ok = Host.RunUntil(() =>
            {
                // done is checked before steering, so the input stops on the step the goal is
                // reached.
                if (done()) return true;
                Vector3 d = target - Player.transform.position;
                // World x and z map to input x and y; for example, an offset of (3, 0, -3) becomes
                // about (0.71, -0.71).
                Action("Move").SetValue(new Vector2(d.x, d.z).normalized);
                return false;
            }, maxSeconds);
            // Move is zeroed whether or not the walk succeeded, so the player does not keep
            // walking into later steps.
            Action("Move").SetValue(Vector2.zero);
            return ok;
        }

        /// <summary>Walks up to an interaction until its prompt shows (the player then faces it).</summary>
        static void Approach(Vector3 target) => Assert.True(WalkTo(target, () => Prompted));

        /// <summary>Walks to the sign by way of x = -4.5, clear of the coin and the checkpoint.</summary>
        static void ApproachSign()
        {
            var way = new Vector3(-4.5f, 0, 1);
            // Reaching within 0.3 units of the waypoint first keeps the path to the sign clear.
            Assert.True(WalkTo(way, () => (Player.transform.position - way).magnitude < 0.3f));
            Approach(Levels.signPosition);
        }

        /// <summary>
        /// Instantiated prefabs take a "(Clone)" suffix, so spawned effects are counted by that
        /// name among the root objects.
        /// </summary>
        static int RootObjectsNamed(string name) =>
            UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects().Count(go => go.name == name);

        [Fact]
        public void PauseActionTogglesMenuTimeAndPlayerBlock()
        {
            // Outside a level, Pause does not open the menu.
            Press("Pause");
            Assert.False(Menu.showing);

            Load("level1");
            Press("Pause");
            Assert.True(Menu.showing);
            Assert.True(FirstMenu.activeSelf);
            Assert.Equal("Resume", Selected);
            // While the menu is shown, it is one of the player's blockers and time is stopped;
            // closing it undoes both.
            Assert.Contains(Menu, Player.blockers);
            Assert.Equal(0, Time.timeScale);

            Press("Pause");
            Assert.False(Menu.showing);
            Assert.False(FirstMenu.activeSelf);
            Assert.Null(Selected);
            Assert.False(Player.blocked);
            Assert.Equal(1, Time.timeScale);

            // Losing these input devices opens the menu and stops time without any Pause press.
            InputSystem.RaiseDeviceChange(new InputDevice("Gamepad"), InputDeviceChange.Disconnected);
            InputSystem.RaiseDeviceChange(new InputDevice("Keyboard"), InputDeviceChange.Disconnected);
            Assert.True(Menu.showing);
            Assert.Equal(0, Time.timeScale);
        }

        [Fact]
        public void HatMenuShowsEachHatsStateAndEquipsOnlyFoundHats()
        {
            Load("level1");
            // The coin count is set directly, and the hat menu displays it as "Coins: 3".
            Save.coinCount = 3;
            Press("Pause");
            Click("First Menu/Hats");
            Assert.False(FirstMenu.activeSelf);
            Assert.Equal("Coins: 3", Menu.transform.Find("Hat Menu/Coin Count").GetComponent<TMP_Text>().text);
            Assert.Equal("No Hat", Selected);
            Assert.Equal(Assets.Hats.Length, Menu.transform.Find("Hat Menu/Hat List").childCount);
            // Focus starts on No Hat, and each Right moves to the next hat button in order.
            foreach (int i in new[] { 0, 1 })
            {
                EventSystem.current.Move(MoveDirection.Right);
                Assert.Same(HatButton(i).gameObject, EventSystem.current.currentSelectedGameObject);
            }
            // A hat not yet found shows the unknown icon, and clicking it leaves currentHat at -1
            // with nothing worn.
            Assert.Same(HatButton(0).unknownIcon, HatButton(0).icon.sprite);
            EventSystem.Click(HatButton(0).gameObject);
            Assert.Equal(-1, Save.currentHat);
            Assert.Null(WornHat);

            Save.hatStates[0] = HatState.Found;
            Save.hatStates[1] = HatState.Lost;
            // The states are changed directly, so the menu is closed and reopened to refresh its
            // buttons.
            Click("Hat Menu/Back");
            Click("First Menu/Hats");
            Assert.Same(Assets.Hats[0].icon, HatButton(0).icon.sprite);
            Assert.False(HatButton(0).lostIcon.gameObject.activeSelf);
            Assert.Same(Assets.Hats[1].icon, HatButton(1).icon.sprite);
            Assert.True(HatButton(1).lostIcon.gameObject.activeSelf);

            // A lost hat shows its own icon with the lost marker but cannot be equipped.
            EventSystem.Click(HatButton(1).gameObject);
            Assert.Equal(-1, Save.currentHat);
            Assert.Null(WornHat);

            // A found hat equips: currentHat becomes 0, the player wears Hats[0], and the selected
            // marker shows only on that button.
            EventSystem.Click(HatButton(0).gameObject);
            Assert.Equal(0, Save.currentHat);
            Assert.Same(Assets.Hats[0], WornHat.hatSO);
            Assert.True(HatButton(0).selectedIcon.gameObject.activeSelf);
            Assert.False(HatButton(1).selectedIcon.gameObject.activeSelf);
        }

        [Fact]
        public void PauseMenuSubmenusLinkQuitAndMainMenu()
        {
            Load("level1");
            Press("Pause");
            Click("First Menu/Settings");
            Assert.True(Menu.settingsMenu.gameObject.activeSelf);
            Assert.False(FirstMenu.activeSelf);
            // The settings submenu takes focus on Audio, and Back returns focus to Resume.
            Assert.Equal("Audio", Selected);
            Click("Settings Menu/Back");
            Assert.False(Menu.settingsMenu.gameObject.activeSelf);
            Assert.Equal("Resume", Selected);

            Click("First Menu/Wishlist");
            Assert.Contains("store.steampowered.com", Application.openedUrls.Single());

            Click("First Menu/Quit");
            Assert.False(FirstMenu.activeSelf);
            // Quit opens a confirm with No focused, so an accidental submit does not quit.
            Assert.Equal("No", Selected);
            Click("Quit Confirm/Yes");
            Assert.True(Application.quitRequested);
            Click("Quit Confirm/No");
            Assert.False(Menu.transform.Find("Quit Confirm").gameObject.activeSelf);
            Assert.Equal("Resume", Selected);

            // Main Menu restores time at once and hides the menu; the scene changes after one more
            // frame.
            Click("First Menu/Main Menu");
            Assert.Equal(1, Time.timeScale);
            Assert.False(Menu.showing);
            Host.Frame();
            Assert.Equal("mainMenu", SceneName);
        }

        [Fact]
        public void TreeButtonClosesMenuAndTheTreeKillsThePlayerOnceThenReturns()
        {
            Load("level1");
            PlayerController player = Player;
            var tree = (RectTransform)Menu.transform.Find("Attack Tree");
            // The tree's start position is recorded to check that it is restored after the attack.
            Vector2 start = tree.anchoredPosition;
            Press("Pause");
            // The Tree button closes the menu, restarts time, unblocks the player and shows the
            // tree.
            Click("First Menu/Tree");
            Assert.False(Menu.showing);
            Assert.Equal(1, Time.timeScale);
            Assert.False(player.blocked);
            Assert.True(tree.gameObject.activeSelf);

            Assert.True(Host.RunUntil(() => player.dead, 6));
            Host.Run(0.2f);
            // Within 6 seconds the player is dead, and 0.2 seconds later exactly one impact effect
            // exists.
            Assert.Equal(1, RootObjectsNamed("Impact Effect(Clone)"));

            // The tree hides again within 5 seconds, back under the menu with its start position
            // and unit scale.
            Assert.True(Host.RunUntil(() => !tree.gameObject.activeSelf, 5));
            Assert.Same(Menu.transform, tree.parent);
            Assert.Equal(start, tree.anchoredPosition);
            Assert.Equal(Vector3.one, tree.localScale);
        }

        [Fact]
        public void ChestCloseUpShowsTheItemUntilTheNextInteractThenGivesTheHatToKeep()
        {
            Load("level1");
            var gm = GameManager.instance;
            Approach(Levels.chestPosition);
            Press("Interact");
            // The chest's item blocks the player and the close camera takes priority 10; the
            // close-up volume reaches full weight within 0.6 seconds.
            Assert.Contains(Levels.chestItem, Player.blockers);
            Assert.Equal(10, (int)gm.closeCam.Priority);
            Host.Run(0.6f);
            Assert.Equal(1, gm.closeUpVolume.weight);

            // Within a second the item UI names the Top Hat, the player raises both hands, the
            // jingle plays once, the music stops, and one copy of the hat model is spawned.
            Assert.True(Host.RunUntil(() => gm.getItemUI.gameObject.activeSelf, 1));
            Assert.Contains("Top Hat", gm.getItemUI.GetComponentInChildren<TMP_Text>().text);
            Assert.True(Player.anim.GetBool("handsUp"));
            Assert.Equal(1, gm.jingleSource.playCount);
            Assert.False(gm.musicSource.isPlaying);
            Assert.Equal(1, RootObjectsNamed("Top Hat (get)(Clone)"));
            Host.Run(0.5f);
            // After another half second, the lid's rotation is within 1 degree of Euler (-110,
            // -180, 0).
            Assert.True(Quaternion.Angle(Quaternion.Euler(-110, -180, 0), Levels.chest.transform.Find("Lid").localRotation) < 1);

            // A press while the pose settles does not end the close-up.
            Press("Interact");
            Host.Run(0.5f);
            Assert.True(gm.getItemUI.gameObject.activeSelf);
            // This press comes after the pose has settled, so it ends the close-up: the camera
            // drops to 0, the music resumes, and hat 0 is found and worn.
            Press("Interact");
            Assert.False(gm.getItemUI.gameObject.activeSelf);
            Assert.Equal(0, (int)gm.closeCam.Priority);
            Assert.True(gm.musicSource.isPlaying);
            Assert.False(Player.anim.GetBool("handsUp"));
            Assert.Equal(HatState.Found, Save.hatStates[0]);
            Assert.Same(Assets.Hats[0], WornHat.hatSO);
            Assert.False(Player.blocked);
            Host.Run(0.6f);
            // The volume fades back to 0 and the spawned hat is gone after 0.6 seconds; the prompt
            // no longer shows.
            Assert.Equal(0, gm.closeUpVolume.weight);
            Assert.Equal(0, RootObjectsNamed("Top Hat (get)(Clone)"));
            Assert.False(Prompted);

            Load("level1");
            // Reloading level1 keeps Hats[0] on the player.
            Assert.Same(Assets.Hats[0], WornHat?.hatSO);
        }

        [Fact]
        public void ChestWithAnItemAlreadyOwnedOpensWithoutCloseUp()
        {
            Load("level1");
            // With hat 0 already lost, the chest opens without a close-up or hat, and its trigger
            // is disabled within 2.5 seconds.
            Save.hatStates[0] = HatState.Lost;
            Approach(Levels.chestPosition);
            Press("Interact");
            Host.Run(2.5f);
            Assert.False(Levels.chestTrigger.enabled);
            Assert.Equal(0, (int)GameManager.instance.closeCam.Priority);
            Assert.False(GameManager.instance.getItemUI.gameObject.activeSelf);
            Assert.False(Player.blocked);
            Assert.Null(WornHat);
        }

        [Fact]
        public void CollectedCoinIsCountedAndGoneOnTheNextLoad()
        {
            Load("level1");
            Coin coin = Levels.coin;
            // The walk stops as soon as the coin is counted; its id is recorded, its sound plays
            // once, and the object is destroyed within 2.5 seconds.
            Assert.True(WalkTo(Levels.coinPosition, () => Save.coinCount > 0));
            Assert.Equal(1, Save.coinCount);
            Assert.Equal(new[] { Levels.coinId }, Save.coinsCollected);
            Assert.Equal(1, coin.GetComponent<AudioSource>().playCount);
            Assert.True(Host.RunUntil(() => coin == null, 2.5f));

            Load("level1");
            // After a reload the collected coin is absent and the count of 1 is kept.
            Assert.True(Levels.coin == null);
            Assert.Equal(1, Save.coinCount);
        }

        static HatThief BuildThiefScene()
        {
            HatThief thief = null;
            Host.BuildScene("thief", () =>
            {
                Levels.BuildLevel1();
                var tree = Wire.Obj<ThiefTree>("Thief Tree");
                // The tree stands one unit behind the thief on z, with its two branches as
                // children.
                tree.transform.position = thiefPosition + new Vector3(0, 0, -1);
                tree.leftBranch = Wire.Obj("Left Branch", tree.transform).transform;
                tree.rightBranch = Wire.Obj("Right Branch", tree.transform).transform;
                thief = Wire.Obj<HatThief>("Hat Thief");
                thief.transform.position = thiefPosition;
                var box = thief.gameObject.AddComponent<BoxCollider>();
                box.isTrigger = true;
                // The trigger is 2 wide, 5 high and 0.5 deep, and walking to thiefPosition enters
                // it.
                box.size = new Vector3(2, 5, 0.5f);
                thief.tree = tree;
            });
            return thief;
        }

        [Fact]
        public void HatThiefTakesTheWornHatForGoodAndBreakSplitsItAndDropsTheHead()
        {
            Save.hatStates[0] = HatState.Found;
            // Hat 0 is set found and worn before the scene is built, so after one frame the player
            // wears it.
            Save.currentHat = 0;
            HatThief thief = BuildThiefScene();
            Host.Frame();
            Hat hat = WornHat;
            int steals = 0;
            thief.onSteal.AddListener(() => steals++);
            // The walk ends once the tree holds a hat.
            Assert.True(WalkTo(thiefPosition, () => thief.tree.hat != null));
            Assert.Same(hat, thief.tree.hat);
            Assert.Equal(1, steals);
            // The stolen hat is marked Lost, moved under the thief and off the player, and 0.4
            // seconds later sits at the thief's origin.
            Assert.Equal(HatState.Lost, Save.hatStates[0]);
            Assert.Same(thief.transform, hat.transform.parent);
            Assert.Null(WornHat);
            Host.Run(0.4f);
            Assert.Equal(Vector3.zero, hat.transform.localPosition);

            // BreakHat hides the full model, moves each half to its branch and plays the hat sound
            // once.
            thief.tree.BreakHat();
            Assert.False(hat.fullModel.gameObject.activeSelf);
            Assert.Same(thief.tree.leftBranch, hat.leftHalf.parent);
            Assert.Same(thief.tree.rightBranch, hat.rightHalf.parent);
            Assert.Equal(1, hat.aud.playCount);
            Host.Frame();
            // On the next frame the player is blocked during the sigh_head_drop animation, and is
            // free again 1.4 seconds later.
            Assert.True(Player.blocked);
            Assert.True(Player.anim.GetCurrentAnimatorStateInfo(0).IsName("sigh_head_drop"));
            Host.Run(1.4f);
            Assert.False(Player.blocked);

            Load("level1");
            // The lost hat stays gone after a reload.
            Assert.Null(WornHat);
        }

        [Fact]
        public void RoadSignDialogueBlocksThePlayerUntilItEndsAndClearsTheSelection()
        {
            Load("level1");
            var runner = GameManager.instance.dialogueRunner;
            // A menu button is selected first, so the test can check that the dialogue clears the
            // selection.
            EventSystem.current.SetSelectedGameObject(Menu.transform.Find("First Menu/Hats").gameObject);
            ApproachSign();
            // Press and release are a frame apart; the runner blocks the player from the press
            // onward.
            Action("Interact").Press();
            Assert.Contains(runner, Player.blockers);
            Host.Frame();
            Action("Interact").Release();
            Assert.True(runner.IsDialogueRunning);
            // The dialogue ends within a second after showing exactly the sign's lines; the player
            // is unblocked one frame later.
            Assert.True(Host.RunUntil(() => !runner.IsDialogueRunning, 1));
            Assert.Equal(Levels.signLines, runner.shownLines);
            Assert.Null(Selected);
            Host.Frame();
            Assert.False(Player.blocked);
        }

        [Fact]
        public void SpecialActionReachesTheLastInteractedTriggersKeyedEvent()
        {
            Load("level1");
            var runner = GameManager.instance.dialogueRunner;
            int waves = 0;
            var wave = new UnityEvent();
            wave.AddListener(() => waves++);
            // The sign's actions are replaced by a single event keyed "wave".
            Levels.signTrigger.specialActions = new GenericDictionary<string, UnityEvent>();
            Levels.signTrigger.specialActions.Add("wave", wave);

            // Before any interaction the command has nowhere to go.
            runner.AddNode("Idle", "<<specialAction wave>>");
            GameManager.instance.RunDialogue("Idle");
            Host.Run(0.1f);
            Assert.Equal(0, waves);

            // The sign node now runs the known key "wave" and then an unknown key.
            runner.AddNode(Levels.signNode, "<<specialAction wave>>", "<<specialAction unknown>>");
            ApproachSign();
            Press("Interact");
            Host.Run(0.1f);
            Assert.Same(Levels.signTrigger, GameManager.instance.lastInteraction);
            Assert.Equal(1, waves);
            // The unknown key raises KeyNotFoundException, the only exception recorded; clearing
            // it leaves Debug.exceptions empty, the state Restart asserts before a relaunch.
            Assert.IsType<KeyNotFoundException>(Debug.exceptions.Single());
            Debug.exceptions.Clear();
        }

        static Arcade BuildArcadeScene()
        {
            Arcade arcade = null;
            Host.BuildScene("arcade", () =>
            {
                Levels.BuildLevel1();
                arcade = Wire.Obj<Arcade>("Arcade");
                arcade.transform.position = cabinetPosition;
                Transform a = arcade.transform;
                arcade.cineCam = Wire.Obj<CinemachineCamera>("Arcade Camera", a);
                arcade.cineCam.Priority = 20;
                // The camera holds priority 20 but starts disabled; the tests track the round
                // through Enabled.
                arcade.cineCam.Priority.Enabled = false;
                arcade.gameVolume = Wire.Obj<Volume>("Arcade Volume", a);
                arcade.gameVolume.weight = 0;
                Transform screen = Wire.Obj("Screen", a).transform;
                // The screen is 1.5 units above the cabinet, and the round's objects are laid out
                // in its local x and y.
                screen.localPosition = new Vector3(0, 1.5f, 0);

                // The round player starts inactive, and a round activates it.
                var player = Wire.Obj<ArcadePlayer>("Arcade Player", screen, false);
                player.arcade = arcade;
                player.aud = player.gameObject.AddComponent<AudioSource>();
                player.rend = player.gameObject.AddComponent<SpriteRenderer>();
                // Two walk frames, with a footstep only on the second.
                player.walkCycle = new[] { new ArcadePlayer.WalkFrame(), new ArcadePlayer.WalkFrame { footstep = true } };
                player.moveSpeed = 4;
                player.gameObject.AddComponent<CircleCollider2D>().radius = 0.3f;
                // The kinematic Rigidbody2D lets its circle collider touch the tree's trigger
                // without any physics push.
                player.gameObject.AddComponent<Rigidbody2D>().isKinematic = true;

                // A slow tree in the far corner: the round lasts until the player walks into it.
                var tree = Wire.Obj<ArcadeTree>("Arcade Tree", screen);
                // The tree is tagged "Tree".
                tree.tag = "Tree";
                tree.transform.localPosition = new Vector3(4, 3, 0);
                tree.target = player;
                tree.arcade = arcade;
                tree.chaseSpeed = 0.5f;
                tree.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;

                arcade.arcadePlayer = player;
                arcade.trees = new[] { tree };
                // These display objects start inactive; realTreeCircle is a root object that the
                // test waits on once the round ends.
                arcade.title = Wire.Obj("Title", screen, false).transform;
                arcade.gameOver = Wire.Obj("Game Over", screen, false).transform;
                arcade.deathSound = Wire.Obj<AudioSource>("Death Sound", a);
                arcade.deathSound.clip = new AudioClip { name = "arcade death" };
                arcade.scoreboard = Wire.Obj<TextMeshPro>("Score", screen, false);
                arcade.finalScoreScreen = Wire.Obj("Final Score", screen, false);
                arcade.finalScoreDisplay = Wire.Obj<TextMeshPro>("Number", arcade.finalScoreScreen.transform);
                arcade.realTreeCircle = Wire.Obj("Real Tree Circle", null, false);

                // The cabinet reads the "arcade" node, which plays only with a coin; the nodes'
                // specialAction commands reach the cabinet's keyed events.
                var trigger = Wire.Obj<InteractionTrigger>("Interaction", a);
                trigger.promptLabel = "Play";
                var sphere = trigger.gameObject.AddComponent<SphereCollider>();
                sphere.isTrigger = true;
                sphere.radius = 1.5f;
                var node = arcade.gameObject.AddComponent<RoadSign>();
                Wire.Set(node, "dialogueNode", "arcade");
                trigger.onInteract.AddListener(node.ReadSign);
                trigger.specialActions = new GenericDictionary<string, UnityEvent>();
                // Each key maps a dialogue command to one cabinet method: "play" to StartPlaying,
                // "replay" to Replay, and "stop" to StopPlaying.
                foreach (var (key, action) in new (string, UnityAction)[] { ("play", arcade.StartPlaying), ("replay", arcade.Replay), ("stop", arcade.StopPlaying) })
                {
                    trigger.specialActions.Add(key, new UnityEvent());
                    trigger.specialActions[key].AddListener(action);
                }
                arcade.interaction = trigger;
                var runner = GameManager.instance.dialogueRunner;
                // Only the hasCoin() branch runs play; without a coin the node shows a single
                // line.
                runner.AddNode("arcade", "<<if hasCoin()>>", "<<specialAction play>>", "<<else>>", "You need a coin to play.", "<<endif>>");
                // By default the replay prompt ends with stop; the replay test replaces this node
                // with one that runs replay.
                runner.AddNode("replayArcade", "Play again?", "<<specialAction stop>>");
            });
            return arcade;
        }

        static Arcade StartArcade(int coins)
        {
            // The coin count is set before the build, so the arcade node's hasCoin() check sees
            // it.
            Save.coinCount = coins;
            Arcade arcade = BuildArcadeScene();
            Approach(cabinetPosition);
            Press("Interact");
            return arcade;
        }

        static void SteerIntoTree(Arcade arcade)
        {
            Assert.True(Host.RunUntil(() =>
            {
                // Uses local x and y on the screen, since the round runs in that plane.
                Vector3 d = arcade.trees[0].transform.localPosition - arcade.arcadePlayer.transform.localPosition;
                Action("Move").SetValue(new Vector2(d.x, d.y).normalized);
                // Move is kept pointed at the tree until the round player dies, for up to 5
                // seconds.
                return arcade.arcadePlayer.dead;
            }, 5));
            Action("Move").SetValue(Vector2.zero);
        }

        [Fact]
        public void ArcadeRoundCostsACoinScoresUntilATreeHitAndStoppingKillsThePlayer()
        {
            Arcade arcade = StartArcade(1);
            PlayerController player = Player;
            // Playing spends the only coin.
            Assert.Equal(0, Save.coinCount);
            // The cabinet enables its camera and blocks the player; its volume reaches full weight
            // within 0.6 seconds.
            Assert.True(arcade.cineCam.Priority.Enabled);
            Assert.Contains(arcade, player.blockers);
            Host.Run(0.6f);
            Assert.Equal(1, arcade.gameVolume.weight);

            Assert.True(Host.RunUntil(() => arcade.arcadePlayer.gameObject.activeSelf, 5));
            Assert.True(arcade.trees[0].gameObject.activeSelf);
            Host.Run(1.5f);
            // After 1.5 seconds of play the score reads "SCORE 1".
            Assert.Equal("SCORE 1", arcade.scoreboard.text);
            Vector3 start = player.transform.position;
            SteerIntoTree(arcade);
            // The real player stays put while Move drives the round, because the cabinet blocks
            // it.
            Assert.True((start - player.transform.position).magnitude < 0.01f);
            string score = arcade.scoreboard.text;
            Host.Run(0.6f);
            // 0.6 seconds after the hit, the round player is hidden and the death sound has played
            // once.
            Assert.False(arcade.arcadePlayer.gameObject.activeSelf);
            Assert.Equal(1, arcade.deathSound.playCount);

            var runner = GameManager.instance.dialogueRunner;
            Assert.True(Host.RunUntil(() => arcade.realTreeCircle.activeSelf, 5));
            Assert.Contains("Play again?", runner.shownLines);
            // The final score screen shows the same number as the scoreboard.
            Assert.Equal(score, arcade.scoreboard.text);
            Assert.Equal(score, "SCORE " + arcade.finalScoreDisplay.text);
            // Once the round is over, the cabinet disables its interaction and camera, hides the
            // tree, fades its volume out and unblocks the player.
            Assert.False(arcade.interaction.enabled);
            Assert.False(arcade.cineCam.Priority.Enabled);
            Assert.False(arcade.trees[0].gameObject.activeSelf);
            Host.Run(0.6f);
            Assert.Equal(0, arcade.gameVolume.weight);
            Assert.False(player.blocked);
            // The player dies between 2.8 and 3.0 seconds after that.
            Host.Run(2.8f);
            Assert.False(player.dead);
            Host.Run(0.2f);
            Assert.True(player.dead);
        }

        [Fact]
        public void ArcadeReplayStartsANewRoundWithoutAnotherCoin()
        {
            Arcade arcade = StartArcade(1);
            // The replay prompt now runs replay in place of stop.
            GameManager.instance.dialogueRunner.AddNode("replayArcade", "<<specialAction replay>>");
            Assert.True(Host.RunUntil(() => arcade.arcadePlayer.gameObject.activeSelf, 5));
            Vector3 treeStart = arcade.trees[0].transform.position;
            SteerIntoTree(arcade);
            Assert.True(Host.RunUntil(() => !arcade.arcadePlayer.gameObject.activeSelf, 1));
            // Within 10 seconds a new round starts with the player alive, the final score hidden
            // and the tree back at its start.
            Assert.True(Host.RunUntil(() => arcade.arcadePlayer.gameObject.activeSelf, 10));
            Assert.False(arcade.arcadePlayer.dead);
            Assert.False(arcade.finalScoreScreen.activeSelf);
            Assert.Equal(treeStart, arcade.trees[0].transform.position);
            // The replay costs no coin, and the cabinet still blocks the player.
            Assert.Equal(0, Save.coinCount);
            Assert.Contains(arcade, Player.blockers);
            Host.Run(1.1f);
            Assert.Equal("SCORE 1", arcade.scoreboard.text);
        }

        [Fact]
        public void ArcadeWithoutACoinDoesNotStart()
        {
            // With no coin the node shows its refusal line, and nothing in the round is started.
            Arcade arcade = StartArcade(0);
            Host.Run(5);
            Assert.Contains("You need a coin to play.", GameManager.instance.dialogueRunner.shownLines);
            Assert.Equal(0, Save.coinCount);
            Assert.False(arcade.cineCam.Priority.Enabled);
            Assert.False(arcade.arcadePlayer.gameObject.activeSelf);
            Assert.False(Player.blocked);
        }
    }
}
