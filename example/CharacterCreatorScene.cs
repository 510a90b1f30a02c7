/*
 * Builds the character creator scene in code: Boot.Build first, then a canvas holding the
 * CharacterCreatorUI, its button templates, menus, eye colour and size sliders, a start button and
 * a poster. The order matters: the menus exist before the character, and the poster's Generate
 * listens to the creator's onOptionSelected so it follows every choice. The character rig comes
 * from Character, which builds a seven-bone skeleton and its avatar. Each Build overwrites the
 * static creator and poster fields.
 */
using CharacterCreator;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The "characterCreator" scene: the boot objects, the CharacterCreatorUI with its menus and
    /// button prefabs, a wanted poster that follows the choices, and the character on a turntable.
    /// </summary>
    public static class CharacterCreatorScene
    {
        /// <summary>The creator of the last scene built, and its wanted poster.</summary>
        public static CharacterCreatorUI creator;
        public static WantedPoster poster;

        public static CharacterCreatorUI Build()
        {
            // The GameManager tree comes first; its return value is not kept here.
            Boot.Build();

            // The menus come first so their Awake (which picks the first options) runs before the
            // character's Awake applies the save's appearance over them.
            var canvas = Wire.Canvas("Creator Canvas", null);
            var ui = Wire.UI<CharacterCreatorUI>("Character Creator", canvas.transform);
            Transform u = ui.transform;
            ui.selectedBtnColor = Color.yellow;
            ui.unselectedBtnColor = Color.white;
            ui.rotateSpeed = 50;

            // Templates are made with no parent; the type button template needs a separate
            // MakePrefab call because TypeButton also builds the in-scene Skin button.
            ui.optionButton = OptionButtonPrefab();
            ui.optionTypeButton = TypeButton("Option Type Button", null);
            Host.MakePrefab(ui.optionTypeButton.gameObject);
            ui.materialButton = MaterialButtonPrefab("Material Button");
            ui.bigMaterialButton = MaterialButtonPrefab("Big Material Button");

            ui.optionTypeMenu = Wire.At(Wire.UI("Option Types", u), -600, 300);
            // The Skin button is a scene object rather than a template: it is labelled "Skin" and
            // loads the skin options when pressed.
            ui.skinBtn = Wire.At(TypeButton("Skin", u), -600, 380);
            ui.skinBtn.label.SetText("Skin");
            ui.skinBtn.btn.onPress.AddListener(ui.LoadSkinOptions);
            ui.optionMenu = Wire.At(Wire.UI("Options", u), -600, 100);
            // The menus share x = -600; the three material rows sit 60 units apart, at -160, -220
            // and -280.
            ui.bigMaterialsMenu = Wire.At(Wire.UI("Big Materials", u), -600, -100);
            ui.materialsMenu = Wire.At(Wire.UI("Materials", u), -600, -160);
            ui.materialsMenu2 = Wire.At(Wire.UI("Materials 2", u), -600, -220);
            ui.materialsMenu3 = Wire.At(Wire.UI("Materials 3", u), -600, -280);

            var eyes = Wire.At(Wire.UI("Eye Color", u, false), -200, -100);
            ui.eyeColorSection = eyes.gameObject;
            ui.eyeHue = Wire.Slider("Hue", eyes, 0, 1, false, 0);
            ui.eyeSat = Wire.Slider("Saturation", eyes, 0, 1, false, 0);
            ui.eyeVal = Wire.Slider("Value", eyes, 0, 1, false, 0);
            Wire.Column(ui.eyeHue, ui.eyeSat, ui.eyeVal);
            // Each listener discards the slider value and calls UpdateEyeColor without arguments.
            ui.eyeHue.onValueChanged.AddListener(v => ui.UpdateEyeColor());
            ui.eyeSat.onValueChanged.AddListener(v => ui.UpdateEyeColor());
            ui.eyeVal.onValueChanged.AddListener(v => ui.UpdateEyeColor());

            // Size runs from 0.5 to 1.5 and starts at 1; SetSize receives the slider value
            // directly.
            var size = Wire.At(Wire.Slider("Size", u, 0.5f, 1.5f, false, 1), 600, -300);
            size.onValueChanged.AddListener(ui.SetSize);
            var start = Wire.Button("Start", u, ui.StartGame);
            Wire.At(start, 600, -400);

            poster = Wire.At(MainMenuScene.Poster(u, true), 500, 200);
            ui.onOptionSelected.AddListener(poster.Generate);

            // The character stands on a platform that the turn input rotates.
            ui.platform = Wire.Obj("Platform").transform;
            // The character is a child of the platform, so rotating the platform turns the
            // character with it.
            ui.chara = Character("Character", ui.platform);
            creator = ui;
            return ui;
        }

        /// <summary>
        /// A character rig as the player and the creator hold it: an Animator with a small humanoid
        /// skeleton and a CreatedCharacter using the project's options (meshes are added by it).
        /// </summary>
        public static CreatedCharacter Character(string name, Transform parent)
        {
            // The Animator is added before CreatedCharacter, and the same Animator is handed to it
            // along with the project's options.
            var go = Wire.Obj(name, parent);
            var anim = go.AddComponent<Animator>();
            var chara = go.AddComponent<CreatedCharacter>();
            chara.options = Assets.Options;
            chara.animator = anim;

            // Armature: Hips > Spine > Head / LeftHand / RightHand, Hips > LeftFoot / RightFoot
            Transform armature = Wire.Obj("Armature", go.transform).transform;
            // With these offsets, relative to the rig: hips at y 1, spine at 1.3, head at 1.8,
            // hands at x ±0.6 on the spine's height, feet at y 0 and x ±0.2.
            Transform hips = Bone("Hips", armature, new Vector3(0, 1, 0));
            Transform spine = Bone("Spine", hips, new Vector3(0, 0.3f, 0));
            Transform head = Bone("Head", spine, new Vector3(0, 0.5f, 0));
            Transform leftHand = Bone("LeftHand", spine, new Vector3(-0.6f, 0, 0));
            Transform rightHand = Bone("RightHand", spine, new Vector3(0.6f, 0, 0));
            Transform leftFoot = Bone("LeftFoot", hips, new Vector3(-0.2f, -1, 0));
            Transform rightFoot = Bone("RightFoot", hips, new Vector3(0.2f, -1, 0));
            chara.rootBone = armature;
            // The same order as the first five of Assets.BoneNames: head, left hand, right hand,
            // left foot, right foot.
            chara.referenceBones = new[] { head, leftHand, rightHand, leftFoot, rightFoot };
            // The avatar is built last because Assets.Avatar records each bone's current local
            // pose; a bone moved afterwards would not be reflected in it.
            anim.avatar = Assets.Avatar(armature);
            return chara;
        }

        static Transform Bone(string name, Transform parent, Vector3 localPos)
        {
            Transform t = Wire.Obj(name, parent).transform;
            t.localPosition = localPos;
            return t;
        }

        /// <summary>
        /// The background Image and CustomButton sit on the root, and the selected glow starts
        /// hidden.
        /// </summary>
        static CharacterOptionButton OptionButtonPrefab()
        {
            var b = Wire.UI<CharacterOptionButton>("Option Button", null);
            b.background = b.gameObject.AddComponent<Image>();
            b.btn = b.gameObject.AddComponent<CustomButton>();
            b.iconHolder = Wire.Image("Icon", b.transform);
            b.selectedGlow = Wire.Image("Selected Glow", b.transform, null, false).gameObject;
            Host.MakePrefab(b.gameObject);
            return b;
        }

        static CharacterOptionTypeButton TypeButton(string name, Transform parent)
        {
            var b = Wire.UI<CharacterOptionTypeButton>(name, parent);
            b.image = b.gameObject.AddComponent<Image>();
            b.btn = b.gameObject.AddComponent<CustomButton>();
            b.label = Wire.Text("Label", b.transform);
            return b;
        }

        static MaterialOptionButton MaterialButtonPrefab(string name)
        {
            var b = Wire.UI<MaterialOptionButton>(name, null);
            b.background = b.gameObject.AddComponent<Image>();
            b.btn = b.gameObject.AddComponent<CustomButton>();
            b.iconHolder = Wire.Image("Icon", b.transform);
            b.treeImage = Wire.Image("Tree", b.transform);
            // Every material button gets the same two fallen-tree sprites to pick from for its
            // tree image.
            b.treeSpriteOptions = new[] { Assets.Sprite("fallen tree 1"), Assets.Sprite("fallen tree 2") };
            b.selectedGlow = Wire.Image("Selected Glow", b.transform, null, false).gameObject;
            Host.MakePrefab(b.gameObject);
            return b;
        }
    }
}
