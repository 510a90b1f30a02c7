/*
 * Runs the character creation screen. Awake has the character pick its first options, adds one
 * category button for each entry in chara.options.options, and opens the skin page. Picking a
 * category rebuilds the option and material buttons from the character's current choices. Picking
 * an option or a material passes it to the CreatedCharacter, stores GetChosenOptions() in
 * PlayerData.activeFile.appearance and raises onOptionSelected. The skinMode flag decides whether
 * a material button applies a whole skin or one material slot of the current option. Update turns
 * the platform from input, and StartGame saves the file and loads the first level.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;

namespace CharacterCreator {
    public class CharacterCreatorUI : MonoBehaviour
    {
        /// <summary>
        /// The character being edited. Every pick is applied through it, and its options asset
        /// supplies every list of buttons built here.
        /// </summary>
        public CreatedCharacter chara;
        public Color selectedBtnColor;
        public Color unselectedBtnColor;
        /// <summary>
        /// Degrees per second at full input: with camMove.x of 1 and the default 50, the platform
        /// turns 50 degrees each second.
        /// </summary>
        public float rotateSpeed = 50;
        /// <summary>
        /// Kept so Update can rewrite the scale every frame from the last SetSize value.
        /// </summary>
        float characterScale = 1;

        /// <summary>
        /// bigMaterialButton is used for skins and for options whose materials fill only the first
        /// slot. materialButton is used when an option also has a second slot list.
        /// </summary>
        [Header("Prefabs")]
        public CharacterOptionButton optionButton;
        public CharacterOptionTypeButton optionTypeButton;
        public MaterialOptionButton materialButton;
        public MaterialOptionButton bigMaterialButton;

        /// <summary>
        /// materialsMenu, materialsMenu2 and materialsMenu3 hold the buttons for slots 0, 1 and 2.
        /// bigMaterialsMenu holds the large single-slot and skin buttons.
        /// </summary>
        [Header("References")]
        public RectTransform optionTypeMenu;
        public RectTransform optionMenu;
        public RectTransform bigMaterialsMenu;
        public RectTransform materialsMenu;
        public RectTransform materialsMenu2;
        public RectTransform materialsMenu3;
        public Transform platform;
        public CharacterOptionTypeButton skinBtn;
        public GameObject eyeColorSection;
        public Slider eyeHue;
        public Slider eyeSat;
        public Slider eyeVal;
        /// <summary>
        /// Raised after every option or material choice, once the appearance has been stored.
        /// </summary>
        public UnityEvent onOptionSelected;

        List<CharacterOptionTypeButton> optionTypeButtons = new List<CharacterOptionTypeButton>();
        List<CharacterOptionButton> optionBtns = new List<CharacterOptionButton>();
        /// <summary>
        /// Holds the slot 0 buttons from either the small or the big menu, and the skin buttons
        /// while in skin mode.
        /// </summary>
        List<MaterialOptionButton> matBtns = new List<MaterialOptionButton>();
        List<MaterialOptionButton> matBtns2 = new List<MaterialOptionButton>();
        List<MaterialOptionButton> matBtns3 = new List<MaterialOptionButton>();

        CharacterMeshOptionType currentOptionType;
        /// <summary>
        /// Can hold a symbolic option, which exists only to carry materials. SetMatBtns then swaps
        /// it for the character's actual chosen option.
        /// </summary>
        CharacterMeshOption currentOption;
        bool skinMode;
        /// <summary>
        /// -1 means no mouth material has been picked yet, so ChooseOption does not force one.
        /// </summary>
        int chosenMouth = -1;
        InputSystem_Actions playerActions;

        void Awake()
        {
            playerActions = new InputSystem_Actions();
            // The Player map must be enabled before Update reads CharacterCreatorTurn from it.
            playerActions.Player.Enable();

            // Runs before any button is built, so the highlighting below reads the character's
            // starting choices.
            chara.ChooseFirstOption();

            // Create all the options for the different appearance types (Hair, Eyes, etc...)
            foreach (KeyValuePair<CharacterMeshOptionType, CharacterMeshOption[]> pair in chara.options.options)
            {
                var btn = Instantiate(optionTypeButton, optionTypeMenu);
                btn.Set(this, pair.Key);
                optionTypeButtons.Add(btn);
            }

            // The screen opens on the skin page, with the skin category button selected.
            LoadSkinOptions();
            skinBtn.btn.Select();
        }

        void Update()
        {
            Vector2 camMove = playerActions.Player.CharacterCreatorTurn.ReadValue<Vector2>();
            // Rotating around Vector3.down makes positive x input turn the platform the opposite
            // way to a rotation around up.
            platform.Rotate(Vector3.down * rotateSpeed * camMove.x * Time.deltaTime);
            chara.transform.localScale = Vector3.one * characterScale;
        }

        public void SetSize(float size) {
            characterScale = size;
            chara.transform.localScale = Vector3.one * size;
        }

        /// <summary>
        /// Destroy is deferred to the end of the frame, so the old children can be walked safely
        /// while they are destroyed.
        /// </summary>
        void SetOptionBtns()
        {
            // Clear all of the previous btns
            foreach (Transform button in optionMenu.transform)
            {
                Destroy(button.gameObject);
            }
            optionBtns.Clear();

            if (chara.options.options[currentOptionType].Length == 1) {
                // Don't create this option if it's the only one since it's symbolic (only exists for showing materials)
                var o = chara.options.options[currentOptionType][0];
                if (o.symbolic) {
                    currentOption = o;
                    SetMatBtns();
                }
                else {
                    // A lone real option is applied at once, which also builds its material
                    // buttons, because there is nothing to pick between.
                    ChooseOption(o);
                }
                return;
            }

            foreach (CharacterMeshOption o in chara.options.options[currentOptionType])
            {
                // Options hidden from the creator get no button. The highlight compares references
                // with the option the character has now chosen.
                if (o.showInCreator)
                {
                    CharacterOptionButton btn = Instantiate(optionButton, optionMenu);
                    btn.Set(this, o);
                    bool picked = o == chara.GetChosenOption(currentOptionType).meshOption;
                    btn.background.color = picked ? selectedBtnColor : unselectedBtnColor;
                    if (btn.selectedGlow != null) btn.selectedGlow.SetActive(picked);
                    optionBtns.Add(btn);
                }
            }
        }

        /// <summary>
        /// Clears all four material menus, then fills the three small menus or the big one for the
        /// option being shown.
        /// </summary>
        void SetMatBtns()
        {
            // Clear all of the previous mat btns
            foreach (Transform button in bigMaterialsMenu.transform)
            {
                Destroy(button.gameObject);
            }

            foreach (Transform button in materialsMenu.transform)
            {
                Destroy(button.gameObject);
            }

            foreach (Transform button in materialsMenu2.transform)
            {
                Destroy(button.gameObject);
            }

            foreach (Transform button in materialsMenu3.transform)
            {
                Destroy(button.gameObject);
            }

            matBtns.Clear();
            matBtns2.Clear();
            matBtns3.Clear();

            // Check if we're in an option that's only for materials (i.e. the body in the Body option)
            CharacterMeshOption o = currentOption;
            CreatedCharacter.ChosenOption chosenOption = chara.FindOptionByType(currentOptionType);
            if (currentOption != null && currentOption.symbolic) {
                // A symbolic entry stands for whatever mesh option the character has chosen for
                // this type, so its materials come from that option.
                o = chosenOption?.meshOption;
            }

            // One material gives nothing to choose between, so an option with 0 or 1 materials
            // shows no buttons at all.
            if (o == null || o.materialOptions == null || o.materialOptions.Length <= 1) {
                // Too few materials or none at all
                return;
            }

            // A non-empty second list switches to the three-slot layout. The last argument of Set
            // is the slot number, matching the 0, 1 and 2 cases in ChooseMaterial.
            if (o.materialOptions2 != null && o.materialOptions2.Length > 0) {
                // Use the smaller material buttons
                for (int i = 0; i < o.materialOptions.Length; i++) {
                    MaterialOptionButton btn = Instantiate(materialButton, materialsMenu);
                    btn.Set(this, o.materialOptions[i].icon, i, o.materialOptions[i].allowed, 0);
                    matBtns.Add(btn);
                    btn.background.color = i == chosenOption.chosenMat ? selectedBtnColor : unselectedBtnColor;
                    if (btn.selectedGlow != null) btn.selectedGlow.SetActive(i == chosenOption.chosenMat);
                    
                }
                for (int i = 0; i < o.materialOptions2.Length; i++) {
                    MaterialOptionButton btn = Instantiate(materialButton, materialsMenu2);
                    btn.Set(this, o.materialOptions2[i].icon, i, o.materialOptions2[i].allowed, 1);
                    matBtns2.Add(btn);
                    btn.background.color = i == chosenOption.chosenMat2 ? selectedBtnColor : unselectedBtnColor;
                    if (btn.selectedGlow != null) btn.selectedGlow.SetActive(i == chosenOption.chosenMat2);
                }
                for (int i = 0; i < o.materialOptions3.Length; i++) {
                    MaterialOptionButton btn = Instantiate(materialButton, materialsMenu3);
                    btn.Set(this, o.materialOptions3[i].icon, i, o.materialOptions3[i].allowed, 2);
                    matBtns3.Add(btn);
                    btn.background.color = i == chosenOption.chosenMat3 ? selectedBtnColor : unselectedBtnColor;
                    if (btn.selectedGlow != null) btn.selectedGlow.SetActive(i == chosenOption.chosenMat3);
                }
            }
            else {
                // Use the bigger material buttons
                for (int i = 0; i < o.materialOptions.Length; i++) {
                    MaterialOptionButton btn = Instantiate(bigMaterialButton, bigMaterialsMenu);
                    btn.Set(this, o.materialOptions[i].icon, i, o.materialOptions[i].allowed, 0);
                    matBtns.Add(btn);
                    btn.background.color = i == chosenOption.chosenMat ? selectedBtnColor : unselectedBtnColor;
                    if (btn.selectedGlow != null) btn.selectedGlow.SetActive(i == chosenOption.chosenMat);
                }
            }
        }

        /// <summary>
        /// Shows the skin page. It clears every menu and builds one big button for each visible
        /// skin, with the skin highlighted as GetSkin() reports it.
        /// </summary>
        public void LoadSkinOptions() {
            matBtns.Clear();
            skinBtn.image.color = selectedBtnColor;
            foreach (var b in optionTypeButtons) {
                b.image.color = unselectedBtnColor;
            }
            skinMode = true;

            foreach (Transform button in optionMenu.transform)
            {
                Destroy(button.gameObject);
            }
            foreach (Transform button in materialsMenu.transform)
            {
                Destroy(button.gameObject);
            }
            foreach (Transform button in materialsMenu2.transform)
            {
                Destroy(button.gameObject);
            }
            foreach (Transform button in materialsMenu3.transform)
            {
                Destroy(button.gameObject);
            }
            foreach (Transform button in bigMaterialsMenu.transform)
            {
                Destroy(button.gameObject);
            }

            // The loop index goes to each button even when earlier skins are hidden. For example,
            // with skin 1 hidden, the buttons carry indices 0 and 2.
            for (int i = 0; i < chara.options.skinMaterialOptions.Length; i++) {
                if (chara.options.skinMaterialOptions[i].showInCreator) {
                    MaterialOptionButton btn = Instantiate(bigMaterialButton, bigMaterialsMenu);
                    btn.Set(this, chara.options.skinMaterialOptions[i].icon, i, true, 0);
                    matBtns.Add(btn);
                    bool picked = i == chara.GetSkin();
                    btn.background.color = picked ? selectedBtnColor : unselectedBtnColor;
                    if (btn.selectedGlow != null) btn.selectedGlow.SetActive(picked);
                }
            }
        }

        public void ChooseOptionType(CharacterMeshOptionType type)
        {
            skinBtn.image.color = unselectedBtnColor;
            foreach (var b in optionTypeButtons) {
                b.image.color = type == b.optionType ? selectedBtnColor : unselectedBtnColor;
            }
            skinMode = false;
            currentOptionType = type;
            // Starts from the option the character already has for this type. This can be null
            // when none is found.
            currentOption = chara.FindOptionByType(currentOptionType)?.meshOption;
            SetOptionBtns();
            // For a type with only one option, SetOptionBtns has already built the material
            // buttons. This call rebuilds them from the same state.
            SetMatBtns();

            if (type == CharacterMeshOptionType.Eyes) {
                // The eye sliders are loaded with the hue, saturation and value of the current eye
                // colour, each from 0 to 1, so opening the page shows the existing colour.
                Color.RGBToHSV(chara.GetEyeColor(), out float h, out float s, out float v);
                eyeHue.value = h;
                eyeSat.value = s;
                eyeVal.value = v;
                eyeColorSection.SetActive(true);
            }
            else {
                eyeColorSection.SetActive(false);
            }
        }

        /// <summary>
        /// Highlights the matching option button by reference, applies the option, rebuilds its
        /// material buttons, reapplies the hair fix and mouth material, and records the appearance.
        /// </summary>
        public void ChooseOption(CharacterMeshOption option)
        {
            foreach (CharacterOptionButton optionBtn in optionBtns)
            {
                optionBtn.background.color = option == optionBtn.option ? selectedBtnColor : unselectedBtnColor;
                if (optionBtn.selectedGlow != null) optionBtn.selectedGlow.SetActive(option == optionBtn.option);
            }
            currentOption = option;
            chara.ChooseOption(currentOptionType, option);
            SetMatBtns();

            // Fix hair cut off
            if (option.optionType == CharacterMeshOptionType.Hair) {
                chara.FixHairCutoff();
            }

            // Maintain the mouth material option choice
            if (chosenMouth >= 0) {
                chara.ForceMouthMat(chosenMouth);
            }
            PlayerData.activeFile.appearance = chara.GetChosenOptions();

            onOptionSelected.Invoke();
        }

        /// <summary>
        /// matNum is the slot (0, 1 or 2) and matIndex the index within that slot's list. Any
        /// matNum above 1 is handled as slot 2.
        /// </summary>
        public void ChooseMaterial(int matNum, int matIndex)
        {
            // Skin mode is the system for Choosing a skin (a set of mats that's not part of an option)
            if (skinMode) {
                chara.ApplySkin(matIndex);
            }
            else {
                // The material is applied to the option held in currentOption, which can be a
                // symbolic option.
                chara.ApplyMat(currentOption, matNum, matIndex);
            }

            List<MaterialOptionButton> givenList = matNum switch {
                0 => matBtns,
                1 => matBtns2,
                _ => matBtns3,
            };
            
            for (int i = 0; i < givenList.Count; i++)
            {
                // Set material btn colors
                var btn = givenList[i];
                // Matches by the button's own index, since hidden skins leave gaps in the list.
                btn.background.color = btn.matIndex == matIndex ? selectedBtnColor : unselectedBtnColor;
                if (btn.selectedGlow != null) btn.selectedGlow.SetActive(btn.matIndex == matIndex);
            }

            // Handle mouth mat
            if (currentOption != null && currentOption.optionType == CharacterMeshOptionType.Mouth) {
                chosenMouth = matIndex;
            }

            PlayerData.activeFile.appearance = chara.GetChosenOptions();

            onOptionSelected.Invoke();
        }

        /// <summary>
        /// Creates a PlayerData when no file is active, then stores the appearance, assigns the
        /// next free file id and saves before loading.
        /// </summary>
        public void StartGame() {
            if (PlayerData.activeFile == null) {
                PlayerData.activeFile = new PlayerData();
            }
            PlayerData.activeFile.appearance = chara.GetChosenOptions();   // Make sure character is updated
            PlayerData.activeFile.fileId = GameManager.instance.nextAvailableFileId;
            GameManager.instance.Save();
            // Input is disabled before the level change so this screen stops turning the platform.
            playerActions.Player.Disable();

            // The game always starts at the first entry of settings.levels.
            GameManager.instance.JumpToLevel(GameManager.instance.settings.levels[0].loadName);
        }

        // A menu left without StartGame stops reading input too.
        void OnDestroy() {
            playerActions.Player.Disable();
        }

        /// <summary>
        /// Builds the iris colour from the three sliders as HSV. The values must be from 0 to 1,
        /// the range ChooseOptionType writes into them.
        /// </summary>
        public void UpdateEyeColor() {
            Color newColor = Color.HSVToRGB(eyeHue.value, eyeSat.value, eyeVal.value);
            chara.SetIrisColor(newColor);
        }
    }
}
