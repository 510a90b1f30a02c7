/*
 * Runs the title screen. It reads every save file into a dictionary keyed by file id. Its button
 * handlers switch which panel is active and select a button for controller navigation. Choosing a
 * save leads through a confirm panel, then either continues at the level reached or opens the
 * level select. A new game builds a fresh PlayerData with the next free id, saves it, and jumps to
 * the first level or the character creator.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
	[Header("Buttons")]
	[SerializeField] private Selectable continueBtn;         //starting select on first menu, used to start the game from the prev save
	[SerializeField] private Selectable startBtn;			 //start select on first menu if there are no saves
	[SerializeField] private Selectable creditsBackBtn;      //just for selecting when entering credits
	[SerializeField] private Selectable settingsStartBtn;    //just for selecting when entering settings
	[SerializeField] private Selectable charaChoiceDefaultBtn;    //just for selecting when entering chara creator
	[SerializeField] private Selectable fileConfirmContinueBtn;    //just for selecting when entering file confirm
	[SerializeField] private Selectable kaizoOption;
	
	[Header("Menus")]
	[SerializeField] private GameObject firstMenu;
	[SerializeField] private GameObject saveSelectMenu;
	[SerializeField] private GameObject creditsScreen;
	[SerializeField] private GameObject charaChoiceScreen;
	[SerializeField] private GameObject fileConfirmScreen;
	[SerializeField] private LevelSelect levelSelectScreen;
	[SerializeField] private SettingsMenu settingsMenu;
	
	[Header("Other Refs")]
	public ScrollRect saveScrollView;
	public RectTransform saveList;
	public TMP_Text fileConfirmText;
	public GameObject kaizoInfo;
	
	[Header("Prefabs")]
	[SerializeField] private SaveSelectSlot saveSelectSlotPrefab;
	
	/// <summary>
	/// Keyed by the fileId stored inside each JSON file; two files holding the same fileId make Add
	/// throw.
	/// </summary>
	private Dictionary<int, PlayerData> saves = new Dictionary<int, PlayerData>();
	
	/// <summary>
	/// Set by ConfirmSave and read by ToLevelSelect, DeleteSave and ChooseSave, so those only make
	/// sense after a ConfirmSave.
	/// </summary>
	private int lastChosenSave;
	private bool kaizoSelected = false;
	
	void Start()
	{
		LoadSaves();
		ShowFirstMenu();
		// The listener covers later LoadShared calls; the direct call covers the load that already
		// happened in GameManager.Awake.
		GameManager.instance.onSavesLoaded.AddListener(OnSavesLoaded);
		OnSavesLoaded();
	}
	
	void OnSavesLoaded()
	{
		// The kaizo option is visible only once shared data has it unlocked.
		kaizoOption.gameObject.SetActive(PlayerData.sharedData.kaizoModeUnlocked);
	}
	
	#region buttons
	
	public void ShowFirstMenu()
	{
		saveSelectMenu.SetActive(false);
		creditsScreen.SetActive(false);
		charaChoiceScreen.SetActive(false);
		fileConfirmScreen.SetActive(false);
		settingsMenu.gameObject.SetActive(false);
		levelSelectScreen.gameObject.SetActive(false);
		firstMenu.SetActive(true);
		bool hasSave = saves.Count > 0;
		// Continue appears only when at least one save exists, and the first selection moves to
		// whichever button is shown.
		continueBtn.gameObject.SetActive(hasSave);
		if (hasSave)
		{
			continueBtn.Select();
		}
		else
		{
			startBtn.Select();
		}
		kaizoSelected = false;
		//cant have over 100 files
		if (saves.Count >= 100)
		{
			startBtn.gameObject.SetActive(false);
		}
		else
		{
			startBtn.gameObject.SetActive(true);
		}
	}
	
	public void ShowSavesList()
	{
		firstMenu.SetActive(false);
		fileConfirmScreen.SetActive(false);
		saveSelectMenu.SetActive(true);
		levelSelectScreen.gameObject.SetActive(false);
		// Old slots are removed before the list is rebuilt from the dictionary.
		foreach (Transform child in saveList)
		{
			Destroy(child.gameObject);
		}

		SaveSelectSlot firstSlot = null;
		foreach (var saveKvp in saves)
		{
			var slot = Instantiate(saveSelectSlotPrefab, saveList);
			slot.Set(this, saveKvp.Value);
			if (firstSlot == null)
			{
				firstSlot = slot;
			}
		}

		if (firstSlot != null)
		{
			firstSlot.button.Select();
		}
	}

	public void StartNewGame(bool kaizo = false)
	{
		// Kept for ChooseDefaultChara and ChooseCustomChara, which copy it into the new file.
		kaizoSelected = kaizo;
		kaizoInfo.SetActive(kaizo);
		firstMenu.SetActive(false);
		charaChoiceScreen.SetActive(true);
		charaChoiceDefaultBtn.Select();
	}

	public void ShowCredits()
	{
		firstMenu.SetActive(false);
		creditsScreen.SetActive(true);
		creditsBackBtn.Select();
		levelSelectScreen.gameObject.SetActive(false);
	}
	
	public void WishlistLink()
	{
		Application.OpenURL("https://store.steampowered.com/app/YOUR_APP_ID");
	}
	
	public void DiscordLink()
	{
		Application.OpenURL("https://discord.gg/YOUR_INVITE_CODE");
	}
	
	public void ToLevelSelect()
	{
		fileConfirmScreen.SetActive(false);
		levelSelectScreen.gameObject.SetActive(true);
		// levelReached is passed as the highest unlocked index, so levels 0 through levelReached
		// get buttons.
		levelSelectScreen.Set(saves[lastChosenSave].levelReached, lastChosenSave);
	}
	
	public void ConfirmSave(int fileId)
	{
		lastChosenSave = fileId;
		saveSelectMenu.SetActive(false);
		fileConfirmScreen.SetActive(true);
		levelSelectScreen.gameObject.SetActive(false);
		PlayerData data = saves[fileId];
		// The panel shows the display name of the furthest level the file has reached.
		var chapter = GameManager.instance.settings.levels[data.levelReached].displayName;
		fileConfirmText.SetText(chapter);
		fileConfirmContinueBtn.Select();
	}

	public void ToSettings()
	{
		firstMenu.SetActive(false);
		settingsMenu.gameObject.SetActive(true);
		settingsStartBtn.Select();
	}
	
	public void DeleteSave()
	{
		GameManager.instance.DeleteFile(lastChosenSave);
		// Reading the files again also recomputes nextAvailableFileId; with no saves left, the
		// menu falls back to the first screen.
		LoadSaves();
		if (saves.Count > 0)
		{
			ShowSavesList();
		}
		else
		{
			ShowFirstMenu();
		}
	}

	public void ChooseSave()
	{
		// levelReached is read from the cached dictionary; Load then replaces activeFile, and
		// JumpToLevel sets currentLevel by looking up loadName.
		var levelReached = saves[lastChosenSave].levelReached;
		LevelInfo chapterLevel = GameManager.instance.settings.levels[levelReached];
		GameManager.instance.Load(lastChosenSave);
		GameManager.instance.JumpToLevel(chapterLevel.loadName);
	}
	
	public void Quit()
	{
		Application.Quit();
	}

	public void ChooseDefaultChara()
	{
		PlayerData.activeFile = new PlayerData()
		{
			fileId = GameManager.instance.nextAvailableFileId,
			appearance = GameManager.instance.settings.defaultChara,
			kaizo = kaizoSelected
		};
		// Saved at once so the new file exists on disk before the scene changes.
		GameManager.instance.Save();
		GameManager.instance.JumpToLevel(GameManager.instance.settings.levels[0].loadName);
	}
	
	public void ChooseCustomChara()
	{
		PlayerData.activeFile = new PlayerData()
		{
			fileId = GameManager.instance.nextAvailableFileId,
			appearance = GameManager.instance.settings.defaultChara,
			kaizo = kaizoSelected
		};
		GameManager.instance.Save();
		GameManager.instance.JumpToLevel("characterCreator");
	}
	#endregion

	void LoadSaves()
	{
		saves.Clear();
		string savePath = Application.persistentDataPath;

		if (!Directory.Exists(savePath))
		{
			Directory.CreateDirectory(savePath);
		}

		// The pattern matches the save_<fileId>.json names written by GameManager.Save; files that
		// parse to null are skipped.
		string[] saveFiles = Directory.GetFiles(savePath, "save_*.json");

		foreach (string file in saveFiles)
		{
			PlayerData loadedData = JsonUtility.FromJson<PlayerData>(File.ReadAllText(file));
			if (loadedData != null)
			{
				saves.Add(loadedData.fileId, loadedData);
			}
		}

		//next id is one past the highest existing id
		GameManager.instance.nextAvailableFileId = saves.Count == 0 ? 0 : saves.Keys.Max() + 1;
		// With ids 0, 2 and 5 the next id is 6; gaps are not reused.
		OnSavesLoaded();
	}
}
