/*
 * UI button for one option category: Set labels it with the enum name and routes presses to
 * ChooseOptionType.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace CharacterCreator
{
    public class CharacterOptionTypeButton : MonoBehaviour
    {
        public TextMeshProUGUI label;
        public CustomButton btn;
        public Image image;
        public CharacterMeshOptionType optionType;
        public void Set(CharacterCreatorUI ui, CharacterMeshOptionType type)
        {
            optionType = type;
            // The text is the enum member's name, for example its identifier as written.
            label.SetText(type.ToString());

            btn.onPress.AddListener(() => { ui.ChooseOptionType(type); });

        }
    }

}
