/*
 * Fills one save-slot button on the main menu from a PlayerData: level name, challenge marker and
 * wanted-poster appearance, and wires up press and selection.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SaveSelectSlot : MonoBehaviour
{
    public CustomButton button;
    [SerializeField] private TMP_Text levelDisplay;
    [SerializeField] private WantedPoster poster;
    [SerializeField] private Transform challengeMode;

    public void Set(MainMenu menu, PlayerData data)
    {
        // levelReached indexes settings.levels directly.
        string levelName = GameManager.instance.settings.levels[data.levelReached].displayName;
        levelDisplay.SetText(levelName);
        challengeMode.gameObject.SetActive(data.kaizo);
        button.onPress.AddListener(() =>
        {
            menu.ConfirmSave(data.fileId);
        });
        button.onSelect.AddListener(() =>
        {
            // Only keyboard or controller selection scrolls the list to this slot; mouse selection
            // leaves the scroll position as it is.
            if (!CustomButton.lastSelectedWithMouse)
            {
                menu.saveScrollView.content.localPosition = menu.saveScrollView.GetSnapToPositionToBringChildIntoView(transform as RectTransform);
            }
        });
        poster.Generate(data.appearance);
    }
}
