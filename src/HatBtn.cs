using UnityEngine;
using UnityEngine.UI;

public class HatBtn : MonoBehaviour
{
	public CustomButton button;
	public Image icon;
	public Sprite unknownIcon;
	public Image lostIcon;
	public Image selectedIcon;
	
	private HatSO hat;
	private HatState state = HatState.Found;
	
	[System.NonSerialized] public PauseMenu menu;
	
	/// <summary>
	/// NotFound hats show the placeholder icon; Lost hats keep their icon with an overlay.
	/// </summary>
	public void Set(HatSO hatInfo, HatState state, bool selected)
	{
		icon.sprite = (state == HatState.NotFound) ? unknownIcon : hatInfo.icon;
		lostIcon.gameObject.SetActive(state == HatState.Lost);
		hat = hatInfo;
		selectedIcon.gameObject.SetActive(selected);
		this.state = state;
	}

	public void OnPress()
	{
		// Only Found hats can be equipped; NotFound and Lost presses do nothing.
		if (state == HatState.Found)
		{
			//set hat
			var index = (hat == null) ? -1 : System.Array.IndexOf(GameManager.instance.settings.hats, hat);
			PlayerData.activeFile.currentHat = index;
			PlayerController.instance.SetHat(index);
			menu.RefreshHatStates();
		}
	}
}
