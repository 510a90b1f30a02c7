using System;
using System.IO;
using System.Linq;
using Example;
using MoreMountains.Feedbacks;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class LevelFlowTests : GameTest
    {
        string SavePath => Path.Combine(dataDir, "save_0.json");

        PlayerData Saved() => JsonUtility.FromJson<PlayerData>(File.ReadAllText(SavePath));

        static GameObject Flag(Checkpoint checkpoint) => checkpoint.transform.Find("Flag").gameObject;

        /// <summary>Steers the player toward target with the Move action until done().</summary>
        static void WalkTo(Vector3 target, Func<bool> done, float maxSeconds = 20)
        {
            var move = Action("Move");
            bool ok = Host.RunUntil(() =>
            {
                if (done()) return true;
                Vector3 d = target - PlayerController.instance.transform.position;
                move.SetValue(new Vector2(d.x, d.z).magnitude > 0.05f ? new Vector2(d.x, d.z).normalized : Vector2.zero);
                return false;
            }, maxSeconds);
            move.SetValue(Vector2.zero);
            Assert.True(ok, $"player stopped at {PlayerController.instance.transform.position}");
        }

        /// <summary>Kills the player and runs until the respawned scene stands.</summary>
        static void DieAndRespawn()
        {
            var dead = PlayerController.instance;
            dead.Kill();
            Assert.True(Host.RunUntil(() => PlayerController.instance != dead && GameManager.instance.musicSource.pitch == 1, 5));
        }

        static Checkpoint second;

        /// <summary>Level 1 with a second checkpoint between the first and the level end.</summary>
        static void LoadTwoCheckpoints() => Host.BuildScene("twoCheckpoints", () =>
        {
            Levels.BuildLevel1();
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
            Assert.Equal(1, gm.musicSource.playCount);
            Assert.False(Levels.challengeTraps.activeSelf);

            Load("level1");
            Assert.Equal(1, gm.musicSource.playCount);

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
            LoadTwoCheckpoints();
            Host.Frame();
            WalkTo(Levels.checkpointPosition + Vector3.forward, () => File.Exists(SavePath));
            Assert.Equal(0, Saved().checkpoint);
            Assert.True(Flag(Levels.checkpoint).activeSelf);
            Assert.False(Flag(second).activeSelf);

            WalkTo(second.transform.position + Vector3.forward, () => Saved().checkpoint == 1);
            Assert.False(Flag(Levels.checkpoint).activeSelf);
            Assert.True(Flag(second).activeSelf);

            DieAndRespawn();
            Assert.Equal("twoCheckpoints", SceneName);
            Assert.Equal(second.respawnPt.position, PlayerController.instance.transform.position);
            Assert.True(Flag(second).activeSelf);
            Assert.False(Flag(Levels.checkpoint).activeSelf);
            Assert.Equal(new[] { 0, 0, 1 }, PlayerData.activeFile.deaths[0]);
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
            Assert.Equal(1, deaths);
            Assert.Equal(0.7f, gm.musicSource.pitch);
            gm.audioMixer.GetFloat("MusicPitch", out float mixerPitch);
            Assert.Equal(1.4285715f, mixerPitch);
            Assert.Equal(RootMotion.Dynamics.PuppetMaster.State.Dead, player.ragdoll.puppet.state);
            Assert.True(player.rb.isKinematic);
            Assert.False(player.col.enabled);
            Assert.Empty(PlayerData.activeFile.deaths);

            DieAndRespawn();
            Assert.True(player == null);
            Assert.False(PlayerController.instance.dead);
            Assert.Equal(Levels.playerStart, PlayerController.instance.transform.position);
            gm.audioMixer.GetFloat("MusicPitch", out mixerPitch);
            Assert.Equal(1f, mixerPitch);
            Assert.Equal(new[] { 1, 0 }, PlayerData.activeFile.deaths[0]);

            Load("level2");
            DieAndRespawn();
            Assert.Equal("level2", SceneName);
            Assert.Equal(new[] { 1, 0 }, PlayerData.activeFile.deaths[1]);
            Assert.Equal(1, PlayerData.activeFile.DeathCount(null));
        }

        [Fact]
        public void RespawnObjectsFollowTheCheckpointsDeathCountOrChallengeMode()
        {
            GameObject early = null, late = null;
            GameObject[] options = null;
            PlayerData.activeFile.checkpoint = 0;
            Action build = () =>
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
            };
            Host.BuildScene("respawnObjects", build);
            Host.Frame();
            void Expect(bool lateShown, int option)
            {
                Assert.True(early.activeSelf);
                Assert.Equal(lateShown, late.activeSelf);
                Assert.Equal(option, Array.FindIndex(options, o => o.activeSelf));
                Assert.Single(options, o => o.activeSelf);
            }
            Expect(false, 0);
            DieAndRespawn();
            Expect(false, 1);
            DieAndRespawn();
            Expect(true, 2);
            DieAndRespawn();
            Expect(true, 0);
            Assert.Equal(3, PlayerData.activeFile.DeathCount(Levels.checkpoint));

            PlayerData.activeFile.kaizo = true;
            Load("respawnObjects");
            Expect(true, 2);
        }
    }
}
