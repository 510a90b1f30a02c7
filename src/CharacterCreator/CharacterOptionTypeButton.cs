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
        public void Set(CharacterCreatorUI ui, CharacterMeshOptionType option)
        {
            optionType = option;
            // The text is the enum member name, so renaming a member changes what the button
            // shows.
            label.SetText(option.ToString());

            // Each call adds another listener, so repeated Set calls make one press fire
            // ChooseOptionType more than once.
            btn.onPress.AddListener(() => { ui.ChooseOptionType(option); });

        }
    }

}
