/*
 * Plays through whole level flows: scene setup, checkpoints and the save file, death and respawn,
 * replay mode, the end scene and the peak sequence. The helpers steer the player through the Move
 * action, kill it with Kill, and read slot 0's JSON straight from disk. Scenes built with
 * Host.BuildScene keep their name, so Load and respawns rebuild them. The static fields are filled
 * by those build lambdas and read by the tests afterwards, so the build must run before they are
 * used.
 */
using System;
using System.IO;
using System.Linq;
using Example;
using MoreMountains.Feedbacks;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests
{
    public class LevelFlowTests : GameTest
    {
        string SavePath => Path.Combine(dataDir, "save_0.json");

        /// <summary>
        /// This reads the file on each call, so assertions see what was actually written rather
        /// than the in-memory PlayerData.
        /// </summary>
        PlayerData Saved() => JsonUtility.FromJson<PlayerData>(File.ReadAllText(SavePath));

        /// <summary>
        /// A checkpoint's Flag child is shown only on the checkpoint the save currently points at.
        /// </summary>
        static GameObject Flag(Checkpoint checkpoint) => checkpoint.transform.Find("Flag").gameObject;

        /// <summary>Steers the player toward target with the Move action until done().</summary>
        static void WalkTo(Vector3 target, Func<bool> done, float maxSeconds = 20)
        {
            var move = Action("Move");
            bool ok = Host.RunUntil(() =>
            {
                if (done()) return true;
                Vector3 d = target - PlayerController.instance.transform.position;
                // Within 0.05 m on the ground plane the stick is released rather than normalizing
                // a near-zero vector, which would jitter around the target.
                move.SetValue(new Vector2(d.x, d.z).magnitude > 0.05f ? new Vector2(d.x, d.z).normalized : Vector2.zero);
                return false;
            }, maxSeconds);
            // The stick is zeroed afterwards so later steps don't keep walking.
            move.SetValue(Vector2.zero);
            Assert.True(ok, $"player stopped at {PlayerController.instance.transform.position}");
        }

        static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.05f, $"{actual} is not {expected}");

        /// <summary>Kills the player and runs until the respawned scene stands.</summary>
        static void DieAndRespawn()
        {
            var dead = PlayerController.instance;
            dead.Kill();
            // Respawning creates a new PlayerController. Death lowers the music pitch, so the wait
            // also covers its return to 1.
            Assert.True(Host.RunUntil(() => PlayerController.instance != dead && GameManager.instance.musicSource.pitch == 1, 5));
        }

        static Checkpoint second;

        /// <summary>Level 1 with a second checkpoint between the first and the level end.</summary>
        static void LoadTwoCheckpoints() => Host.BuildScene("twoCheckpoints", () =>
        {
            Levels.BuildLevel1();
            // The order of the checkpoints array gives the indices, 0 and 1, that the saved
            // checkpoint field holds.
            second = Levels.BuildCheckpoint(new Vector3(0, 0, 9));
            Levels.sceneStuff.checkpoints = new[] { Levels.checkpoint, second };
        });

        [Fact]
        public void SceneStuffSetsUpEachLevel()
        {
            Load("level1");
            var gm = GameManager.instance;
            var confiner = gm.cineCam.GetComponent<CinemachineConfiner3D>();
            Assert.Equal(0, gm.currentLevel);
            Assert.Equal("Camera Bounds", confiner.BoundingVolume.name);
            Assert.Equal(30, gm.cineCam.transform.eulerAngles.x, 3);
            Assert.Equal(15, gm.cineCam.GetComponent<CinemachinePositionComposer>().CameraDistance);
            Assert.Equal("forest music", gm.musicSource.clip.name);
            // Reloading the same level below must leave playCount at 1, because the track does not
            // restart. Switching to level 2 plays the new track, raising it to 2.
            Assert.Equal(1, gm.musicSource.playCount);
            Assert.False(Levels.challengeTraps.activeSelf);

            Load("level1");
            Assert.Equal(1, gm.musicSource.playCount);

            // With the challenge flag set, the level's challenge traps are switched on.
            PlayerData.activeFile.kaizo = true;
            Load("level2");
            Assert.Equal(1, gm.currentLevel);
            Assert.True(confiner.BoundingVolume != null);
            Assert.Equal("grove music", gm.musicSource.clip.name);
            Assert.Equal(2, gm.musicSource.playCount);
            Assert.True(Levels.challengeTraps.activeSelf);
        }

        [Fact]
        public void CheckpointsAreMarkedSavedAndRespawnedAt()
        {
            // A death in level 2 pads level 1's row for level 2's one checkpoint.
            Load("level2");
            DieAndRespawn();
            LoadTwoCheckpoints();
            Host.Frame();
            // Reaching the first checkpoint is the first thing that writes the save, so the file's
            // appearance marks it.
            WalkTo(Levels.checkpointPosition + Vector3.forward, () => File.Exists(SavePath));
            Assert.Equal(0, Saved().checkpoint);
            Assert.True(Flag(Levels.checkpoint).activeSelf);
            Assert.False(Flag(second).activeSelf);

            WalkTo(second.transform.position + Vector3.forward, () => Saved().checkpoint == 1);
            Assert.False(Flag(Levels.checkpoint).activeSelf);
            Assert.True(Flag(second).activeSelf);

            DieAndRespawn();
            Assert.Equal("twoCheckpoints", SceneName);
            // The respawn rebuilds the same built scene and places the player at the saved
            // checkpoint's respawn point.
            Near(second.respawnPt.position, PlayerController.instance.transform.position);
            Assert.True(Flag(second).activeSelf);
            Assert.False(Flag(Levels.checkpoint).activeSelf);
            // Judging by these rows, each level's row has one slot per checkpoint plus one, and a
            // death counts at index checkpoint + 1. Here a death after checkpoint 1 lands at index
            // 2; in level 1, with no checkpoint, a death lands at index 0.
            Assert.Equal(new[] { 0, 0, 1 }, PlayerData.activeFile.deaths[0].counts);

            // Replaying, an earlier checkpoint neither ends the replay nor overwrites the save.
            GameManager.instance.replayMode = true;
            // Walking back through the first checkpoint sets the in-memory checkpoint to 0, while
            // the file keeps 1.
            WalkTo(Levels.checkpointPosition + Vector3.back, () => PlayerData.activeFile.checkpoint == 0);
            Assert.True(GameManager.instance.replayMode);
            Assert.Equal(1, Saved().checkpoint);
        }

        [Fact]
        public void DeathRagdollsThePlayerRecordsItAndReloadsTheLevel()
        {
            Load("level1");
            var gm = GameManager.instance;
            var player = PlayerController.instance;
            int deaths = 0;
            player.onDeath.AddListener(() => deaths++);
            player.Kill();
            player.Kill();
            // The second Kill on an already dead player raises no second onDeath.
            Assert.Equal(1, deaths);
            Assert.Equal(0.7f, gm.musicSource.pitch);
            gm.audioMixer.GetFloat("MusicPitch", out float mixerPitch);
            // The mixer pitch is 1 / 0.7, which is about 1.4285715, the inverse of the lowered
            // music pitch.
            Assert.Equal(1.4285715f, mixerPitch);
            Assert.Equal(RootMotion.Dynamics.PuppetMaster.State.Dead, player.ragdoll.puppet.state);
            Assert.True(player.rb.isKinematic);
            Assert.False(player.col.enabled);
            // A death is only written into the deaths rows at respawn, not at Kill.
            Assert.Empty(PlayerData.activeFile.deaths);

            DieAndRespawn();
            // The old player object has been destroyed, so Unity's equality reports it as null.
            Assert.True(player == null);
            Assert.False(PlayerController.instance.dead);
            Near(Levels.playerStart, PlayerController.instance.transform.position);
            gm.audioMixer.GetFloat("MusicPitch", out mixerPitch);
            Assert.Equal(1f, mixerPitch);
            Assert.Equal(new[] { 1, 0 }, PlayerData.activeFile.deaths[0].counts);

            Load("level2");
            DieAndRespawn();
            Assert.Equal("level2", SceneName);
            Assert.Equal(new[] { 1, 0 }, PlayerData.activeFile.deaths[1].counts);
            // DeathCount(null) is 1 here, matching level 2's row alone rather than the two deaths
            // across both levels.
            Assert.Equal(1, PlayerData.activeFile.DeathCount(null));

            GameManager.instance.Save();
            PlayerData.activeFile = null;
            // Clearing activeFile and loading slot 0 proves that both rows survive the round trip
            // through the save file.
            GameManager.instance.Load(0);
            Assert.Equal(new[] { 1, 0 }, PlayerData.activeFile.deaths[0].counts);
            Assert.Equal(new[] { 1, 0 }, PlayerData.activeFile.deaths[1].counts);
        }

        [Fact]
        public void RespawnObjectsFollowTheCheckpointsDeathCountOrChallengeMode()
        {
            GameObject early = null, late = null;
            GameObject[] options = null;
            // Checkpoint 0 puts the player at the level's checkpoint, the one the changers and
            // switcher key on.
            PlayerData.activeFile.checkpoint = 0;
            Host.BuildScene("respawnObjects", () =>
            {
                Levels.BuildLevel1();
                early = Wire.Obj("Early");
                late = Wire.Obj("Late");
                Wire.Obj<RespawnChanger>("Changer").respawnChanges = new[]
                {
                    new RespawnChanger.RespawnChange { deathNumber = 0, ob = early, checkpoint = Levels.checkpoint },
                    new RespawnChanger.RespawnChange { deathNumber = 2, ob = late, checkpoint = Levels.checkpoint },
                };
                options = new[] { Wire.Obj("Option 0"), Wire.Obj("Option 1"), Wire.Obj("Option 2") };
                var switcher = Wire.Obj<RespawnSwitcher>("Switcher");
                Wire.Set(switcher, "checkpoint", Levels.checkpoint);
                Wire.Set(switcher, "options", options);
            });
            Host.Frame();
            void Expect(bool lateShown, int option)
            {
                Assert.True(early.activeSelf);
                Assert.Equal(lateShown, late.activeSelf);
                Assert.Equal(option, Array.FindIndex(options, o => o.activeSelf));
                // Exactly one option may be active at a time.
                Assert.Single(options, o => o.activeSelf);
            }
            Expect(false, 0);
            DieAndRespawn();
            Expect(false, 1);
            DieAndRespawn();
            Expect(true, 2);
            DieAndRespawn();
            // With three options the switcher cycles by death count: deaths 0, 1, 2 and 3 show
            // options 0, 1, 2 and 0. Late appears from death 2 on.
            Expect(true, 0);
            Assert.Equal(3, PlayerData.activeFile.DeathCount(Levels.checkpoint));

            PlayerData.activeFile.kaizo = true;
            Load("respawnObjects");
            // In challenge mode, a fresh load already shows the late object and the last option.
            Expect(true, 2);
        }

        [Fact]
        public void TheLevelEndSavesAndLoadsTheNextLevelOnce()
        {
            Load("level1");
            PlayerData.activeFile.checkpoint = 0;
            WalkTo(Levels.levelEndPosition + Vector3.forward, () => GameManager.instance.currentLevel == 1);
            // A second NextLevel call while the load is under way must not start another load; the
            // extra second after reaching level 2 checks that none followed.
            GameManager.instance.NextLevel();
            Assert.Equal(1, Saved().levelReached);
            // The save moves to level 1 with its checkpoint reset to -1, meaning none.
            Assert.Equal(-1, Saved().checkpoint);
            Assert.True(Host.RunUntil(() => SceneName == "level2" && GameManager.instance.fadeout.alpha == 0, 3));
            Host.Run(1);
            Assert.Equal("level2", SceneName);
            Assert.Equal(1, GameManager.instance.currentLevel);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public void ReplayModeSavesOnlyOnceThePlayerIsBackAtTheFurthestLevel(int levelReached)
        {
            PlayerData.activeFile.levelReached = levelReached;
            GameManager.instance.replayMode = true;
            Load("level1");
            WalkTo(Levels.checkpointPosition + Vector3.forward, () => PlayerData.activeFile.checkpoint == 0);
            // A checkpoint in level 1 saves only when level 1 is the furthest level reached.
            Assert.Equal(levelReached == 0, File.Exists(SavePath));
            WalkTo(Levels.levelEndPosition + Vector3.forward, () => SceneName == "level2");
            // Reaching level 2 ends replay mode and saves (levelReached 1) unless the file is
            // already past level 2.
            Assert.Equal(levelReached > 1, GameManager.instance.replayMode);
            Assert.Equal(levelReached <= 1, File.Exists(SavePath));
            if (levelReached <= 1) Assert.Equal(1, Saved().levelReached);
        }

        [Fact]
        public void ASavedCheckpointPastTheScenesListIsIgnored()
        {
            PlayerData.activeFile.checkpoint = 3;
            Load("level1");
            // A checkpoint index of 3 points past the scene's one checkpoint, so the player starts
            // at the level start and no flag shows.
            Near(Levels.playerStart, PlayerController.instance.transform.position);
            Assert.False(Flag(Levels.checkpoint).activeSelf);
            WalkTo(Levels.checkpointPosition + Vector3.forward, () => File.Exists(SavePath));
            Assert.True(Flag(Levels.checkpoint).activeSelf);
            Assert.Equal(0, Saved().checkpoint);
        }

        static string Selected => EventSystem.current.currentSelectedGameObject.name;

        static void Submit(string button)
        {
            // Continue is reached by moving up and every other button by moving down. The loop is
            // capped at 8 moves so a missing button fails the assert instead of looping forever.
            for (int i = 0; i < 8 && Selected != button; i++) EventSystem.current.Move(button == "Continue" ? MoveDirection.Up : MoveDirection.Down);
            Assert.Equal(button, Selected);
            EventSystem.current.Submit();
            // One frame lets the UI react to the submit.
            Host.Frame();
        }

        /// <summary>Walks into the end scene's trigger; the player turns and waves until the tree hits and the end screen shows.</summary>
        static void ReachTheEndScreen()
        {
            Load("end");
            // The end trigger disables PlayerController, which marks arrival.
            WalkTo(EndScene.triggerPosition, () => !PlayerController.instance.enabled, 10);
            Assert.True(Host.RunUntil(() => PlayerController.instance.anim.GetCurrentAnimatorStateInfo(0).IsName("wave_hand"), 1));
            // The player turns to face 180° in yaw before the wave.
            Assert.Equal(180, PlayerController.instance.transform.eulerAngles.y, 1);
            Assert.True(Host.RunUntil(() => EndScene.screen.gameObject.activeSelf, 10));
            // This extra frame lets the end screen select its first button.
            Host.Frame();
        }

        [Fact]
        public void TheEndingPlaysThroughTheEndScreenToTheAfterlife()
        {
            ReachTheEndScreen();
            EndSequence sequence = EndScene.sequence;
            EndScreen screen = EndScene.screen;
            Assert.False(PlayerController.instance.gameObject.activeSelf);
            Assert.True(sequence.corpse.activeSelf);
            Assert.True(sequence.cineCam.gameObject.activeSelf);
            Assert.False(sequence.GetComponent<LinearFlyTree>().enabled);
            Assert.False(GameManager.instance.musicSource.isPlaying);
            Assert.Equal("Continue", Selected);
            Assert.True(screen.baseGameMessage.activeSelf);
            Assert.False(screen.kaizoMessage.activeSelf);
            // Finishing the base game unlocks challenge mode in the shared data, which is also
            // written to sharedData.json on disk.
            Assert.True(PlayerData.sharedData.kaizoModeUnlocked);
            Assert.Contains("\"kaizoModeUnlocked\": true", File.ReadAllText(Path.Combine(dataDir, "sharedData.json")));

            Submit("Credits");
            Assert.True(EndScene.credits.gameObject.activeSelf);
            Assert.Equal("Back", Selected);
            EventSystem.current.Submit();
            Assert.False(EndScene.credits.gameObject.activeSelf);
            Assert.Equal("Continue", Selected);

            Submit("Newsletter");
            Submit("Wishlist");
            // Newsletter and Wishlist each open a different URL.
            Assert.Equal(2, Application.openedUrls.Distinct().Count());
            Submit("Quit");
            // The quit request is only recorded here; the screen stays, so Continue can still be
            // pressed.
            Assert.True(Application.quitRequested);

            Submit("Continue");
            Assert.False(screen.gameObject.activeSelf);
            Assert.True(sequence.aud.isPlaying);
            Assert.True(sequence.anim.isPlaying);

            // The ending clip's events fade out, then load the level after the end, where the player wakes up.
            Host.Run(2.9f);
            Assert.Equal("end", SceneName);
            // After 2.9 s the scene is still the end scene, with the fade nearly opaque.
            Assert.True(GameManager.instance.fadeout.alpha > 0.9f);
            Assert.True(Host.RunUntil(() => SceneName == "afterlife" && PlayerController.instance != null, 1));
            // The save now records level 3, the level after the end.
            Assert.Equal(3, Saved().levelReached);
            Host.Frame();
            // The player is blocked on waking and is released within six seconds.
            Assert.True(PlayerController.instance.blocked);
            Assert.True(Host.RunUntil(() => !PlayerController.instance.blocked, 6));
        }

        [Fact]
        public void AChallengeFileSeesItsOwnMessageAndRestartsAtTheFirstScene()
        {
            PlayerData.activeFile.kaizo = true;
            ReachTheEndScreen();
            Assert.False(EndScene.screen.baseGameMessage.activeSelf);
            Assert.True(EndScene.screen.kaizoMessage.activeSelf);
            // A challenge-mode ending leaves the challenge unlock off in the shared data.
            Assert.False(PlayerData.sharedData.kaizoModeUnlocked);
            Submit("Main Menu");
            Assert.True(Host.RunUntil(() => SceneName == "mainMenu", 2));
        }

        static Angel angel;
        static FallingSequence fall;
        static PeakFallZone zone;
        static CinemachineCamera focusCam;
        static GameObject rightWall;
        static MMF_Player angelHit;

        /// <summary>A ledge with the player, the angel that later knocks it off, the fall that follows, and a fall zone to the left.</summary>
        static void LoadPeak() => Host.BuildScene("peak", () =>
        {
            Boot.Build();
            Wire.Obj<SceneStuff>("Scene Stuff").checkpoints = new Checkpoint[0];
            var ledge = Wire.Obj<BoxCollider>("Ledge");
            ledge.size = new Vector3(12, 1, 6);
            ledge.transform.position = new Vector3(0, -0.5f, 0);
            Levels.BuildPlayer(Vector3.zero);

            fall = Wire.Obj<FallingSequence>("Falling Sequence");
            fall.fallCam = Wire.Obj<CinemachineCamera>("Fall Camera", fall.transform);
            fall.fallCam.Priority = new PrioritySettings { Value = 30 };
            fall.fade = Wire.UI<CanvasGroup>("Fade", Wire.Canvas("Canvas", null).transform);
            fall.fade.alpha = 0;

            angel = Wire.Obj<Angel>("Angel");
            angel.transform.position = new Vector3(3, 0, 0);
            angel.gameObject.AddComponent<BoxCollider>().center = new Vector3(0, 1, 0);
            angel.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            focusCam = Wire.Obj<CinemachineCamera>("Focus Camera");
            focusCam.Priority = 10;
            Wire.Set(angel, "focusCam", focusCam);
            Wire.Set(angel, "rightWall", rightWall = Wire.Obj("Right Wall"));
            Wire.Set(angel, "feedback", angelHit = Wire.Obj<MMF_Player>("Hit Feedbacks", angel.transform));
            Wire.Set(angel, "anim", angel.gameObject.AddComponent<Animator>());
            Wire.Set(angel, "fallingSequence", fall);

            zone = Wire.Obj<PeakFallZone>("Fall Zone");
            zone.transform.position = new Vector3(-4, 1, 0);
            zone.cam = Wire.Obj<CinemachineCamera>("Zone Camera", zone.transform);
            zone.cam.Priority = new PrioritySettings { Value = 30 };
            var box = zone.gameObject.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(1, 3, 6);
            zone.gameObject.AddComponent<SimpleTriggerEvent>().onTrigger.AddListener(zone.Fall);
        });

        [Fact]
        public void TheAngelFliesOffThenKnocksThePlayerOffAndTheFallLoadsTheEnd()
        {
            LoadPeak();
            // Timeline: after about 3 s the angel flies, by 6 s its focus camera drops to priority
            // -1, and by 13 s it has risen to y = 30.
            Host.Run(3.1f);
            Assert.True(angel.GetComponent<Animator>().GetBool("fly"));
            Host.Run(3);
            Assert.Equal(-1, (int)focusCam.Priority);
            Host.Run(7);
            Assert.Equal(30, angel.transform.position.y, 1);

            var player = PlayerController.instance;
            angel.Sabotage();
            // After Sabotage the player survives 4.9 s behind the right wall and dies within the
            // next second. The wall is then removed and the hit feedback plays once.
            Host.Run(4.9f);
            Assert.False(player.dead);
            Assert.True(rightWall.activeSelf);
            Assert.True(Host.RunUntil(() => player.dead, 1));
            Assert.False(rightWall.activeSelf);
            Assert.False(player.autoRespawn);
            Assert.Equal(1, angelHit.playCount);
            Host.Frame();
            // One frame after the hit, every ragdoll body moves at 20 along +x.
            Assert.All(player.ragdoll.rigidbodies, body => Assert.Equal(20, body.linearVelocity.x, 1));

            Host.Run(1.6f);
            Assert.True(fall.fallCam.Priority.Enabled);
            Assert.True(Host.RunUntil(() => fall.fade.alpha == 1, 6));
            Assert.True(Host.RunUntil(() => SceneName == "end", 1));
            // The peak death turns off autoRespawn, hands over to the fall camera and fade, then
            // loads the end scene, and it records no death.
            Assert.Empty(PlayerData.activeFile.deaths);
        }

        [Fact]
        public void TheFallZoneKillsThePlayerWithoutARespawn()
        {
            LoadPeak();
            var player = PlayerController.instance;
            WalkTo(zone.transform.position, () => player.dead, 5);
            Assert.True(zone.cam.Priority.Enabled);
            Host.Run(3);
            // Three seconds on, the same player instance remains because the fall zone kills
            // without respawning, and no death is recorded.
            Assert.Same(player, PlayerController.instance);
            Assert.Empty(PlayerData.activeFile.deaths);
        }
    }
}
