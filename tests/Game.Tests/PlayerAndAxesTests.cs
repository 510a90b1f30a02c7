/*
 * Exercises player movement, interaction prompts, ladders, trips, footsteps, death and each axe
 * variant, either in a named level loaded with Load or in a small level built in code by Scene.
 * Scene builds boot objects, a floor, a SceneStuff with an empty checkpoint list, whatever the
 * caller adds, and the player, then steps two frames. Box, Trigger and Pickup place colliders and
 * interaction triggers. Holding starts a scene with an axe pickup in front of the player and
 * presses Interact, so each axe test begins with that axe in hand. Tests drive input through Move
 * values and pressed actions, advance time with Host.Frame, Run and RunUntil, and assert on the
 * player's rigidbody, animator and PlayerData.activeFile.
 */
using System;
using System.Linq;
using CharacterCreator;
using Example;
using RootMotion.Dynamics;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PlayerAndAxesTests : GameTest
    {
        /// <summary>
        /// Set by Scene before the caller's build runs, so a build can still retag or move the
        /// floor, as the footstep test does.
        /// </summary>
        static BoxCollider floor;

        /// <summary>
        /// These are read on each use, so after Scene builds a new level they return that level's
        /// objects; Held is null when the player carries no axe.
        /// </summary>
        static PlayerController Player => PlayerController.instance;
        static HeldAxe Held => Player.GetComponentInChildren<HeldAxe>();
        static InteractPrompt Prompt => GameManager.instance.interactPrompt;
        /// <summary>
        /// Drops the height so horizontal positions and directions compare the same whatever the
        /// player's y.
        /// </summary>
        static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0, v.z);

        /// <summary>A level of its own: boot objects, a 40 x 40 floor (top at y=0), SceneStuff, what build adds, and the player.</summary>
        static PlayerController Scene(Action build, Vector3 start = default)
        {
            // The player is built last, after the floor, SceneStuff and everything build adds.
            Host.BuildScene("playground", () =>
            {
                Boot.Build();
                // Centre at y = -0.5 with height 1 puts the top face at y = 0.
                floor = Box("Floor", new Vector3(0, -0.5f, 0), new Vector3(40, 1, 40));
                Wire.Obj<SceneStuff>("Scene Stuff").checkpoints = new Checkpoint[0];
                build();
                Levels.BuildPlayer(start);
            });
            // Two frames are stepped so the new objects have run before the caller asserts.
            Host.Frame();
            Host.Frame();
            return Player;
        }

        /// <summary>
        /// With trigger set, the box is an overlap volume that nothing collides with, as the
        /// tree-like test objects need.
        /// </summary>
        static BoxCollider Box(string name, Vector3 position, Vector3 size, bool trigger = false)
        {
            var box = Wire.Obj<BoxCollider>(name);
            box.transform.position = position;
            box.size = size;
            box.isTrigger = trigger;
            return box;
        }

        /// <summary>
        /// The label serves as both object name and prompt label, so prompt text can be compared to
        /// the label string.
        /// </summary>
        static InteractionTrigger Trigger(string label, Vector3 position, float radius = 1.5f)
        {
            var trigger = Wire.Obj<InteractionTrigger>(label);
            trigger.transform.position = position;
            trigger.promptLabel = label;
            var sphere = trigger.gameObject.AddComponent<SphereCollider>();
            sphere.isTrigger = true;
            sphere.radius = radius;
            return trigger;
        }

        static AxePickup Pickup(AxeType type)
        {
            // At z = 1.2 with radius 1 the pickup is in range of a player starting at the origin;
            // several pickups made this way share that spot.
            var trigger = Trigger("Pick up", new Vector3(0, 0, 1.2f), 1);
            var pickup = trigger.gameObject.AddComponent<AxePickup>();
            pickup.axeType = type;
            trigger.onInteract.AddListener(pickup.PickUp);
            return pickup;
        }

        /// <summary>A scene with the axe's pickup in front of the player (and what build adds); the player picks it up.</summary>
        static HeldAxe Holding(AxeType type, Action build = null)
        {
            Scene(() => { Pickup(type); build?.Invoke(); });
            // Interact is pressed right after the scene's two frames, with no further time
            // passing.
            Press("Interact");
            return Held;
        }

        /// <summary>
        /// A 3 m tall box from y = 0 to y = 3, ahead of the player and a little to the right, where
        /// the swing of a held axe reaches.
        /// </summary>
        static void Trunk() => Box("Trunk", new Vector3(0.6f, 1.5f, 1.1f), new Vector3(0.4f, 3, 0.4f));

        /// <summary>Chops; once the hit window opens the swing carries the puppet's hand (and the axe) into the trunk, as the animation would.</summary>
        static void ChopIntoTrunk()
        {
            // Waits 0.08 s for the hit window, then moves the puppet hand 1 m forward in its local
            // space and steps a frame so the contact with the trunk registers.
            Press("Chop");
            Host.Run(0.08f);
            Player.puppetHand.localPosition += new Vector3(0, 0, 1);
            Host.Frame();
        }

        /// <summary>
        /// Checks only the current state of the animator's base layer, index 0.
        /// </summary>
        static bool Playing(Animator anim, string state) => anim.GetCurrentAnimatorStateInfo(0).IsName(state);

        [Fact]
        public void MoveAcceleratesOverFourStepsToTopSpeedAndTurnsAtMost7Point2DegreesAStep()
        {
            Load("level1");
            var player = Levels.player;
            Action("Move").SetValue(new Vector2(1, 0));
            // Each frame raises the speed parameter by 0.26 until it caps at 1, and velocity along
            // x is speed times 6, for example 0.52 gives 3.12.
            foreach (float expected in new[] { 0.26f, 0.52f, 0.78f, 1f })
            {
                Host.Frame();
                Assert.Equal(expected, player.anim.GetFloat("speed"), 3);
                Assert.Equal(expected * 6, player.rb.linearVelocity.x, 2);
            }
            // Four frames of at most 7.2 degrees each give 4 × 7.2 = 28.8 degrees of the 90 needed
            // to face +x.
            Assert.Equal(28.8f, player.transform.eulerAngles.y, 2);
            // A physics material is on the collider while moving and is removed once the player
            // has stopped.
            Assert.NotNull(player.col.material);

            Host.Run(1);
            Assert.Equal(6, player.rb.linearVelocity.magnitude, 2);
            Assert.Equal(90, player.transform.eulerAngles.y, 2);

            Action("Move").SetValue(Vector2.zero);
            Host.Frame();
            // Speed falls by the same step as it rose, so one frame after release 1 becomes 0.74.
            Assert.Equal(0.74f, player.anim.GetFloat("speed"), 3);
            Host.Run(0.1f);
            Assert.Equal(0, player.rb.linearVelocity.magnitude, 3);
            Assert.Null(player.col.material);
        }

        [Theory]
        [InlineData(0.1f, true)]
        [InlineData(0.5f, false)]
        public void WalkingStepsUpOntoALowRiseButNotAHighOne(float rise, bool climbs)
        {
            // The rise spans z 2 to 12 and y 0 to rise, so the player walking +z from the origin
            // meets its face at z = 2.
            var player = Scene(() => Box("Rise", new Vector3(0, rise / 2, 7), new Vector3(4, rise, 10)));
            Action("Move").SetValue(new Vector2(0, 1));
            Host.Run(1.5f);
            if (climbs)
            {
                Assert.True(player.transform.position.z > 5);
                Assert.Equal(rise, player.transform.position.y, 1);
            }
            else
                Assert.InRange(player.transform.position.z, 1.5f, 1.75f);
        }

        [Fact]
        public void HeadDropBlocksInputWhileItPlays()
        {
            Load("level1");
            var player = Levels.player;
            Action("Move").SetValue(new Vector2(0, 1));
            Host.Run(0.2f);
            player.DropHead();
            Host.Frame();
            Assert.True(Playing(player.anim, "sigh_head_drop"));
            // The player's z is taken once the head drop has played 0.1 s; it stays fixed for the
            // next 1.1 s while Move is held, and the player moves on within 0.2 s after that.
            Host.Run(0.1f);
            float z = player.transform.position.z;
            Host.Run(1.1f);
            Assert.Equal(z, player.transform.position.z, 3);
            Host.Run(0.2f);
            Assert.True(player.transform.position.z > z + 0.5f);
            Assert.True(Playing(player.anim, "default"));
        }

        [Fact]
        public void WakeUpKeepsThePlayerDownForFiveSeconds()
        {
            Load("afterlife");
            var player = Player;
            Action("Move").SetValue(new Vector2(0, 1));
            Host.Run(0.5f);
            // Lying down at 0.5 s and sitting up by 3.5 s, the player is still at z = 0 at 5.2 s
            // and has moved by 5.5 s despite Move being held all along.
            Assert.True(Playing(player.anim, "lyingDown"));
            Host.Run(3);
            Assert.True(Playing(player.anim, "sitUp"));
            Host.Run(1.7f);
            Assert.Equal(0, player.transform.position.z, 3);
            Host.Run(0.3f);
            Assert.True(player.transform.position.z > 0.5f);
        }

        [Fact]
        public void PromptShowsTheTriggerMostInFrontAndInteractTurnsToItAndFiresIt()
        {
            int open = 0, read = 0, behind = 0;
            Scene(() =>
            {
                Trigger("Open", new Vector3(0.6f, 0, 4.5f)).onInteract.AddListener(() => open++);
                Trigger("Read", new Vector3(-1, 0, 4.2f)).onInteract.AddListener(() => read++);
                // Behind sits 1.2 m away, within its 1.5 m radius, yet lies behind the player, so
                // Interact fires nothing and no prompt shows.
                Trigger("Behind", new Vector3(0, 0, -1.2f)).onInteract.AddListener(() => behind++);
            });
            Assert.False(Prompt.gameObject.activeSelf);
            Press("Interact");
            Assert.Equal(0, behind);

            Action("Move").SetValue(new Vector2(0, 1));
            Assert.True(Host.RunUntil(() => Prompt.gameObject.activeSelf, 1));
            Action("Move").SetValue(Vector2.zero);
            Host.Run(0.2f);
            // Open at x = 0.6 is nearer straight ahead than Read at x = -1, so the prompt names
            // Open.
            Assert.Equal("Open", Prompt.label.text);

            Press("Interact");
            Host.Run(0.3f);
            Assert.Equal((1, 0, 0), (open, read, behind));
            Vector3 toOpen = Flat(new Vector3(0.6f, 0, 4.5f) - Player.transform.position).normalized;
            // After Interact the player faces Open's horizontal direction, to within a dot product
            // of 0.999.
            Assert.True(Vector3.Dot(Player.transform.forward, toOpen) > 0.999f);
        }

        [Fact]
        public void EyesFollowTheTreeMostInFrontAndLookAheadOnceItIsGone()
        {
            GameObject Tree(Vector3 position)
            {
                var tree = Box("Tree", position, new Vector3(3, 3, 3), true).gameObject;
                tree.tag = "Tree";
                return tree;
            }
            GameObject front = null;
            // One tree ahead of the player at (1, 0, 1.5) and one behind at (-1, 0, -1); only the
            // front one should steer the eyes.
            var player = Scene(() => { front = Tree(new Vector3(1, 0, 1.5f)); Tree(new Vector3(-1, 0, -1)); });
            Material iris = player.createdChara.FindOptionByType(CharacterMeshOptionType.Iris).meshObject.material;
            Host.Run(0.5f);
            // Iris offset x is 0.15 times the x of the unit direction to the front tree: (1, 0,
            // 1.5) has length about 1.803, giving 0.15 × 0.555 ≈ 0.083.
            Assert.Equal(0.15f * new Vector3(1, 0, 1.5f).normalized.x, iris.GetVector("_Offset").x, 3);

            UnityEngine.Object.Destroy(front);
            Host.Run(0.5f);
            // With the front tree destroyed, the offset returns to 0 and the tree behind is not
            // followed.
            Assert.Equal(0, iris.GetVector("_Offset").x, 3);
        }

        [Fact]
        public void LadderClimbsWithMoveAndIsLeftAtTheBottomOrOverTheTop()
        {
            Ladder ladder = null;
            var player = Scene(() =>
            {
                // Ledge spans z 2 to 6 and y 0 to 3, so the ladder at z = 2 with its top 3 m up
                // reaches the ledge top; the bottom sits just below the floor.
                Box("Ledge", new Vector3(0, 1.5f, 4), new Vector3(4, 3, 4));
                ladder = Wire.Obj<Ladder>("Ladder");
                ladder.transform.position = new Vector3(0, 0, 2);
                ladder.top = Wire.Obj("Top", ladder.transform).transform;
                ladder.top.localPosition = new Vector3(0, 3, 0);
                ladder.bottom = Wire.Obj("Bottom", ladder.transform).transform;
                ladder.bottom.localPosition = new Vector3(0, -0.01f, 0);
                ladder.trigger = Trigger("Climb", new Vector3(0, 1, 1.5f));
                // SetParent keeps the trigger's world position, so it stays at (0, 1, 1.5).
                ladder.trigger.transform.SetParent(ladder.transform, true);
                ladder.trigger.onInteract.AddListener(ladder.StartClimbing);
            }, new Vector3(0.5f, 0, 0.3f));

            Press("Interact");
            Host.Run(0.3f);
            Assert.True(player.rb.isKinematic && player.anim.GetBool("onLadder") && !ladder.trigger.enabled);
            // Starting to climb makes the body kinematic, disables the trigger and places the
            // player at the trigger's horizontal position.
            Assert.Equal(new Vector3(0, 0, 1.5f), Flat(player.transform.position));
            Action("Move").SetValue(new Vector2(0, -1));
            // Moving down while at the bottom leaves the ladder, giving physics back and enabling
            // the trigger again.
            Host.Run(0.1f);
            Assert.False(player.rb.isKinematic || player.anim.GetBool("onLadder"));
            Assert.True(ladder.trigger.enabled);

            // A trigger switched off while in range is offered again only after walking out and back in.
            Host.Run(0.5f);
            Action("Move").SetValue(new Vector2(0, 1));
            Assert.True(Host.RunUntil(() => Prompt.gameObject.activeSelf, 1));
            Press("Interact");
            Host.Run(1);
            // After 1 s of climbing the player is about 1 m up, with climbSpeed at 1.
            Assert.Equal(1, player.transform.position.y, 1);
            Assert.Equal(1, player.anim.GetFloat("climbSpeed"));
            Host.Run(3);
            Assert.False(player.rb.isKinematic || player.anim.GetBool("onLadder"));
            // Climbing past the top leaves the ladder onto the ledge, beyond z = 2.5 at a height
            // near 3.
            Assert.True(player.transform.position.z > 2.5f);
            Assert.InRange(player.transform.position.y, 2.8f, 3.2f);
        }

        [Fact]
        public void TripTreeShowsItsTripperWhichTripsThePlayer()
        {
            Animator treeAnim = null;
            GameObject tripper = null;
            var player = Scene(() =>
            {
                // The trip tree is a trigger box spanning z 2.5 to 5.5 that the player walks into
                // along +z.
                var tree = Box("Trip Tree", new Vector3(0, 1, 4), new Vector3(3, 2, 3), true).gameObject.AddComponent<TripTree>();
                treeAnim = tree.gameObject.AddComponent<Animator>();
                tripper = Box("Tripper", new Vector3(0, 0.25f, 4), new Vector3(2, 0.5f, 0.5f), true).gameObject;
                tripper.transform.SetParent(tree.transform, true);
                tripper.AddComponent<Tripper>();
                // The tripper starts inactive; the tree shows it, and its private anim and tripper
                // fields are set through Wire.Set.
                tripper.SetActive(false);
                Wire.Set(tree, "anim", treeAnim);
                Wire.Set(tree, "tripper", tripper.GetComponent<Tripper>());
            });
            Action("Move").SetValue(new Vector2(0, 1));
            Assert.True(Host.RunUntil(() => tripper.activeSelf, 1));
            Assert.True(treeAnim.GetBool("trip"));

            Assert.True(Host.RunUntil(() => Playing(player.anim, "trip"), 1));
            Host.Run(0.2f);
            // z is taken 0.2 s into the trip animation; it stays fixed for the next 0.5 s even
            // with Move held, then the player walks past the tree's far side at z = 5.5.
            float z = player.transform.position.z;
            Host.Run(0.5f);
            Assert.Equal(z, player.transform.position.z, 3);
            Host.Run(1);
            Assert.True(player.transform.position.z > 5.6f);
            Assert.False(tripper.activeSelf || treeAnim.GetBool("trip"));
        }

        [Theory]
        [InlineData("Grass", "step grass")]
        [InlineData("Rock", "step")]
        public void FootstepPlaysTheClipOfTheSurface(string surface, string clip)
        {
            // On a 1 m platform, so standing still plays no step.
            var player = Scene(() => { floor.tag = surface; floor.transform.position += Vector3.up; }, Vector3.up);
            // The first foot is lifted 0.3 m and set back down, so exactly one step lands on the
            // raised floor.
            var steps = player.GetComponent<Footsteps>();
            Transform foot = steps.feet[0];
            foot.position += Vector3.up * 0.3f;
            Host.Frame();
            foot.position -= Vector3.up * 0.3f;
            Host.Frame();
            Host.Frame();
            var audio = player.GetComponent<AudioSource>();
            // The clip name depends on the floor's tag, and only one step sound plays.
            Assert.Equal((clip, 1), (audio.clip.name, audio.playCount));
            // Only one foot effect event is sent, counted across both feet.
            Assert.Single(steps.leftFootEffect.sentEvents.Concat(steps.rightFootEffect.sentEvents));
        }

        [Fact]
        public void KillShowsTheDeadFaceDropsTheGlassesAndHandsOverToTheRagdoll()
        {
            PunchTree tree = null;
            var player = Scene(() =>
            {
                // The punch tree's trigger is disabled, so only the direct DoPunch call below hits
                // the player.
                var trigger = Box("Punch Tree", new Vector3(0, 1, 1), new Vector3(2, 2, 2), true);
                trigger.enabled = false;
                tree = trigger.gameObject.AddComponent<PunchTree>();
                tree.trigger = trigger;
                tree.anim = tree.gameObject.AddComponent<Animator>();
                tree.effect = Wire.Obj("Impact", tree.transform, false);
                tree.punchForce = new Vector3(0, 5, 20);
            });
            int deaths = 0;
            player.onDeath.AddListener(() => deaths++);
            CreatedCharacter chara = player.createdChara;
            // Eyes and mouth are pointed at the created character's renderers so the material
            // swaps to the dead face can be checked on them.
            player.eyes = chara.eyeRenderer;
            player.mouth = chara.FindOptionByType(CharacterMeshOptionType.Mouth).meshObject;
            player.wornGlasses.SetActive(true);

            tree.DoPunch();
            // Move is held after the punch to show that a dead player no longer moves.
            Action("Move").SetValue(new Vector2(0, 1));
            Host.Run(0.2f);
            Vector3 fallen = player.transform.position;
            Assert.True(player.dead);
            Assert.Equal(1, deaths);
            Assert.Same(player.deadEyes, player.eyes.sharedMaterial);
            Assert.Same(player.deadMouth, player.mouth.sharedMaterial);
            Assert.False(player.wornGlasses.activeSelf);
            Assert.True(player.fallingGlasses.activeSelf);
            Assert.Null(player.fallingGlasses.transform.parent);
            Assert.False(player.anim.enabled || player.col.enabled);
            Assert.True(player.rb.isKinematic);
            Assert.Equal(1, player.feedbacks.playCount);
            Assert.Equal(PuppetMaster.State.Dead, player.ragdoll.puppet.state);
            // Every ragdoll body moves along z faster than 19, close to the punch force's z of 20.
            Assert.All(player.ragdoll.rigidbodies, body => Assert.True(body.linearVelocity.z > 19));
            Host.Run(0.3f);
            // The player's transform stays where it fell even though Move is still held.
            Assert.Equal(fallen, player.transform.position);
        }

        [Fact]
        public void PickUpHoldsTheAxeAndAPickupOfABrokenAxeIsGone()
        {
            // Bomb is marked broken before the scene is built, so its pickup removes itself at
            // start.
            PlayerData.activeFile.axesBroken.Add(AxeType.Bomb);
            AxePickup broken = null, pickup = null;
            Scene(() => { pickup = Pickup(AxeType.Shatter); broken = Pickup(AxeType.Bomb); });
            // == null here relies on Unity's null check, which is also true for destroyed objects.
            Assert.True(broken == null);
            // Both pickups share one spot, but only the Shatter pickup remains to be picked up.
            Press("Interact");
            Assert.IsType<ShatterAxe>(Held);
            Assert.True(Player.anim.GetBool("holdAxe"));
            Assert.True(pickup == null);
        }

        [Fact]
        public void FlyingHeadAxeLosesItsHeadOnTheFirstChop()
        {
            var axe = (FlyingHeadAxe)Holding(AxeType.FlyingHead);
            Press("Chop");
            // The first chop needs no target: the head detaches and becomes a root object, and the
            // axe is recorded as broken.
            Host.Run(0.2f);
            Assert.False(axe.attachedAxeHead.activeSelf);
            Assert.True(axe.flyingAxeHead.activeSelf);
            Assert.Null(axe.flyingAxeHead.transform.parent);
            Assert.Equal(new[] { AxeType.FlyingHead }, PlayerData.activeFile.axesBroken);
            Host.Run(0.5f);
            Assert.Same(axe, Held);
            // The handle stays in hand under axeHoldPos.
            Assert.Same(Player.axeHoldPos, axe.transform.parent);
        }

        [Fact]
        public void ShatterAxeBreaksIntoPiecesWhenTheSwingHitsSomething()
        {
            var axe = (ShatterAxe)Holding(AxeType.Shatter, Trunk);
            ChopIntoTrunk();
            Assert.False(axe.attachedAxeHead.activeSelf);
            // Every piece is active and unparented, while the handle stays held.
            Assert.All(axe.axePieces, piece => Assert.True(piece.activeSelf && piece.transform.parent == null));
            Assert.Equal(new[] { AxeType.Shatter }, PlayerData.activeFile.axesBroken);
            Assert.Same(axe, Held);
        }

        [Fact]
        public void BounceAxeFliesUpAndBackWhenTheSwingHitsSomething()
        {
            var axe = (BounceAxe)Holding(AxeType.Bounce, Trunk);
            ChopIntoTrunk();
            Assert.Null(Held);
            Assert.False(Player.anim.GetBool("holdAxe"));
            Assert.Null(axe.transform.parent);
            Assert.True(axe.colliders[0].enabled);
            // The axe leaves the hand and bounces up faster than 9 and back toward -z faster than
            // 7.5.
            Assert.True(axe.rb.linearVelocity.y > 9 && axe.rb.linearVelocity.z < -7.5f);
            Assert.Equal(new[] { AxeType.Bounce }, PlayerData.activeFile.axesBroken);
            Host.Run(0.7f);
            // The thrown axe is gone within 0.7 s.
            Assert.True(axe == null);
        }

        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void BombAxeLeavesAPresentThatChasesThePlayerAndExplodes(bool runAway, bool dies)
        {
            Holding(AxeType.Bomb);
            Press("Chop");
            Assert.Null(Held);
            Assert.Equal(new[] { AxeType.Bomb }, PlayerData.activeFile.axesBroken);
            // Single requires exactly one ExplodingPresent within 3 m of the player.
            var present = Physics.OverlapSphere(Player.transform.position, 3).Select(c => c.GetComponent<ExplodingPresent>()).Single(c => c != null);
            var box = present.GetComponentInChildren<MeshRenderer>();
            // Only the runAway case holds Move forward, through the flash and 1.2 s more, which
            // takes the player out of the blast.
            if (runAway) Action("Move").SetValue(new Vector2(0, 1));
            Assert.True(Host.RunUntil(() => box.sharedMaterial == Assets.Material("flash"), 1));
            Host.Run(1.2f);
            Action("Move").SetValue(Vector2.zero);
            Vector3 blast = default;
            // The last position of the present, raised 1 m, is kept as the blast centre until the
            // present is destroyed.
            Assert.True(Host.RunUntil(() => { if (present != null) blast = present.transform.position + Vector3.up; return present == null; }, 3));
            Assert.Equal(dies, Player.dead);
            if (dies)
            {
                Host.Frame();
                // Every ragdoll body moves away from the blast centre: its velocity has a positive
                // dot product with its offset from it.
                Assert.All(Player.ragdoll.rigidbodies, body => Assert.True(Vector3.Dot(body.linearVelocity, body.position - blast) > 0));
            }
        }

        [Fact]
        public void WingAxeFliesOffAndAway()
        {
            var axe = Holding(AxeType.Wings);
            Press("Chop");
            Assert.Null(Held);
            Assert.Null(axe.transform.parent);
            Assert.True(axe.transform.Find("Wings").gameObject.activeSelf);
            Assert.Equal(new[] { AxeType.Wings }, PlayerData.activeFile.axesBroken);
            Host.Run(0.5f);
            // Half a second after the chop the axe is within 1 cm of (0, 1, 0.5).
            Assert.True(Vector3.Distance(new Vector3(0, 1, 0.5f), axe.transform.position) < 0.01f);
            Host.Run(25);
            // After 25 s more it has risen to between 30 and 99 m, and 26 s after that it is gone.
            Assert.InRange(axe.transform.position.y, 30, 99);
            Host.Run(26);
            Assert.True(axe == null);
        }

        [Theory]
        [InlineData(AxeType.Shrink, 0.1f)]
        [InlineData(AxeType.Grow, 10f)]
        public void TimedAxeBreaksAfterSixSeconds(AxeType type, float endScale)
        {
            var axe = Holding(type);
            // At 5.9 s the axe is still held, has reached its end scale and is not yet recorded as
            // broken.
            Host.Run(5.9f);
            Assert.Same(axe, Held);
            // Precision 0 compares the scale rounded to whole units.
            Assert.Equal(endScale, axe.transform.localScale.x, 0);
            Assert.Empty(PlayerData.activeFile.axesBroken);
            Host.Run(0.2f);
            // Between 5.9 and 6.1 s the axe breaks, is destroyed and is recorded.
            Assert.True(axe == null);
            Assert.False(Player.anim.GetBool("holdAxe"));
            Assert.Equal(new[] { type }, PlayerData.activeFile.axesBroken);
        }

        [Fact]
        public void AllAxesCheckFiresOnceTheLastAxeIsBrokenAndThePlayerLeaves()
        {
            // Every axe type except Grow is marked broken beforehand, so breaking Grow completes
            // the set.
            PlayerData.activeFile.axesBroken.AddRange(Enum.GetValues<AxeType>().Where(type => type != AxeType.Grow));
            int fired = 0;
            // The check box surrounds the player at the origin, so the player is inside it when
            // the last axe breaks.
            Holding(AxeType.Grow, () => Box("All Axes Check", Vector3.zero, new Vector3(4, 3, 4), true).gameObject
                .AddComponent<AllAxesCheck>().onAllAxesBroken.AddListener(() => fired++));
            Host.Run(6.1f);
            // The count reaches 7 with Grow added, yet nothing fires while the player is still in
            // the box.
            Assert.Equal(7, PlayerData.activeFile.axesBroken.Count);
            Assert.Equal(0, fired);
            Action("Move").SetValue(new Vector2(0, 1));
            Host.Run(1);
            // The event fires once after the player walks out of the box.
            Assert.Equal(1, fired);
        }
    }
}
