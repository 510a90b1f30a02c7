/*
 * Shows or hides the item-found banner, which wraps the item name in a yellow rich-text tag.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class GetItemUI : MonoBehaviour
{
	[SerializeField] private TMP_Text text;
	
	public void Set(string itemName)
	{
		gameObject.SetActive(true);
		text.text = "You found a <color=yellow>" + itemName + "</color>";
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
