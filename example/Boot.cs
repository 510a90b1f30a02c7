/*
 * Builds each scene's GameManager object tree in code and fills its references, so it reads
 * Assets.Settings, Assets.Mixer and Assets sprites, and those are still null if Assets.Create has
 * not run first. Build makes the root and then, in order, the cameras, dialogue runner, audio
 * sources, effects, EventSystem and a canvas whose UI comes from the PauseMenu, HatButton and
 * SettingsMenu helpers. Each helper first creates its child objects, then adds button listeners
 * that call the owning menu's methods, and last hands the menu its fields, most of them through
 * Wire.Set by field name. SettingsMenu is public so another scene can build the same settings menu
 * under its own parent with its own back action.
 */
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Yarn.Unity;

namespace Example
{
    /// <summary>
    /// The boot objects every scene holds: the GameManager tree with its cameras, audio, dialogue
    /// runner, UI (interact prompt, item panel, pause menu with settings and hats, fade) and the
    /// EventSystem. The first GameManager survives scene loads; later copies destroy themselves.
    /// </summary>
    public static class Boot
    {
        public static GameManager Build()
        {
            // Every scene object below is parented to this root, except the impact effect and the
            // hat button template, which have no parent and are passed to Host.MakePrefab.
            var gm = Wire.Obj<GameManager>("GameManager");
            Transform root = gm.transform;
            gm.settings = Assets.Settings;
            gm.audioMixer = Assets.Mixer;
            gm.postDeathTime = 1f;

            // Cameras: the main camera carries the brain; the follow camera is live, the close-up
            // camera takes over when its priority is raised.
            var cam = Wire.Obj<Camera>("Main Camera", root);
            // The MainCamera tag is what Unity's Camera.main looks up.
            cam.gameObject.tag = "MainCamera";
            gm.cineBrain = cam.gameObject.AddComponent<CinemachineBrain>();
            gm.cineCam = Wire.Obj<CinemachineCamera>("Follow Camera", root);
            gm.cineCam.Priority = 1;
            gm.cineCam.gameObject.AddComponent<CinemachinePositionComposer>();
            gm.cineCam.gameObject.AddComponent<CinemachineConfiner3D>();
            gm.closeCam = Wire.Obj<CinemachineCamera>("Close-up Camera", root);
            gm.closeCam.Priority = 0;
            gm.closeUpVolume = Wire.Obj<Volume>("Close-up Volume", root);
            // A Volume's weight of 0 means its post-processing has no effect until the weight is
            // raised.
            gm.closeUpVolume.weight = 0;

            gm.dialogueRunner = Wire.Obj<DialogueRunner>("Dialogue Runner", root);
            // The fix component sits on the runner's own object and gets a direct reference to
            // that runner.
            gm.dialogueRunner.gameObject.AddComponent<DialogueSelectFix>().dialogueRunner = gm.dialogueRunner;

            // Only the music source loops; the jingle and menu navigation sources play once per
            // Play call.
            gm.musicSource = Audio("Music", root, true);
            gm.jingleSource = Audio("Jingle", root, false);
            // The jingle is the only one of the three sources that gets a clip here.
            gm.jingleSource.clip = new AudioClip { name = "item jingle" };
            gm.menuNavSound = Audio("Menu Nav Sound", root, false);

            gm.fadeOutFeedbacks = Wire.Obj<MMF_Player>("Fade Out Feedbacks", root);
            gm.initOnceObject = Wire.Obj("Init Once", root, false);

            var impact = new GameObject("Impact Effect");
            impact.AddComponent<ParticleSystem>();
            // The impact effect is made without a parent and kept as a prefab reference, so it is
            // not part of the GameManager tree.
            Host.MakePrefab(impact);
            gm.impactEffect = impact;

            Wire.Obj<EventSystem>("EventSystem", root);

            // UI
            var canvas = Wire.Canvas("Canvas", root);
            Transform ui = canvas.transform;

            gm.interactPrompt = Wire.UI<InteractPrompt>("Interact Prompt", ui, false);
            gm.interactPrompt.canvas = canvas;
            gm.interactPrompt.label = Wire.Text("Label", gm.interactPrompt.transform);

            gm.getItemUI = Wire.UI<GetItemUI>("Get Item UI", ui, false);
            // GetItemUI's text is assigned by field name through Wire.Set, unlike the interact
            // prompt's label, which is assigned directly.
            Wire.Set(gm.getItemUI, "text", Wire.Text("Text", gm.getItemUI.transform));

            // The pause menu is built before the fade, so the fade is the canvas's last child.
            gm.pauseMenu = PauseMenu(ui, gm);

            // The fade covers the screen; it starts clear and the transitions fade it.
            var fade = Wire.UI<CanvasGroup>("Fade", ui);
            // As the last canvas child the fade draws over all other UI; an opaque black Image
            // with group alpha 0 starts fully transparent.
            fade.gameObject.AddComponent<Image>().color = Color.black;
            fade.alpha = 0;
            gm.fadeout = fade;
            return gm;
        }

        static AudioSource Audio(string name, Transform parent, bool loop)
        {
            var source = Wire.Obj<AudioSource>(name, parent);
            source.loop = loop;
            return source;
        }

        /// <summary>
        /// Builds the pause menu's submenus, routes their buttons to PauseMenu methods, and then
        /// assigns every field PauseMenu needs.
        /// </summary>
        static PauseMenu PauseMenu(Transform ui, GameManager gm)
        {
            var menu = Wire.UI<PauseMenu>("Pause Menu", ui);
            Transform m = menu.transform;

            // First menu
            var first = Wire.UI("First Menu", m, false);
            var resume = Wire.Button("Resume", first, menu.Toggle);
            var hats = Wire.Button("Hats", first, menu.ToHatMenu);
            var settings = Wire.Button("Settings", first, menu.ToSettingsMenu);
            var tree = Wire.Button("Tree", first, menu.TreeBtn);
            var toMain = Wire.Button("Main Menu", first, menu.ToMainMenu);
            var wishlist = Wire.Button("Wishlist", first, menu.WishlistLink);
            var quit = Wire.Button("Quit", first, menu.ToQuitConfirm);
            Wire.Column(resume, hats, settings, tree, toMain, wishlist, quit);

            // Quit confirmation
            var quitConfirm = Wire.UI("Quit Confirm", m, false);
            Wire.Text("Question", quitConfirm, "Quit the game?");
            var no = Wire.Button("No", quitConfirm, menu.ToFirstMenu);
            var yes = Wire.Button("Yes", quitConfirm, menu.Quit);
            Wire.Row(no, yes);

            // Hat menu: the "no hat" button, then one spawned button per hat in the list, laid out in a row
            var hatMenu = Wire.UI("Hat Menu", m, false);
            // The coin label starts at "Coins: 0", 100 units above the hat menu's centre.
            var coinCount = Wire.At(Wire.Text("Coin Count", hatMenu, "Coins: 0"), 0, 100);
            var noHat = HatButton("No Hat", hatMenu);
            // The hat list sits 200 units to the right, and its layout group spaces the spawned
            // buttons 200 units apart.
            var hatList = Wire.At(Wire.UI("Hat List", hatMenu), 200, 0);
            hatList.gameObject.AddComponent<HorizontalLayoutGroup>().spacing = 200;
            var hatsBack = Wire.Button("Back", hatMenu, menu.ToFirstMenu);
            // Column takes the no-hat entry's CustomButton, not the HatBtn component.
            Wire.Column(noHat.button, hatsBack);

            // The template is built with no parent so it stays outside the menu; its OnPress
            // listener was already added in HatButton.
            var hatPrefab = HatButton("Hat Button", null);
            Host.MakePrefab(hatPrefab.gameObject);

            // Settings
            var settingsMenu = SettingsMenu(m, menu.ToFirstMenu, out Selectable settingsDefault);

            // The tree that attacks the player from the menu's tree button
            var attackTree = (RectTransform)Wire.Image("Attack Tree", m, Assets.Sprite("attack tree"), false).transform;
            attackTree.anchoredPosition = new Vector2(-800, -300);
            var windUp = Wire.UI("Wind Up Pos", m);
            windUp.anchoredPosition = new Vector2(-600, -200);
            windUp.localScale = Vector3.one * 1.5f;

            // Field names are passed as strings, so the compiler cannot check them against
            // PauseMenu; a renamed field has to be renamed here too.
            Wire.Set(menu, "firstMenu", first.gameObject);
            Wire.Set(menu, "quitConfirmMenu", quitConfirm.gameObject);
            Wire.Set(menu, "defaultBtn", (Selectable)resume);
            Wire.Set(menu, "hatMenu", hatMenu.gameObject);
            Wire.Set(menu, "hatDefaultBtn", noHat);
            // settingsMenu is the only PauseMenu field here assigned directly rather than by name.
            menu.settingsMenu = settingsMenu;
            Wire.Set(menu, "settingsDefaultBtn", settingsDefault);
            Wire.Set(menu, "quitConfirmDefaultBtn", (Selectable)no);
            Wire.Set(menu, "hatList", (Transform)hatList);
            Wire.Set(menu, "hatBtnPrefab", hatPrefab);
            Wire.Set(menu, "coinCount", (TMP_Text)coinCount);
            Wire.Set(menu, "attackTree", attackTree);
            Wire.Set(menu, "windUpPos", windUp);
            return menu;
        }

        /// <summary>
        /// Shared by the in-scene no-hat button and the hat template, so every hat button gets the
        /// same children and its press listener.
        /// </summary>
        static HatBtn HatButton(string name, Transform parent)
        {
            var btn = Wire.Button(name, parent);
            var hat = btn.gameObject.AddComponent<HatBtn>();
            hat.button = btn;
            // The icon starts as the no-hat sprite, while unknownIcon is stored as a bare sprite
            // with no Image of its own.
            hat.icon = Wire.Image("Icon", btn.transform, Assets.Sprite("no hat icon"));
            hat.unknownIcon = Assets.Sprite("unknown hat icon");
            hat.lostIcon = Wire.Image("Lost Icon", btn.transform, Assets.Sprite("lost icon"), false);
            hat.selectedIcon = Wire.Image("Selected Icon", btn.transform, Assets.Sprite("selected icon"), false);
            btn.onPress.AddListener(hat.OnPress);
            return hat;
        }

        /// <summary>
        /// The settings menu (pause menu and main menu each hold one): audio, visuals and controls
        /// tabs; back returns to the owner's menu. defaultBtn is the button selected on entry.
        /// </summary>
        public static SettingsMenu SettingsMenu(Transform parent, UnityAction back, out Selectable defaultBtn)
        {
            var menu = Wire.UI<SettingsMenu>("Settings Menu", parent, false);
            Transform m = menu.transform;

            var audioTab = Wire.Button("Audio", m, menu.ToAudioSubmenu);
            var visualsTab = Wire.Button("Visuals", m, menu.ToVisualsSubmenu);
            var controlsTab = Wire.Button("Controls", m, menu.ToControlsSubmenu);
            // Back runs whatever action the caller passes, which is how each owner returns to its
            // own menu.
            var backBtn = Wire.Button("Back", m, back);
            Wire.Column(audioTab, visualsTab, controlsTab, backBtn);
            // Only the audio tab's highlight is built without the false flag, matching the audio
            // submenu and defaultBtn, the audio tab.
            var audioHighlight = Wire.Image("Highlight", audioTab.transform);
            var visualsHighlight = Wire.Image("Highlight", visualsTab.transform, null, false);
            var controlsHighlight = Wire.Image("Highlight", controlsTab.transform, null, false);

            // Audio: five volume sliders (0..100, 50 is unity gain) with their numbers. The submenus
            // sit right of the tabs, as they show together with them.
            var audio = Wire.At(Wire.UI("Audio Submenu", m), 400, 0);
            // This name order fixes the slider indices used below: 0 master, 1 music, 2 sfx, 3
            // ambiance, 4 menu.
            string[] names = { "Master", "Music", "Sfx", "Ambiance", "Menu" };
            var sliders = new Slider[5];
            var numbers = new TMP_Text[5];
            for (int i = 0; i < 5; i++)
            {
                sliders[i] = Wire.Slider(names[i] + " Volume", audio, 0, 100, true, 50);
                // Each number label is a child of its slider and starts at "50", matching the
                // slider's starting value.
                numbers[i] = Wire.Text("Number", sliders[i].transform, "50");
            }
            var audioDone = Wire.Button("Done", audio, menu.ReturnStoredSelection);
            Wire.Column(sliders[0], sliders[1], sliders[2], sliders[3], sliders[4], audioDone);

            // Visuals: full screen, quality and resolution
            var visuals = Wire.At(Wire.UI("Visuals Submenu", m, false), 400, 0);
            var fullScreen = Wire.UI<Toggle>("Full Screen", visuals);
            var quality = Wire.UI<TMP_Dropdown>("Quality", visuals);
            // Quality gets three fixed entries, and no options are added to the resolution
            // dropdown here.
            quality.AddOptions(new List<string> { "Low", "Medium", "High" });
            var resolution = Wire.UI<TMP_Dropdown>("Resolution", visuals);
            var visualsDone = Wire.Button("Done", visuals, menu.ReturnStoredSelection);
            Wire.Column(fullScreen, quality, resolution, visualsDone);

            // Controls: reset the binding overrides of one control scheme, or of all
            var controls = Wire.At(Wire.UI("Controls Submenu", m, false), 400, 0);
            var resetKeyboard = Wire.Button("Reset Keyboard", controls);
            var resetGamepad = Wire.Button("Reset Gamepad", controls);
            var resetAll = Wire.Button("Reset All", controls);
            var controlsDone = Wire.Button("Done", controls, menu.ReturnStoredSelection);
            Wire.Column(resetKeyboard, resetGamepad, resetAll, controlsDone);
            // The scheme strings must equal control scheme names in InputSystem.actions; Reset All
            // passes an empty scheme and uses ResetAllBindings instead.
            ResetButton(resetKeyboard, "Keyboard&Mouse", false);
            ResetButton(resetGamepad, "Gamepad", false);
            ResetButton(resetAll, "", true);

            // A tab shows its submenu and hands the focus to it; the submenu's Done gives it back.
            audioTab.onPress.AddListener(menu.StoreSelection);
            audioTab.onPress.AddListener(sliders[0].Select);
            visualsTab.onPress.AddListener(menu.StoreSelection);
            visualsTab.onPress.AddListener(fullScreen.Select);
            controlsTab.onPress.AddListener(menu.StoreSelection);
            controlsTab.onPress.AddListener(resetKeyboard.Select);

            Wire.Set(menu, "audioSubmenu", audio.gameObject);
            Wire.Set(menu, "audioBtnHighlight", audioHighlight.gameObject);
            Wire.Set(menu, "audioMixer", Assets.Mixer);
            Wire.Set(menu, "masterVolumeSlider", sliders[0]);
            Wire.Set(menu, "musicVolumeSlider", sliders[1]);
            Wire.Set(menu, "sfxVolumeSlider", sliders[2]);
            Wire.Set(menu, "ambianceVolumeSlider", sliders[3]);
            Wire.Set(menu, "menuVolumeSlider", sliders[4]);
            Wire.Set(menu, "masterVolumeNumber", numbers[0]);
            Wire.Set(menu, "musicVolumeNumber", numbers[1]);
            Wire.Set(menu, "sfxVolumeNumber", numbers[2]);
            Wire.Set(menu, "ambianceVolumeNumber", numbers[3]);
            Wire.Set(menu, "menuVolumeNumber", numbers[4]);
            // The 1f save delay is set here by field name like the other settings fields.
            Wire.Set(menu, "saveDelay", 1f);
            Wire.Set(menu, "visualsSubmenu", visuals.gameObject);
            Wire.Set(menu, "visualsBtnHighlight", visualsHighlight.gameObject);
            Wire.Set(menu, "fullScreen", fullScreen);
            Wire.Set(menu, "quality", quality);
            Wire.Set(menu, "resolutionsDropdown", resolution);
            Wire.Set(menu, "controlsSubmenu", controls.gameObject);
            Wire.Set(menu, "controlsBtnHighlight", controlsHighlight.gameObject);
            defaultBtn = audioTab;
            return menu;
        }

        /// <summary>
        /// Each reset button gets its own ResetDeviceBindings, pointed at the project-wide
        /// InputSystem.actions; the flag chooses which reset method the press calls.
        /// </summary>
        static void ResetButton(CustomButton btn, string scheme, bool all)
        {
            var reset = btn.gameObject.AddComponent<ResetDeviceBindings>();
            Wire.Set(reset, "inputActions", InputSystem.actions);
            Wire.Set(reset, "targetControlScheme", scheme);
            if (all) btn.onPress.AddListener(reset.ResetAllBindings);
            else btn.onPress.AddListener(reset.ResetControlSchemeBinding);
        }
    }
}
