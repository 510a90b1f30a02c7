using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The "end" scene: the player on a strip of ground; walking into the trigger starts the
    /// EndSequence (the player turns and waves while a tree flies in from behind), which then shows
    /// the end screen (EndScreen) with continue, credits (CreditsScreen), main menu and links.
    /// Continue plays the ending clip, whose events fade out and load the afterlife.
    /// </summary>
    public static class EndScene
    {
        public static Vector3 playerStart = new Vector3(0, 0, 0);
        public static Vector3 triggerPosition = new Vector3(3, 1, 0);

        /// <summary>The objects of the last end scene built.</summary>
        public static EndSequence sequence;
        public static EndScreen screen;
        public static CreditsScreen credits;

        public static EndSequence Build()
        {
            Boot.Build();

            var stuff = Wire.Obj<SceneStuff>("Scene Stuff");
            stuff.checkpoints = new Checkpoint[0];
            stuff.levelIndex = 2;
            Wire.Set(stuff, "music", new AudioClip { name = "end music" });

            var ground = Wire.Obj<BoxCollider>("Ground");
            ground.size = new Vector3(200, 1, 20);
            ground.transform.position = new Vector3(0, -0.5f, 0);

            PlayerController player = Levels.BuildPlayer(playerStart);

            // The tree that ends it all: it starts hidden 20 units behind the trigger and flies right.
            var treeGo = Wire.Obj("End Tree", null, false);
            treeGo.transform.position = triggerPosition + new Vector3(-20, 0, 0);
            treeGo.AddComponent<BoxCollider>().size = new Vector3(1, 4, 1);
            var body = treeGo.AddComponent<Rigidbody>();
            body.isKinematic = true;
            var fly = treeGo.AddComponent<LinearFlyTree>();
            fly.totalChange = new Vector3(30, 0, 0);
            fly.speed = 6;
            fly.feedbacks = Wire.Obj<MoreMountains.Feedbacks.MMF_Player>("Hit Feedbacks", treeGo.transform);
            var seq = treeGo.AddComponent<EndSequence>();
            seq.corpse = Wire.Obj("Corpse", treeGo.transform, false);
            seq.cineCam = Wire.Obj<CinemachineCamera>("End Camera", treeGo.transform, false);
            seq.cineCam.Priority = 20;
            seq.anim = treeGo.AddComponent<Animation>();
            // The clip's events: the fade starts with it, and at its end the afterlife loads.
            seq.anim.clip = new AnimationClip { name = "ending", length = 3, events = new[]
            {
                new AnimationEvent { time = 0, functionName = nameof(EndSequence.StartFade) },
                new AnimationEvent { time = 3, functionName = nameof(EndSequence.ToAfterlife) },
            } };
            seq.aud = treeGo.AddComponent<AudioSource>();
            seq.aud.clip = new AudioClip { name = "ending", length = 3 };

            var trigger = Wire.Obj<BoxCollider>("End Trigger");
            trigger.transform.position = triggerPosition;
            trigger.isTrigger = true;
            trigger.size = new Vector3(1, 4, 10);
            trigger.gameObject.AddComponent<SimpleTriggerEvent>().onTrigger.AddListener(seq.StartSequence);

            // End screen and credits
            var canvas = Wire.Canvas("End Canvas", null);
            screen = Wire.UI<EndScreen>("End Screen", canvas.transform, false);
            Transform s = screen.transform;
            screen.sceneIndex = 0;
            var continueBtn = Wire.Button("Continue", s, seq.PlayEnding);
            var creditsBtn = Wire.Button("Credits", s);
            var menuBtn = Wire.Button("Main Menu", s, screen.Restart);
            var newsletter = Wire.Button("Newsletter", s, screen.NewsletterLink);
            var wishlist = Wire.Button("Wishlist", s, screen.WishlistLink);
            var quit = Wire.Button("Quit", s, screen.Quit);
            Wire.Column(continueBtn, creditsBtn, menuBtn, newsletter, wishlist, quit);
            screen.btn = continueBtn;
            screen.baseGameMessage = Wire.Text("Base Game Message", s, "Thanks for playing!").gameObject;
            screen.kaizoMessage = Wire.Text("Challenge Message", s, "You beat challenge mode!").gameObject;

            credits = Wire.At(Wire.UI<CreditsScreen>("Credits", canvas.transform, false), 800, 0);
            Wire.Text("Text", credits.transform, "Trees Hate You\nA game about trees that hate you.");
            credits.otherScreen = screen;
            credits.backBtn = Wire.UI<Button>("Back", credits.transform);
            Wire.Text("Label", credits.backBtn.transform, "Back");
            credits.backBtn.onClick.AddListener(credits.CloseCredits);
            creditsBtn.onPress.AddListener(credits.OpenCredits);

            seq.endScreen = screen.gameObject;
            seq.continueBtn = continueBtn;
            sequence = seq;
            return seq;
        }
    }
}
