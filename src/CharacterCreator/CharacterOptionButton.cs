/*
 * UI button for one mesh option: Set shows the option's icon and routes presses to the creator
 * UI's ChooseOption.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CharacterCreator
{
    public class CharacterOptionButton : MonoBehaviour
    {
        public Image iconHolder;
        public Image background;
        public CustomButton btn;
        public GameObject selectedGlow;
        public CharacterMeshOption option;
        public void Set(CharacterCreatorUI ui, CharacterMeshOption option)
        {
            this.option = option;
            iconHolder.sprite = option.Icon;

            // The lambda captures the option parameter, so a later change to the public field does
            // not change what is passed.
            btn.onPress.AddListener(() => { ui.ChooseOption(option); });
        }
    }

}
