using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class EndScreen : MonoBehaviour
{
	public int sceneIndex;

	public Selectable btn;

	public GameObject baseGameMessage;
	public GameObject kaizoMessage;

	private void Start()
	{
		// Gives keyboard and gamepad navigation an initial focus.
		btn.Select();

		// Only the message for the file's mode shows; finishing the base game unlocks kaizo mode
		// for every file.
		bool kaizo = PlayerData.activeFile.Kaizo;
		baseGameMessage.SetActive(!kaizo);
		kaizoMessage.SetActive(kaizo);
		if (!kaizo)
		{
			PlayerData.sharedData.kaizoModeUnlocked = true;
			GameManager.instance.SaveShared();
		}
	}

	public void Restart()
	{
		// sceneIndex is a build index, not a name.
		SceneManager.LoadScene(sceneIndex);
	}

	public void NewsletterLink()
	{
		Application.OpenURL("https://studio-games.example");
	}

	public void WishlistLink()
	{
		Application.OpenURL("https://store.steampowered.com/app/4171850/Trees_Hate_You");
	}

	public void Quit()
	{
		Application.Quit();
	}
}
