/*
 * Shows or hides the credits panel and moves UI selection to the back button or to the end
 * screen's button.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreditsScreen : MonoBehaviour
{
	public EndScreen otherScreen;

	public Button backBtn;

	public void OpenCredits()
	{
		gameObject.SetActive(true);
		backBtn.Select();
	}

	public void CloseCredits()
	{
		gameObject.SetActive(false);
		otherScreen.btn.Select();
	}
}
