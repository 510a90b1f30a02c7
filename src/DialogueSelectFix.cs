using UnityEngine;
using UnityEngine.EventSystems;
using Yarn.Unity;

/// <summary>
/// Clears the UI selection when a dialogue node ends, so no leftover option stays selected.
/// </summary>
public class DialogueSelectFix : MonoBehaviour
{
    /// <summary>
    /// The component that manages display of dialogue lines and
    /// options.
    ///
    /// The <see cref="DialogueRunner"/> is responsible for starting
    /// and stopping <see cref="Yarn.Dialogue"/> execution,
    /// delivering <see cref="Yarn.Line"/>s and
    /// <see cref="Yarn.OptionSet"/>s to the game, and notifying the
    /// game when dialogue execution has ended.
    /// </summary>
    public DialogueRunner dialogueRunner;

    private void Start()
    {
        dialogueRunner.onNodeComplete.AddListener(DeselectUIItem);
    }

    private void DeselectUIItem(string node)
    {
        EventSystem current = EventSystem.current;
        if (current != null && current.currentSelectedGameObject != null)
        {
            current.SetSelectedGameObject(null);
        }
    }
}
