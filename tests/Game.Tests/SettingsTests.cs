/*
 * Drives the main menu and pause menu settings screens through the EventSystem and checks volume,
 * visuals, tab focus, control resets and saved rebinds. Submit focuses a path under a menu,
 * submits it and steps one frame. The three arrays at the top line up by index for the five volume
 * channels. Restart boots the game again from the same dataDir, so tests can check what was
 * written to PlayerPrefs.json and read back.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class SettingsTests : GameTest
    {
        /// <summary>
        /// The arrays are parallel: index i names the slider, mixer parameter and prefs key of one
        /// channel, so their order must match; the Menu slider drives UiVolume.
        /// </summary>
        static readonly string[] sliders = { "Master", "Music", "Sfx", "Ambiance", "Menu" };
        static readonly string[] mixerParameters = { "MasterVolume", "MusicVolume", "SfxVolume", "AmbianceVolume", "UiVolume" };
        static readonly string[] prefsKeys = { "volume_master", "volume_music", "volume_sfx", "volume_ambiance", "volume_menu" };

        static Transform Settings => Example.MainMenuScene.menu.transform.Find("Settings Menu");

        static GameObject Selected => EventSystem.current.currentSelectedGameObject;

        /// <summary>Focuses the button at path under root and submits it.</summary>
        static void Submit(Transform root, string path)
        {
            EventSystem.current.SetSelectedGameObject(root.Find(path).gameObject);
            EventSystem.current.Submit();
            Host.Frame();
        }

        static void OpenSettings() => Submit(Example.MainMenuScene.menu.transform, "First Menu/Settings");

        /// <summary>
        /// Slider objects are found by their channel name plus " Volume" under the Audio Submenu.
        /// </summary>
        static Slider VolumeSlider(Transform settings, int i) => settings.Find($"Audio Submenu/{sliders[i]} Volume").GetComponent<Slider>();

        static float Mixer(string parameter)
        {
            // GetFloat returns false when the mixer has no parameter by that name, which fails the
            // test rather than returning a stale value.
            Assert.True(Example.Assets.Mixer.GetFloat(parameter, out float value));
            return value;
        }

        string PrefsFile => Path.Combine(dataDir, "PlayerPrefs.json");

        /// <summary>
        /// Null until the prefs file has been written; a missing key also converts to null.
        /// </summary>
        int? SavedPref(string key) => File.Exists(PrefsFile) ? (int?)JObject.Parse(File.ReadAllText(PrefsFile))[key] : null;

        void Restart()
        {
            // Exceptions logged before the restart fail the test here, before the new boot can
            // mask them.
            Assert.Empty(Debug.exceptions);
            Example.Scenes.Start(dataDir);
        }

        [Fact]
        public void VolumeSlidersSetTheMixerAndAreSavedOnceAfterTheDelay()
        {
            OpenSettings();
            for (int i = 0; i < 5; i++)
            {
                Assert.Equal(50, VolumeSlider(Settings, i).value);
                // A slider at 50 leaves its mixer parameter at 0 dB.
                Assert.Equal(0, Mixer(mixerParameters[i]), 1);
            }

            int[] values = { 100, 25, 5, 80, 0 };
            // 100 gives about +6 dB and 25 about -6 dB, while 0 is held at -60 dB.
            float[] decibels = { 6.03f, -6.00f, -19.91f, 4.09f, -60f };
            for (int i = 0; i < 5; i++) VolumeSlider(Settings, i).value = values[i];
            for (int i = 0; i < 5; i++)
            {
                Assert.Equal(decibels[i], Mixer(mixerParameters[i]), 1);
                Assert.Equal(values[i].ToString(), VolumeSlider(Settings, i).transform.Find("Number").GetComponent<TMP_Text>().text);
                // PlayerPrefs holds each new value at once, before anything is written to the
                // file.
                Assert.Equal(values[i], PlayerPrefs.GetInt(prefsKeys[i]));
            }

            Host.Run(0.6f);
            Submit(Settings, "Audio");
            EventSystem.current.Move(MoveDirection.Left);
            // A left move on the focused master slider lowers it one step, from 100 to 99.
            Assert.Equal(99, PlayerPrefs.GetInt("volume_master"));
            Host.Run(0.8f);
            // 1.4 s after the first slider changes there is still no file; it appears between 0.8
            // and 1.1 s after the last change.
            Assert.Null(SavedPref("volume_master"));
            Host.Run(0.3f);
            Assert.Equal(99, SavedPref("volume_master"));
            File.Delete(PrefsFile);
            Host.Run(2);
            // Deleting the file shows it is not written again when nothing changes.
            Assert.False(File.Exists(PrefsFile));

            Restart();
            // After the restart the menu channel's saved 0 is applied to UiVolume before any menu
            // opens.
            Assert.Equal(-60f, Mixer("UiVolume"), 1);
            OpenSettings();
            values[0] = 99;
            // Both the main menu and the pause menu settings load the saved values into their
            // sliders and number labels.
            foreach (Transform settings in new[] { Settings, GameManager.instance.pauseMenu.settingsMenu.transform })
            {
                for (int i = 0; i < 5; i++)
                {
                    Assert.Equal(values[i], VolumeSlider(settings, i).value);
                    Assert.Equal(values[i].ToString(), VolumeSlider(settings, i).transform.Find("Number").GetComponent<TMP_Text>().text);
                }
            }
        }

        [Fact]
        public void VisualsApplyFullScreenQualityAndResolution()
        {
            OpenSettings();
            Submit(Settings, "Visuals");
            Transform visuals = Settings.Find("Visuals Submenu");
            var resolution = visuals.Find("Resolution").GetComponent<TMP_Dropdown>();
            var quality = visuals.Find("Quality").GetComponent<TMP_Dropdown>();
            Assert.Equal(new[] { "1280 x 720", "1920 x 1080", "2560 x 1440" }, resolution.options.Select(o => o.text));
            // Index 1 is the 1920 x 1080 entry of the three resolution options.
            Assert.Equal(1, resolution.value);
            Assert.Equal(QualitySettings.GetQualityLevel(), quality.value);
            Assert.Equal(visuals.Find("Full Screen").gameObject, Selected);
            Assert.True(visuals.Find("Full Screen").GetComponent<Toggle>().isOn);

            // Full Screen has focus, so this submit turns full screen off.
            EventSystem.current.Submit();
            Assert.False(Screen.fullScreen);
            quality.value = 0;
            Assert.Equal(0, QualitySettings.GetQualityLevel());
            resolution.value = 2;
            Assert.Equal(2560, Screen.width);
            Assert.Equal(1440, Screen.height);
            // Changing resolution keeps the windowed mode chosen above.
            Assert.False(Screen.fullScreen);
        }

        [Fact]
        public void EachTabShowsItsSubmenuAndHighlightAndTakesTheFocusBack()
        {
            OpenSettings();
            string[] tabs = { "Audio", "Visuals", "Controls" };
            string[] firstItems = { "Master Volume", "Full Screen", "Reset Keyboard" };
            // Tabs are visited from Controls back to Audio, so each submit has to switch away from
            // a different open submenu.
            foreach (int t in new[] { 2, 1, 0 })
            {
                Submit(Settings, tabs[t]);
                for (int i = 0; i < 3; i++)
                {
                    Assert.Equal(i == t, Settings.Find(tabs[i] + " Submenu").gameObject.activeSelf);
                    Assert.Equal(i == t, Settings.Find(tabs[i] + "/Highlight").gameObject.activeSelf);
                }
                Assert.Equal(Settings.Find($"{tabs[t]} Submenu/{firstItems[t]}").gameObject, Selected);
                Submit(Settings, tabs[t] + " Submenu/Done");
                // Done gives focus back to the tab that opened the submenu.
                Assert.Equal(Settings.Find(tabs[t]).gameObject, Selected);
            }
        }

        [Fact]
        public void ControlsResetRemovesTheOverridesOfOneSchemeOrAll()
        {
            InputAction interact = Action("Interact");
            interact.ApplyBindingOverride("<Keyboard>/f", group: "Keyboard&Mouse");
            interact.ApplyBindingOverride("<Gamepad>/buttonNorth", group: "Gamepad");
            Action("Pause").ApplyBindingOverride("<Keyboard>/p", group: "Keyboard&Mouse");
            OpenSettings();
            Submit(Settings, "Controls");

            Submit(Settings, "Controls Submenu/Reset Keyboard");
            // Reset Keyboard drops only Keyboard&Mouse overrides: Interact keeps its gamepad
            // override and its keyboard binding returns to <Keyboard>/e.
            Assert.Equal(new[] { "<Gamepad>/buttonNorth", "<Keyboard>/e" }, interact.bindings.Select(b => b.effectivePath));
            Assert.All(Action("Pause").bindings, b => Assert.Null(b.overridePath));

            Submit(Settings, "Controls Submenu/Reset All");
            // Reset All clears every override in the action asset.
            Assert.All(InputSystem.actions.bindings, b => Assert.Null(b.overridePath));
        }

        [Fact]
        public void SavedRebindsAreAppliedAtBoot()
        {
            Action("Interact").ApplyBindingOverride("<Keyboard>/f", group: "Keyboard&Mouse");
            // The overrides are stored as JSON under the rebinds key, which the next boot reads
            // back.
            PlayerPrefs.SetString("rebinds", InputSystem.actions.SaveBindingOverridesAsJson());
            Restart();

            Assert.Equal(new[] { "<Gamepad>/buttonSouth", "<Keyboard>/f" }, Action("Interact").bindings.Select(b => b.effectivePath));
            // Only the one saved override is present after boot.
            Assert.Single(InputSystem.actions.bindings, b => b.overridePath != null);
        }

        [Fact]
        public void PauseMenuSettingsApplyWhileTheGameIsPaused()
        {
            // Two submits from the title screen start the game, which reaches level1 within 5 s.
            EventSystem.current.Submit();
            EventSystem.current.Submit();
            Assert.True(Host.RunUntil(() => SceneName == "level1" && PlayerController.instance != null, 5));
            Press("Pause");
            PauseMenu pause = GameManager.instance.pauseMenu;
            Submit(pause.transform, "First Menu/Settings");
            Transform settings = pause.settingsMenu.transform;
            Assert.True(settings.gameObject.activeInHierarchy);
            Assert.Equal(settings.Find("Audio").gameObject, Selected);

            EventSystem.current.Submit();
            EventSystem.current.Move(MoveDirection.Right);
            // A right move raises the master slider from 50 to 51, about +0.17 dB, while time
            // scale stays 0, so settings apply during the pause.
            Assert.Equal(51, VolumeSlider(settings, 0).value);
            Assert.Equal(0.17f, Mixer("MasterVolume"), 1);
            Assert.Equal(0, Time.timeScale);
        }
    }
}
