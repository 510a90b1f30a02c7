using System.Collections.Generic;
using System.IO;
using System.Linq;
using CharacterCreator;
using Example;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Type = CharacterCreator.CharacterMeshOptionType;

namespace Game.Tests
{
    public class CharacterCreatorTests : GameTest
    {
        CharacterCreatorUI ui;
        CreatedCharacter Chara => ui.chara;

        /// <summary>Main menu: New Game, then Custom Character, as a player would.</summary>
        void OpenCreator()
        {
            EventSystem.current.Submit();
            EventSystem.current.Move(MoveDirection.Down);
            EventSystem.current.Submit();
            Assert.True(Host.RunUntil(() => SceneName == "characterCreator", 5));
            Host.Frame();
            ui = CharacterCreatorScene.creator;
        }

        static void Click(Component button)
        {
            EventSystem.Click(button.gameObject);
            Host.Frame();
        }

        static T[] In<T>(Component menu) where T : Component => menu.GetComponentsInChildren<T>();
        CharacterOptionTypeButton TypeButton(Type type) => In<CharacterOptionTypeButton>(ui.optionTypeMenu).Single(b => b.optionType == type);
        CharacterOptionButton Option(string name) => In<CharacterOptionButton>(ui.optionMenu).Single(b => b.option.name == name);

        static Renderer Part(CreatedCharacter chara, string name) =>
            chara.GetComponentsInChildren<Renderer>(true).SingleOrDefault(r => r.name == name + "(Clone)");
        Renderer Part(string name) => Part(Chara, name);
        static string Mat(Renderer r, int slot = 0) => r.sharedMaterials[slot].name.Replace(" (Instance)", "");
        static string[] Look(CreatedCharacter chara) =>
            chara.renderers.Select(r => r.name + ":" + string.Join(",", r.sharedMaterials.Select(m => m.name.Replace(" (Instance)", "")))).OrderBy(s => s).ToArray();

        [Fact]
        public void OpensOnTheSkinPageWithTheFirstOptionOfEachType()
        {
            OpenCreator();

            Assert.Equal(ui.skinBtn.gameObject, EventSystem.current.currentSelectedGameObject);
            Assert.Equal(ui.selectedBtnColor, ui.skinBtn.image.color);
            var skins = In<MaterialOptionButton>(ui.bigMaterialsMenu);
            Assert.Equal(Assets.Options.skinMaterialOptions.Select(s => s.icon), skins.Select(b => b.iconHolder.sprite));
            Assert.Equal(new[] { ui.selectedBtnColor, ui.unselectedBtnColor, ui.unselectedBtnColor }, skins.Select(b => b.background.color));
            Assert.Equal(Assets.Options.options.Keys, In<CharacterOptionTypeButton>(ui.optionTypeMenu).Select(b => b.optionType));
            foreach (var pair in Assets.Options.options.Where(p => !p.Value[0].symbolic))
                Assert.Same(pair.Value[0], Chara.GetChosenOption(pair.Key).meshOption);
            Assert.Equal("hair Brown", Mat(Part("Short Hair")));
            Assert.Equal("skin light", Mat(Part("Round Head")));
        }

        [Fact]
        public void ATypeButtonListsItsOptionsAndASymbolicOneOnlyItsMaterials()
        {
            OpenCreator();

            Click(TypeButton(Type.Hair));
            var options = In<CharacterOptionButton>(ui.optionMenu);
            Assert.Equal(new[] { "Short Hair", "Long Hair", "Bald" }, options.Select(b => b.option.name));
            Assert.Equal(new[] { ui.selectedBtnColor, ui.unselectedBtnColor, ui.unselectedBtnColor }, options.Select(b => b.background.color));
            Assert.Equal(ui.selectedBtnColor, TypeButton(Type.Hair).image.color);
            Assert.Equal(ui.unselectedBtnColor, ui.skinBtn.image.color);
            Assert.Equal(3, In<MaterialOptionButton>(ui.bigMaterialsMenu).Length);

            Click(TypeButton(Type.Iris));
            Assert.Empty(In<CharacterOptionButton>(ui.optionMenu));
            Assert.Equal(new[] { "iris Plain", "iris Starry" }, In<MaterialOptionButton>(ui.bigMaterialsMenu).Select(b => b.iconHolder.sprite.name));
            Click(In<MaterialOptionButton>(ui.bigMaterialsMenu)[1]);
            Assert.Equal("iris Starry", Mat(Part("Iris")));
            Assert.Equal(Color.blue, Part("Iris").material.GetColor("_IrisColor"));
        }

        [Fact]
        public void AHiddenSkinLeavesTheHighlightOnThePickedSkin()
        {
            Assets.Options.skinMaterialOptions[0].showInCreator = false;
            OpenCreator();
            var skins = In<MaterialOptionButton>(ui.bigMaterialsMenu);
            Click(skins[1]);
            Assert.Equal(new[] { ui.unselectedBtnColor, ui.selectedBtnColor }, skins.Select(b => b.background.color));
        }

        [Fact]
        public void ARequiredMeshTakesItsFirstMaterialWhenItsTypeHasNoneChosen()
        {
            var lashes = Assets.Options.options[Type.Eyes][0].requiredOtherMeshes[0].requiredOtherMeshes[1];
            lashes.materialOptions = new[] { new MaterialOption { material = Assets.Material("lashes Black") } };
            OpenCreator();
            Click(TypeButton(Type.Eyes));
            Click(Option("Sleepy Eyes"));
            Click(Option("Round Eyes"));
            Assert.Equal("lashes Black", Mat(Part("Lashes")));
        }

        [Fact]
        public void ChoosingAnOptionBuildsItWithItsDependentsAndCarriesTheMaterialOver()
        {
            OpenCreator();
            Click(TypeButton(Type.Hair));
            Click(In<MaterialOptionButton>(ui.bigMaterialsMenu)[1]);

            Click(Option("Long Hair"));
            Assert.Null(Part("Short Hair"));
            Assert.Equal("hair Blonde", Mat(Part("Long Hair")));
            Assert.Equal(ui.selectedBtnColor, Option("Long Hair").background.color);
            Assert.Equal(ui.unselectedBtnColor, Option("Short Hair").background.color);

            Click(TypeButton(Type.Eyes));
            Assert.NotNull(Part("Eye Whites"));
            Click(Option("Sleepy Eyes"));
            Assert.Null(Part("Round Eyes"));
            Assert.Null(Part("Eye Whites"));
            Assert.Same(Part("Sleepy Eyes").transform.parent, Part("Iris").transform.parent);
        }

        [Fact]
        public void AnOptionRemovesWhatItDisallowsUntilItIsReplaced()
        {
            OpenCreator();
            Click(TypeButton(Type.Accessory));

            Click(Option("Goggles"));
            Assert.NotNull(Part("Goggles"));
            Assert.Null(Part("Lashes"));
            Assert.NotNull(Part("Iris"));

            Click(Option("No Accessory"));
            Assert.Null(Part("Goggles"));
            Assert.NotNull(Part("Lashes"));
        }

        [Fact]
        public void SkinsAndMaterialRowsApply()
        {
            OpenCreator();
            Click(In<MaterialOptionButton>(ui.bigMaterialsMenu)[2]);
            foreach (string part in new[] { "Round Head", "Button Nose", "Ears", "Arms and Legs" })
                Assert.Equal("skin dark", Mat(Part(part)));
            Assert.Equal(ui.selectedBtnColor, In<MaterialOptionButton>(ui.bigMaterialsMenu)[2].background.color);

            Click(TypeButton(Type.Hair));
            Click(In<MaterialOptionButton>(ui.bigMaterialsMenu)[2]);
            Assert.Equal("hair Black", Mat(Part("Short Hair")));

            Click(TypeButton(Type.Body));
            Assert.Empty(In<MaterialOptionButton>(ui.bigMaterialsMenu));
            Click(In<MaterialOptionButton>(ui.materialsMenu)[2]);
            Click(In<MaterialOptionButton>(ui.materialsMenu2)[1]);
            Click(In<MaterialOptionButton>(ui.materialsMenu3)[1]);
            Assert.Equal(new[] { "shirt Blue", "trousers Grey", "shoes White" }, Part("Shirt").sharedMaterials.Select(m => m.name));
            Assert.Equal(new[] { ui.unselectedBtnColor, ui.selectedBtnColor }, In<MaterialOptionButton>(ui.materialsMenu2).Select(b => b.background.color));
            Assert.Equal(ui.selectedBtnColor, In<MaterialOptionButton>(ui.materialsMenu)[2].background.color);
        }

        [Fact]
        public void ADisallowedMaterialButtonFallsAwayAndPassesTheSelectionOn()
        {
            OpenCreator();
            Click(TypeButton(Type.Body));
            Click(Option("Overalls"));
            var boots = In<MaterialOptionButton>(ui.materialsMenu3);
            Wire.Row(boots.Select(b => (Selectable)b.btn).ToArray());
            boots[0].btn.Select();

            EventSystem.current.Move(MoveDirection.Right);
            Assert.False(boots[1].btn.enabled);
            Host.Frame();
            Assert.Equal(boots[0].gameObject, EventSystem.current.currentSelectedGameObject);
            Host.Run(1.1f);
            Assert.True(boots[1].transform.position.y < -4000);
            Assert.Contains(boots[1].treeImage.sprite, boots[1].treeSpriteOptions);
            Assert.Equal("boots Brown", Mat(Part("Overalls"), 2));
        }

        [Fact]
        public void TheEyeSlidersColourTheIrisTwoLevelsDownTheEyes()
        {
            OpenCreator();
            Click(TypeButton(Type.Eyes));
            Assert.True(ui.eyeColorSection.activeSelf);
            Assert.Equal(Color.blue, Color.HSVToRGB(ui.eyeHue.value, ui.eyeSat.value, ui.eyeVal.value));

            ui.eyeHue.value = 1 / 3f;
            Color expected = Color.HSVToRGB(1 / 3f, 1, 1);
            Assert.Equal(expected, Part("Iris").material.GetColor("_IrisColor"));
            Assert.Equal(expected, Chara.GetEyeColor());

            Click(TypeButton(Type.Hair));
            Assert.False(ui.eyeColorSection.activeSelf);
        }

        [Fact]
        public void TheTurnInputTurnsThePlatformAndTheSizeSliderScalesTheCharacter()
        {
            OpenCreator();
            Action("CharacterCreatorTurn").SetValue(new Vector2(1, 0.5f));
            for (int i = 0; i < 50; i++) Host.Frame();
            Assert.Equal(310, ui.platform.eulerAngles.y, 0.1f);
            Assert.Equal(0, ui.platform.eulerAngles.x, 0.1f);

            ui.GetComponentsInChildren<Slider>().Single(s => s.name == "Size").value = 1.3f;
            Host.Frame();
            Assert.Equal(Vector3.one * 1.3f, Chara.transform.localScale);
        }

        [Fact]
        public void EveryChoiceIsWrittenToTheActiveFile()
        {
            OpenCreator();
            Click(In<MaterialOptionButton>(ui.bigMaterialsMenu)[1]);
            Click(TypeButton(Type.Hair));
            Click(Option("Long Hair"));
            Click(In<MaterialOptionButton>(ui.bigMaterialsMenu)[2]);

            var saved = PlayerData.activeFile.appearance;
            Assert.Equal(1, saved.skinIndex);
            var hair = saved.meshOptions.Single(o => o.optionType == Type.Hair);
            Assert.Equal((1, 2), (hair.meshIndex, hair.materialIndex));
            Assert.Equal(Assets.Options.options.Keys, saved.meshOptions.Select(o => o.optionType));
        }

        [Fact]
        public void StartGameSavesTheFileAndTheFirstLevelRebuildsTheSameLook()
        {
            OpenCreator();
            Click(In<MaterialOptionButton>(ui.bigMaterialsMenu)[2]);
            Click(TypeButton(Type.Hair));
            Click(Option("Long Hair"));
            Click(In<MaterialOptionButton>(ui.bigMaterialsMenu)[1]);
            Click(TypeButton(Type.Body));
            Click(In<MaterialOptionButton>(ui.materialsMenu2)[1]);
            Click(TypeButton(Type.Eyes));
            Click(Option("Sleepy Eyes"));
            ui.eyeVal.value = 0.5f;
            string[] look = Look(Chara);
            Assert.Contains("Long Hair(Clone):hair Blonde", look);
            Assert.Contains("Round Head(Clone):skin dark", look);

            Click(ui.GetComponentsInChildren<CustomButton>().Single(b => b.name == "Start"));
            Assert.True(Host.RunUntil(() => SceneName == "level1", 5));
            Host.Frame();

            var file = JsonUtility.FromJson<PlayerData>(File.ReadAllText(Path.Combine(dataDir, "save_0.json")));
            Assert.Equal(2, file.appearance.skinIndex);
            Assert.Equal(1, file.appearance.meshOptions.Single(o => o.optionType == Type.Hair).materialIndex);
            var player = PlayerController.instance.createdChara;
            Assert.Equal(look, Look(player));
            Assert.Equal(Color.HSVToRGB(2 / 3f, 1, 0.5f), Part(player, "Iris").material.GetColor("_IrisColor"));
        }

        [Fact]
        public void ANewFileWithoutALookGetsTheDefaultCharacter()
        {
            PlayerData.activeFile = new PlayerData();
            Load("level1");

            Assert.Same(Assets.Settings.defaultChara, PlayerData.activeFile.appearance);
            var player = PlayerController.instance.createdChara;
            Assert.Equal("hair Brown", Mat(Part(player, "Short Hair")));
            Assert.Equal("shirt Red", Mat(Part(player, "Shirt")));
            Assert.NotNull(Part(player, "Round Eyes"));

            // A character spawned with no file at all still gets the default look.
            PlayerData.activeFile = null;
            var chara = CharacterCreatorScene.Character("Chara", null);
            Host.Frame();
            Assert.Equal("shirt Red", Mat(Part(chara, "Shirt")));
        }

        [Fact]
        public void AWornHatMovesTheHairCutoffAndMayHideTheNose()
        {
            PlayerData.activeFile = new PlayerData { currentHat = 1 };
            Load("level1");
            var player = PlayerController.instance;
            Renderer nose = Part(player.createdChara, "Button Nose");

            void AssertCutoff(string hairName, Vector3 plane, bool noseShown)
            {
                Renderer hair = Part(player.createdChara, hairName);
                Assert.Equal(plane, (Vector3)hair.material.GetVector("_PlanePosition"));
                Assert.Equal(noseShown, nose.gameObject.activeSelf);
            }
            Vector3 HatPlane(string hairName)
            {
                Hat hat = player.GetComponentInChildren<Hat>();
                return Part(player.createdChara, hairName).transform.InverseTransformPoint(hat.transform.TransformPoint(hat.hatSO.hairCutoffPoint));
            }

            AssertCutoff("Short Hair (hat)", HatPlane("Short Hair (hat)"), false);
            player.SetHat(0);
            Host.Frame();
            AssertCutoff("Short Hair (hat)", HatPlane("Short Hair (hat)"), true);
            player.SetHat(-1);
            Host.Frame();
            AssertCutoff("Short Hair", Vector3.up * 100, true);
        }

        [Fact]
        public void TheSaveListPosterShowsTheSavedLookTintedBySkinAndHair()
        {
            var look = new SerializeableChosenOptions(new List<SerializeableChosenOption>
            {
                new SerializeableChosenOption(1, 1, -1, -1, Type.Hair),
                new SerializeableChosenOption(1, -1, -1, -1, Type.Head),
                new SerializeableChosenOption(0, -1, -1, -1, Type.Eyes),
                new SerializeableChosenOption(0, -1, -1, -1, Type.Accessory),
            }, 2, Color.blue);
            PlayerData.activeFile = new PlayerData { fileId = 0, appearance = look };
            GameManager.instance.Save();
            Load("mainMenu");

            EventSystem.current.Submit();
            var poster = MainMenuScene.menu.saveList.GetComponentInChildren<WantedPoster>();
            var layers = poster.GetComponentsInChildren<Image>().Where(i => i.gameObject != poster.gameObject).ToDictionary(i => i.sprite.name, i => i.color);
            Assert.Equal(new[] { "poster Square Head", "poster Round Eyes", "poster Long Hair" }, layers.Keys);
            Assert.Equal(Assets.Options.posterHairOptions[1], layers["poster Long Hair"]);
            Assert.Equal(Assets.Options.posterSkinOptions[2], layers["poster Square Head"]);
            Assert.Equal(Color.white, layers["poster Round Eyes"]);
        }
    }
}
