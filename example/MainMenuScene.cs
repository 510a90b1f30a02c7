/*
 * Builds the main menu scene in code: the boot objects, a canvas, and a MainMenu whose screens are
 * created as its children. These are the first menu, the save list, credits, character choice,
 * file confirm, level select and settings. Buttons are wired to MainMenu methods as they are made.
 * The screen roots, their first selectables and the prefabs are then handed to the menu by field
 * name through Wire.Set, so those strings must match the menu's fields. The level button, locked
 * level and save slot prefabs are built without a parent and marked as assets through
 * Host.MakePrefab before anything references them.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The "mainMenu" scene (build index 0): the boot objects and the MainMenu with its first menu,
    /// save list (SaveSelectSlot prefab with a wanted poster), file confirm, character choice,
    /// level select, settings and credits.
    /// </summary>
    public static class MainMenuScene
    {
        /// <summary>The menu of the last main menu scene built (null once that scene is unloaded).</summary>
        public static MainMenu menu;

        public static MainMenu Build()
        {
            Boot.Build();

            var canvas = Wire.Canvas("Main Menu Canvas", null);
            // This local shadows the static menu field, which is assigned only at the end through
            // the qualified name MainMenuScene.menu.
            var menu = Wire.UI<MainMenu>("Main Menu", canvas.transform);
            Transform m = menu.transform;

            // First menu
            var first = Wire.UI("First Menu", m);
            // Continue does not resume a game directly; it opens the save list, where a save is
            // picked first.
            var continueBtn = Wire.Button("Continue", first, menu.ShowSavesList);
            // New Game and Challenge Mode call the same method, differing only in the flag (false
            // here, true for challenge mode).
            var startBtn = Wire.Button("New Game", first, () => menu.StartNewGame(false));
            var kaizoBtn = Wire.Button("Challenge Mode", first, () => menu.StartNewGame(true));
            var settingsBtn = Wire.Button("Settings", first, menu.ToSettings);
            var creditsBtn = Wire.Button("Credits", first, menu.ShowCredits);
            var wishlistBtn = Wire.Button("Wishlist", first, menu.WishlistLink);
            var discordBtn = Wire.Button("Discord", first, menu.DiscordLink);
            var quitBtn = Wire.Button("Quit", first, menu.Quit);
            Wire.Column(continueBtn, startBtn, kaizoBtn, settingsBtn, creditsBtn, wishlistBtn, discordBtn, quitBtn);

            // Save list: a scroll view whose content holds one slot per save
            var saveSelect = Wire.UI("Save Select", m, false);
            var scroll = Wire.UI<ScrollRect>("Save Scroll View", saveSelect);
            var viewport = Wire.UI("Viewport", scroll.transform);
            var saveList = Wire.UI("Save List", viewport);
            // The scroll rect needs both references: the viewport clips and the content scrolls,
            // and saveList is also given to the menu below as the parent for spawned save slots.
            scroll.viewport = viewport;
            scroll.content = saveList;
            var savesBack = Wire.Button("Back", saveSelect, menu.ShowFirstMenu);
            Wire.At(savesBack, 0, -400);

            // Credits
            var credits = Wire.UI("Credits", m, false);
            Wire.Text("Text", credits, "Trees Hate You\nA game about trees that hate you.");
            var creditsBack = Wire.Button("Back", credits, menu.ShowFirstMenu);

            // Character choice for a new game
            var charaChoice = Wire.UI("Character Choice", m, false);
            // The challenge note starts hidden; the menu receives it as kaizoInfo to show or hide.
            var kaizoInfo = Wire.Text("Challenge Info", charaChoice, "Challenge mode: more traps.");
            kaizoInfo.gameObject.SetActive(false);
            var defaultChara = Wire.Button("Default Character", charaChoice, menu.ChooseDefaultChara);
            var customChara = Wire.Button("Custom Character", charaChoice, menu.ChooseCustomChara);
            var charaBack = Wire.Button("Back", charaChoice, menu.ShowFirstMenu);
            Wire.Column(defaultChara, customChara, charaBack);

            // File confirm: continue, replay a level, delete
            var fileConfirm = Wire.UI("File Confirm", m, false);
            var fileText = Wire.Text("Chapter", fileConfirm);
            var fileContinue = Wire.Button("Continue", fileConfirm, menu.ChooseSave);
            var fileLevels = Wire.Button("Level Select", fileConfirm, menu.ToLevelSelect);
            var fileDelete = Wire.Button("Delete", fileConfirm, menu.DeleteSave);
            // Back from file confirm returns to the save list rather than the first menu, because
            // a file is reached from that list.
            var fileBack = Wire.Button("Back", fileConfirm, menu.ShowSavesList);
            Wire.Column(fileContinue, fileLevels, fileDelete, fileBack);

            // Level select: one row per act, level buttons spawned from prefabs and laid out in it
            var levelSelect = Wire.UI<LevelSelect>("Level Select", m, false);
            levelSelect.rows = new[] { Wire.UI("Act 1", levelSelect.transform), Wire.UI("Act 2", levelSelect.transform) };
            // The second act's row is shifted 120 units down so the two rows do not overlap.
            Wire.At(levelSelect.rows[1], 0, -120);
            // Each row lays out its spawned level buttons horizontally, 200 units apart.
            foreach (RectTransform row in levelSelect.rows) row.gameObject.AddComponent<HorizontalLayoutGroup>().spacing = 200;
            // With a null parent the button is a root object that can become a prefab on its own.
            var levelBtn = Wire.UI<LabeledButton>("Level Button", null);
            levelBtn.gameObject.AddComponent<Image>();
            levelBtn.btn = levelBtn.gameObject.AddComponent<CustomButton>();
            levelBtn.label = Wire.Text("Label", levelBtn.transform);
            Host.MakePrefab(levelBtn.gameObject);
            levelSelect.levelBtn = levelBtn;
            var locked = Wire.Image("Locked Level", null, Assets.Sprite("lock"));
            Host.MakePrefab(locked.gameObject);
            levelSelect.lockedBtn = locked.gameObject;
            // Level select is reached from file confirm, but its Back goes to the save list.
            var levelsBack = Wire.Button("Back", levelSelect.transform, menu.ShowSavesList);
            Wire.At(levelsBack, 0, -300);

            // The settings screen comes from Boot, and its out parameter returns the control that
            // is stored as settingsStartBtn.
            var settings = Boot.SettingsMenu(m, menu.ShowFirstMenu, out Selectable settingsDefault);

            // These fields are set through Wire.Set by their string names, so renaming a field on
            // MainMenu requires the same change here.
            Wire.Set(menu, "continueBtn", (Selectable)continueBtn);
            Wire.Set(menu, "startBtn", (Selectable)startBtn);
            Wire.Set(menu, "creditsBackBtn", (Selectable)creditsBack);
            Wire.Set(menu, "settingsStartBtn", settingsDefault);
            Wire.Set(menu, "charaChoiceDefaultBtn", (Selectable)defaultChara);
            Wire.Set(menu, "fileConfirmContinueBtn", (Selectable)fileContinue);
            Wire.Set(menu, "kaizoOption", (Selectable)kaizoBtn);
            Wire.Set(menu, "firstMenu", first.gameObject);
            Wire.Set(menu, "saveSelectMenu", saveSelect.gameObject);
            Wire.Set(menu, "creditsScreen", credits.gameObject);
            Wire.Set(menu, "charaChoiceScreen", charaChoice.gameObject);
            Wire.Set(menu, "fileConfirmScreen", fileConfirm.gameObject);
            // Unlike the other screens, the level select is passed as its LevelSelect component
            // rather than as its GameObject.
            Wire.Set(menu, "levelSelectScreen", levelSelect);
            Wire.Set(menu, "settingsMenu", settings);
            menu.saveScrollView = scroll;
            menu.saveList = saveList;
            menu.fileConfirmText = fileText;
            menu.kaizoInfo = kaizoInfo.gameObject;
            // A new slot prefab is built on every call to Build.
            Wire.Set(menu, "saveSelectSlotPrefab", SaveSlotPrefab());
            MainMenuScene.menu = menu;
            return menu;
        }

        /// <summary>A save slot: a button with the level name, the character's wanted poster and a challenge-mode badge.</summary>
        static SaveSelectSlot SaveSlotPrefab()
        {
            var slot = Wire.UI<SaveSelectSlot>("Save Slot", null);
            slot.gameObject.AddComponent<Image>();
            slot.button = slot.gameObject.AddComponent<CustomButton>();
            Wire.Set(slot, "levelDisplay", (TMP_Text)Wire.Text("Level", slot.transform));
            // The slot's poster is created with autoGenerate off.
            Wire.Set(slot, "poster", Poster(slot.transform, false));
            Wire.Set(slot, "challengeMode", (Transform)Wire.Image("Challenge Mode", slot.transform, Assets.Sprite("skull"), false).transform);
            Host.MakePrefab(slot.gameObject);
            return slot;
        }

        /// <summary>A UI wanted poster: layers are copies of the hidden prototype image.</summary>
        public static WantedPoster Poster(Transform parent, bool autoGenerate)
        {
            var poster = Wire.UI<WantedPoster>("Wanted Poster", parent);
            poster.gameObject.AddComponent<Image>().sprite = Assets.Sprite("poster paper");
            // The prototype image has no sprite and is created with the false flag; layers are
            // copied from it, so it is not itself a visible layer.
            var proto = Wire.Image("Layer Prototype", poster.transform, null, false);
            Wire.Set(poster, "options", Assets.Options);
            Wire.Set(poster, "protoImage", proto);
            Wire.Set(poster, "autoGenerate", autoGenerate);
            return poster;
        }
    }
}
