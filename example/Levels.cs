using System.Collections.Generic;
using CharacterCreator;
using MoreMountains.Feedbacks;
using RootMotion.Dynamics;
using UnityEngine;
using UnityEngine.VFX;

namespace Example
{
    /// <summary>
    /// The "level1" and "level2" scenes, and the player prefab as a level holds it. Level 1 lays out
    /// along +z from the player's start: checkpoint at z=5, level end at z=12; the coin, the chest and
    /// the road sign stand to the side (x = ±3) so walking straight ahead does not touch them.
    /// Level 2 is a floor, the player, a checkpoint and a level end; the afterlife, after the end, a
    /// floor where the player wakes up.
    /// The object fields point into the level built last.
    /// </summary>
    public static class Levels
    {
        public static readonly Vector3 playerStart = Vector3.zero;
        public static readonly Vector3 checkpointPosition = new Vector3(0, 0, 5);
        public static readonly Vector3 levelEndPosition = new Vector3(0, 0, 12);
        public static readonly Vector3 coinPosition = new Vector3(-3, 1, 3);
        public static readonly Vector3 chestPosition = new Vector3(3, 0, 3);
        public static readonly Vector3 signPosition = new Vector3(-3, 0, 8);
        public static readonly Vector3 level2CheckpointPosition = new Vector3(0, 0, 4);
        public static readonly Vector3 level2EndPosition = new Vector3(0, 0, 8);
        public const string coinId = "level1_coin";
        public const string signNode = "Level1Sign";
        public static readonly string[] signLines = { "Forest Path: mind the trees.", "They hate you." };

        public static SceneStuff sceneStuff;
        public static GameObject challengeTraps;
        public static BoxCollider floor;
        public static PlayerController player;
        public static Checkpoint checkpoint;
        public static LevelEnd levelEnd;
        public static Coin coin;
        public static TreasureChest chest;
        public static InteractionTrigger chestTrigger;
        public static HatSO chestItem;
        public static RoadSign sign;
        public static InteractionTrigger signTrigger;
        public static WakeUpSequence wakeUp;

        public static void BuildLevel1()
        {
            Begin(0, "forest music", 40, checkpointPosition, levelEndPosition);

            // The coin floats above the ground and is collected on touch.
            coin = Wire.Obj<Coin>("Coin");
            coin.transform.position = coinPosition;
            Model("Model", coin.transform, "coin", "gold", Vector3.zero, Vector3.one * 0.5f);
            var coinTrigger = coin.gameObject.AddComponent<SphereCollider>();
            coinTrigger.isTrigger = true;
            coinTrigger.radius = 0.5f;
            coin.gameObject.AddComponent<SimpleTriggerEvent>().onTrigger.AddListener(coin.Collect);
            Wire.Set(coin, "coinId", coinId);
            var coinSound = coin.gameObject.AddComponent<AudioSource>();
            coinSound.clip = Clip("coin");
            Wire.Set(coin, "aud", coinSound);
            Wire.Set(coin, "heightCurve", AnimationCurve.EaseInOut(0, 0, 1, 1));
            Wire.Set(coin, "maxHeight", 30f);
            Wire.Set(coin, "ascendTime", 2f);

            // The chest gives the first hat; its interaction trigger opens it.
            chestItem = Assets.Hats[0];
            chest = Wire.Obj<TreasureChest>("Treasure Chest");
            chest.transform.position = chestPosition;
            chest.transform.rotation = Quaternion.Euler(0, -90, 0);
            chest.gameObject.AddComponent<BoxCollider>().center = new Vector3(0, 0.5f, 0);
            Model("Base", chest.transform, "chest base", "wood", new Vector3(0, 0.4f, 0), new Vector3(1, 0.8f, 0.7f));
            Transform lid = Model("Lid", chest.transform, "chest lid", "wood", new Vector3(0, 0.8f, -0.35f), Vector3.one).transform;
            chestTrigger = Interaction(chest.transform, "Open", 1.5f);
            chestTrigger.onInteract.AddListener(chest.Open);
            Wire.Set(chest, "item", (ItemSO)chestItem);
            Wire.Set(chest, "lid", lid);
            Wire.Set(chest, "interactionTrigger", chestTrigger);

            // The road sign reads its Yarn node.
            sign = Wire.Obj<RoadSign>("Road Sign");
            sign.transform.position = signPosition;
            sign.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.3f, 2, 0.3f);
            sign.GetComponent<BoxCollider>().center = new Vector3(0, 1, 0);
            Model("Board", sign.transform, "sign", "wood", new Vector3(0, 1.6f, 0), new Vector3(1, 0.5f, 0.1f));
            Wire.Set(sign, "dialogueNode", signNode);
            signTrigger = Interaction(sign.transform, "Read", 2.2f);
            signTrigger.onInteract.AddListener(sign.ReadSign);
            // The dialogue lives on the runner that survives (the boot copy when this is the first scene).
            Runner().AddNode(signNode, signLines);
        }

        public static void BuildLevel2()
        {
            Begin(1, "grove music", 20, level2CheckpointPosition, level2EndPosition);
        }

        public static void BuildAfterlife()
        {
            Begin(3, "afterlife music", 20, null, null);
            wakeUp = Wire.Obj<WakeUpSequence>("Wake Up Sequence");
        }

        /// <summary>
        /// Boot objects, the floor (top at y=0, length along z), SceneStuff, the player at its start,
        /// and, where given, one checkpoint and the level end.
        /// </summary>
        static void Begin(int levelIndex, string music, float length, Vector3? checkpointAt, Vector3? levelEndAt)
        {
            boot = Boot.Build();
            coin = null;
            chest = null;
            chestTrigger = null;
            sign = null;
            signTrigger = null;

            floor = Wire.Obj<BoxCollider>("Floor");
            floor.tag = "Grass";
            floor.size = new Vector3(20, 1, length);
            floor.transform.position = new Vector3(0, -0.5f, length / 2 - 5);
            Model("Model", floor.transform, "ground", "grass", Vector3.zero, Vector3.one);

            var bounds = Wire.Obj<BoxCollider>("Camera Bounds");
            bounds.isTrigger = true;
            bounds.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
            bounds.size = new Vector3(20, 20, length);
            bounds.transform.position = floor.transform.position + new Vector3(0, 10, 0);

            sceneStuff = Wire.Obj<SceneStuff>("Scene Stuff");
            sceneStuff.levelIndex = levelIndex;
            sceneStuff.checkpoints = new Checkpoint[0];
            Wire.Set(sceneStuff, "camConfiner", (Collider)bounds);
            Wire.Set(sceneStuff, "music", Clip(music));
            // Challenge-mode traps are switched on by SceneStuff in kaizo saves.
            Wire.Set(sceneStuff, "challengeTraps", challengeTraps = Wire.Obj("Challenge Traps", null, false));

            player = BuildPlayer(playerStart);
            if (checkpointAt == null) return;
            checkpoint = BuildCheckpoint(checkpointAt.Value);
            sceneStuff.checkpoints = new[] { checkpoint };
            levelEnd = BuildLevelEnd(levelEndAt.Value);
        }

        /// <summary>A trigger across the path with its respawn point and a flag raised while it is the current one.</summary>
        public static Checkpoint BuildCheckpoint(Vector3 position)
        {
            var cp = Wire.Obj<Checkpoint>("Checkpoint");
            cp.transform.position = position;
            var box = cp.gameObject.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(4, 3, 1);
            box.center = new Vector3(0, 1.5f, 0);
            cp.respawnPt = Wire.Obj("Respawn Point", cp.transform).transform;
            cp.respawnPt.localPosition = new Vector3(0, 0, 0.5f);
            Model("Pole", cp.transform, "pole", "wood", new Vector3(1.5f, 1, 0), new Vector3(0.1f, 2, 0.1f));
            GameObject flag = Model("Flag", cp.transform, "flag", "red", new Vector3(1.8f, 1.8f, 0), new Vector3(0.5f, 0.3f, 0.05f));
            flag.SetActive(false);
            cp.onCheckpointReached.AddListener(() => flag.SetActive(true));
            cp.onCheckpointUnreached.AddListener(() => flag.SetActive(false));
            return cp;
        }

        static LevelEnd BuildLevelEnd(Vector3 position)
        {
            var end = Wire.Obj<LevelEnd>("Level End");
            end.transform.position = position;
            var box = end.gameObject.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(6, 3, 1);
            box.center = new Vector3(0, 1.5f, 0);
            return end;
        }

        static InteractionTrigger Interaction(Transform parent, string label, float height)
        {
            var trigger = Wire.Obj<InteractionTrigger>("Interaction", parent);
            trigger.promptLabel = label;
            trigger.promptHeight = height;
            var sphere = trigger.gameObject.AddComponent<SphereCollider>();
            sphere.isTrigger = true;
            sphere.radius = 1.5f;
            return trigger;
        }

        static GameManager boot;

        static Yarn.Unity.DialogueRunner Runner()
        {
            return (GameManager.instance != null ? GameManager.instance : boot).dialogueRunner;
        }

        // ---- the player ----

        /// <summary>
        /// The player with feet at position: the character rig (Animator and CreatedCharacter on the
        /// root, so OnAnimatorMove reaches the controller), body, capsule, footsteps, puppet ragdoll,
        /// hat anchor and axe holds.
        /// </summary>
        public static PlayerController BuildPlayer(Vector3 position)
        {
            // The character comes first so its Start (which generates the default look) runs before
            // the controller's Start (which may put on the saved hat).
            CreatedCharacter chara = CharacterCreatorScene.Character("Player", null);
            GameObject go = chara.gameObject;
            go.transform.position = position;
            Transform head = chara.referenceBones[0], rightHand = chara.referenceBones[2];

            var rb = go.AddComponent<Rigidbody>();
            var col = go.AddComponent<CapsuleCollider>();
            col.center = new Vector3(0, 1, 0);
            col.radius = 0.3f;
            col.height = 2;
            col.material = new PhysicsMaterial { name = "Player Friction" };

            go.AddComponent<AudioSource>();
            var steps = go.AddComponent<Footsteps>();
            steps.feet = new[] { chara.referenceBones[3], chara.referenceBones[4] };
            steps.clips.Add("Untagged", Clip("step"));
            steps.clips.Add("Grass", Clip("step grass"));
            steps.leftFootEffect = Wire.Obj<VisualEffect>("Dust", steps.feet[0]);
            steps.rightFootEffect = Wire.Obj<VisualEffect>("Dust", steps.feet[1]);
            steps.layerMask = LayerMask.GetMask("Default");

            // The puppet: limb bodies jointed to the player, which go limp when it dies.
            var ragdoll = go.AddComponent<DeathRagdoll>();
            ragdoll.puppet = Wire.Obj<PuppetMaster>("Puppet", go.transform);
            Rigidbody pelvis = Limb("Pelvis", ragdoll.puppet.transform, new Vector3(0, 1, 0), rb);
            Rigidbody puppetHead = Limb("Head", ragdoll.puppet.transform, new Vector3(0, 1.8f, 0), pelvis);
            Rigidbody leftHand = Limb("LeftHand", ragdoll.puppet.transform, new Vector3(-0.6f, 1.3f, 0), pelvis);
            Rigidbody hand = Limb("RightHand", ragdoll.puppet.transform, new Vector3(0.6f, 1.3f, 0), pelvis);
            ragdoll.rigidbodies = new[] { pelvis, puppetHead, leftHand, hand };

            var pc = go.AddComponent<PlayerController>();
            pc.createdChara = chara;
            pc.rb = rb;
            pc.col = col;
            pc.anim = chara.animator;
            pc.ragdoll = ragdoll;
            pc.raycastLayerMask = LayerMask.GetMask("Default");
            pc.feedbacks = Wire.Obj<MMF_Player>("Death Feedbacks", go.transform);
            // The face is generated by CreatedCharacter (which replaces every skinned mesh under the
            // player), so there are no fixed eye and mouth renderers to swap; only their materials.
            pc.deadEyes = Assets.Material("dead eyes");
            pc.deadMouth = Assets.Material("dead mouth");
            pc.wornGlasses = Model("Worn Glasses", head.parent, "glasses", "glasses Black", new Vector3(0, 0.5f, 0.2f), Vector3.one * 0.3f);
            pc.wornGlasses.SetActive(false);
            pc.fallingGlasses = Model("Falling Glasses", head.parent, "glasses", "glasses Black", new Vector3(0, 0.5f, 0.2f), Vector3.one * 0.3f);
            pc.fallingGlasses.AddComponent<Rigidbody>();
            pc.fallingGlasses.AddComponent<BoxCollider>();
            pc.fallingGlasses.SetActive(false);
            pc.axes = Axes();
            pc.axeHoldPos = Wire.Obj("Axe Hold", rightHand).transform;
            pc.puppetHand = hand.transform;
            pc.axeHoldPosPuppet = Wire.Obj("Axe Hold", hand.transform).transform;
            Transform hatAnchor = Wire.Obj("Hat Anchor", head).transform;
            hatAnchor.localPosition = new Vector3(0, 0.25f, 0);
            Wire.Set(pc, "hatPos", hatAnchor);
            player = pc;
            return pc;
        }

        static Rigidbody Limb(string name, Transform parent, Vector3 localPos, Rigidbody connectedTo)
        {
            var limb = Wire.Obj<Rigidbody>(name, parent);
            limb.transform.localPosition = localPos;
            limb.gameObject.AddComponent<ConfigurableJoint>().connectedBody = connectedTo;
            return limb;
        }

        // ---- held axes (prefabs, in AxeType order) ----

        static HeldAxe[] axePrefabs;

        public static HeldAxe[] Axes()
        {
            if (axePrefabs != null && axePrefabs[0] != null) return axePrefabs;

            var flying = Axe<FlyingHeadAxe>("Flying Head Axe", out GameObject head);
            flying.attachedAxeHead = head;
            flying.flyingAxeHead = Piece("Flying Head", flying.transform);

            var shatter = Axe<ShatterAxe>("Shatter Axe", out head);
            shatter.attachedAxeHead = head;
            shatter.axePieces = new[] { Piece("Shard 1", shatter.transform), Piece("Shard 2", shatter.transform) };
            shatter.breakOnHit = true;
            shatter.layerMask = LayerMask.GetMask("Default");
            HitTrigger(shatter.transform);

            var bomb = Axe<BombAxe>("Bomb Axe", out head);
            bomb.exploderPrefab = Present();

            var wings = Axe<WingAxe>("Wing Axe", out head);
            GameObject w = Model("Wings", wings.transform, "wings", "feathers", new Vector3(0, 0.3f, -0.1f), Vector3.one);
            w.transform.localScale = Vector3.one * 0.01f;
            w.SetActive(false);
            Wire.Set(wings, "wings", w);
            Wire.Set(wings, "anim", wings.gameObject.AddComponent<Animator>());

            var bounce = Axe<BounceAxe>("Bounce Axe", out head);
            bounce.rb = bounce.gameObject.AddComponent<Rigidbody>();
            bounce.rb.isKinematic = true;
            var solid = bounce.gameObject.AddComponent<BoxCollider>();
            solid.size = new Vector3(0.2f, 0.8f, 0.2f);
            solid.enabled = false;
            bounce.colliders = new Collider[] { solid };
            bounce.layerMask = LayerMask.GetMask("Default");
            HitTrigger(bounce.transform);

            var shrink = Axe<ShrinkAxe>("Shrink Axe", out head);

            var grow = Axe<GrowAxe>("Grow Axe", out head);
            grow.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            grow.joint = grow.gameObject.AddComponent<ConfigurableJoint>();

            axePrefabs = new HeldAxe[] { flying, shatter, bomb, wings, bounce, shrink, grow };
            foreach (HeldAxe axe in axePrefabs) Prefab(axe.gameObject);
            return axePrefabs;
        }

        /// <summary>An axe prefab root (inactive until made an asset): a handle and a head.</summary>
        static T Axe<T>(string name, out GameObject head) where T : HeldAxe
        {
            var go = new GameObject(name);
            go.SetActive(false);
            Model("Handle", go.transform, "axe handle", "wood", new Vector3(0, 0.2f, 0), new Vector3(0.05f, 0.8f, 0.05f));
            head = Model("Head", go.transform, name + " head", "iron", new Vector3(0, 0.5f, 0.1f), new Vector3(0.05f, 0.2f, 0.3f));
            return go.AddComponent<T>();
        }

        /// <summary>A loose part of an axe: hidden while held, a falling body once released.</summary>
        static GameObject Piece(string name, Transform parent)
        {
            GameObject piece = Model(name, parent, name, "iron", new Vector3(0, 0.5f, 0.1f), new Vector3(0.05f, 0.2f, 0.15f));
            piece.AddComponent<Rigidbody>();
            piece.AddComponent<BoxCollider>();
            piece.SetActive(false);
            return piece;
        }

        /// <summary>The trigger around an axe head that notices what the swing hits.</summary>
        static void HitTrigger(Transform axe)
        {
            var hit = axe.gameObject.AddComponent<BoxCollider>();
            hit.isTrigger = true;
            hit.center = new Vector3(0, 0.5f, 0.1f);
            hit.size = new Vector3(0.3f, 0.3f, 0.3f);
        }

        /// <summary>The bomb axe's present: it chases the player, flashes, then spawns the explosion.</summary>
        static ExplodingPresent Present()
        {
            var explosion = new GameObject("Explosion");
            explosion.SetActive(false);
            explosion.AddComponent<ParticleSystem>();
            explosion.AddComponent<AudioSource>();
            explosion.AddComponent<ExplosionRagdoll>();
            Prefab(explosion);

            var go = new GameObject("Exploding Present");
            go.SetActive(false);
            var present = go.AddComponent<ExplodingPresent>();
            var rb = go.AddComponent<Rigidbody>();
            rb.isKinematic = true;
            go.AddComponent<BoxCollider>().size = Vector3.one * 0.5f;
            GameObject box = Model("Box", go.transform, "present", "present", Vector3.zero, Vector3.one * 0.5f);
            Wire.Set(present, "explosion", explosion);
            Wire.Set(present, "flashMaterial", Assets.Material("flash"));
            Wire.Set(present, "velocityOverTime", AnimationCurve.Linear(0, 1, 1, 0));
            Wire.Set(present, "maxVelocity", 4f);
            Wire.Set(present, "rb", rb);
            Wire.Set(present, "flashRends", new Renderer[] { box.GetComponent<MeshRenderer>() });
            Wire.Set(present, "aud", go.AddComponent<AudioSource>());
            Prefab(go);
            return present;
        }

        /// <summary>Marks a tree built inactive as an asset, then activates it (assets never wake).</summary>
        static void Prefab(GameObject go)
        {
            Host.MakePrefab(go);
            go.SetActive(true);
        }

        // ---- small pieces ----

        static GameObject Model(string name, Transform parent, string mesh, string material, Vector3 localPos, Vector3 scale)
        {
            var go = Wire.Obj(name, parent);
            go.transform.localPosition = localPos;
            go.transform.localScale = scale;
            go.AddComponent<MeshFilter>().sharedMesh = Assets.Mesh(mesh);
            go.AddComponent<MeshRenderer>().sharedMaterial = Assets.Material(material);
            return go;
        }

        static Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

        /// <summary>One clip asset per name, so reloading a level keeps the same music.</summary>
        static AudioClip Clip(string name)
        {
            if (!clips.TryGetValue(name, out AudioClip clip)) clips[name] = clip = new AudioClip { name = name };
            return clip;
        }
    }
}
