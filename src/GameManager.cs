/*
 * Keeps one game controller alive across scene loads and routes the shared game flows through it:
 * dialogue, item pickups, level transitions, respawns and JSON save files. Dialogue and pickups
 * lock player control by adding an object to PlayerController.instance.blockers and removing it
 * when they finish. Level changes go through TransitionLevel, which fades out, saves
 * PlayerData.activeFile and then loads the scene. A transitioning flag drops further level
 * requests until the fade-in starts. Progress for each file is kept in save_<fileId>.json, and
 * data shared by all files is kept in sharedData.json, both under the persistent data path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using MoreMountains.Feedbacks;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Yarn;
using Yarn.Unity;

public class GameManager : MonoBehaviour
{
	public GameSettings settings;

	/// <summary>
	/// Set by the first Awake to run; any later copy destroys itself.
	/// </summary>
	public static GameManager instance;
	
	public InteractPrompt interactPrompt;
	public DialogueRunner dialogueRunner;
	public AudioMixer audioMixer;
	public AudioSource musicSource;
	public CinemachineCamera cineCam;
	public CinemachineBrain cineBrain;
	public CinemachineCamera closeCam;
	public Volume closeUpVolume;
	public GetItemUI getItemUI;
	public PauseMenu pauseMenu;
	public GameObject impactEffect;
	public AudioSource jingleSource;
	public AudioSource menuNavSound;
	public MMF_Player fadeOutFeedbacks;
	public int currentLevel;
	
	public CanvasGroup fadeout;
	public float postDeathTime = 1f;
	
	public GameObject initOnceObject;
	public bool replayMode;
	public UnityEvent onSavesLoaded;
	
	/// <summary>
	/// Filled in by MainMenu.LoadSaves and used as the fileId of a new game.
	/// </summary>
	[NonSerialized] public int nextAvailableFileId;
	
	/// <summary>
	/// Set by InteractionTrigger.Interact; the specialAction Yarn command forwards its key to this
	/// trigger.
	/// </summary>
	[NonSerialized] public InteractionTrigger lastInteraction;

	/// <summary>
	/// Set by SetInteractAction; DoItemGet clears it and then waits until it turns true.
	/// </summary>
	private bool receivedInteract;
	/// <summary>
	/// True from the start of TransitionLevel until the fade-in begins, so NextLevel and
	/// JumpToLevel ignore any call made in between.
	/// </summary>
	private bool transitioning;

	void Awake()
	{
		if (instance == null)
		{
			instance = this;
			// Only the surviving instance subscribes, so a duplicate that destroys itself never
			// adds a second handler.
			InputSystem.actions.FindAction("Pause").started += PauseMenuToggle;

			initOnceObject.SetActive(true);
			if (PlayerData.activeFile == null)
			{
				//initial file
				PlayerData.activeFile = new PlayerData();
			}

			string rebindsJson = PlayerPrefs.GetString("rebinds");
			if (!string.IsNullOrEmpty(rebindsJson))
			{
				InputSystem.actions.LoadBindingOverridesFromJson(rebindsJson);
			}

			DontDestroyOnLoad(gameObject);
			// A controller disconnect opens the pause menu only while SceneStuff.inst is set and
			// the menu is closed, so it never toggles an open menu shut.
			InputSystem.onDeviceChange += (device, change) =>
			{
				if (change == InputDeviceChange.Disconnected)
				{
					if (SceneStuff.inst != null)
					{
						//pause when a controller gets disconnected
						if (!pauseMenu.showing)
						{
							pauseMenu.Toggle();
						}
					}
				}
			};

			// Shared data is loaded in Awake, which runs before any listener is added in a Start;
			// MainMenu therefore also calls its handler directly.
			LoadShared();
		}
		else
		{
			Destroy(gameObject);
		}
	}

	void Start()
	{
		pauseMenu.settingsMenu.LoadSettings();
	}

	void PauseMenuToggle(InputAction.CallbackContext context)
	{
		if (SceneStuff.inst != null)
		{
			pauseMenu.Toggle();
		}
	}

	public void RunDialogue(string node)
	{
		StartCoroutine(DoDialogue(node));
	}

	IEnumerator DoDialogue(string node)
	{
		PlayerController.instance.blockers.Add(dialogueRunner);
		yield return null; //necessary to to an input cooldown so you dont auto advance the anim
		dialogueRunner.StartDialogue(node);
		while (dialogueRunner.IsDialogueRunning)
		{
			if (PlayerController.instance.dead) yield break;
			yield return null;
		}
		PlayerController.instance.blockers.Remove(dialogueRunner);
	}

	public void GetItem(ItemSO item)
	{
		StartCoroutine(DoItemGet(item));
	}

	private IEnumerator DoItemGet(ItemSO item)
	{
		if (item.HasItem()) yield break;
		
		//close cam
		PlayerController.instance.blockers.Add(item);
		closeCam.Priority=10;
		
		DOTween.To(() => closeUpVolume.weight, x => closeUpVolume.weight = x, 1, 0.5f);
		// The 0.5s volume blend and the camera switch settle during this 1s wait, before the UI
		// appears.
		yield return new WaitForSeconds(1);

		//ui
		getItemUI.Set(item.itemName);
		
		//animation/music
		musicSource.Pause();
		jingleSource.Play();
		PlayerController.instance.DoGetItemPose();

		//item spawn
		GameObject itemInst = Instantiate(item.getPrefab, PlayerController.instance.transform.position + new Vector3(0, 3, -1), Quaternion.Euler(0, 180, 0));

		//ok wait
		yield return new WaitForSeconds(1);
		
		// The flag is cleared only after the second wait, so an interact press during the first
		// two seconds cannot end the pickup.
		receivedInteract = false;
		while (!receivedInteract){yield return null;}

		//stop
		DOTween.To(() => closeUpVolume.weight, x => closeUpVolume.weight = x, 0, 0.5f);
		musicSource.UnPause();
		closeCam.Priority=0;
		Destroy(itemInst.gameObject);
		PlayerController.instance.CancelItemPose();
		getItemUI.Hide();

		//you actually get it
		item.GetItem();
		
		PlayerController.instance.blockers.Remove(item);
	}

	public void SetInteractAction()
	{
		receivedInteract = true;
	}

	public void NextLevel()
	{
		if(transitioning) return;
		currentLevel++;
		// Entering a new level discards the checkpoint, with -1 meaning none.
		PlayerData.activeFile.checkpoint = -1;
		StartCoroutine(TransitionLevel(settings.levels[currentLevel].loadName));
	}

	public void JumpToLevel(string level)
	{
		if(transitioning) return;
		// A jump from the menus starts the level being loaded (the first one for a scene outside
		// the list), not the last one played.
		currentLevel = Mathf.Max(0, Array.FindIndex(settings.levels, l => l.loadName == level));
		StartCoroutine(TransitionLevel(level));
	}

	IEnumerator TransitionLevel(string level)
	{
		fadeout.DOFade(1, 0.2f);
		transitioning = true;
		// levelReached only ever grows: replaying level 1 with level 4 reached leaves it at 4.
		if (currentLevel > PlayerData.activeFile.levelReached)
		{
			PlayerData.activeFile.levelReached = currentLevel;
		}
		dialogueRunner.Stop();
		// In replay mode a save happens only when the condition below holds, and replayMode is
		// then cleared so every later transition saves.
		if (replayMode)
		{
			//save the game if you just completed the last level or checkpoint you had left off at
			if (currentLevel > PlayerData.activeFile.levelReached || (currentLevel == PlayerData.activeFile.levelReached&& PlayerData.activeFile.checkpoint == -1))
			{
				replayMode = false;
				Save();
			}
		}
		else
		{
			Save();
		}
		// The 0.2s wait matches the fade, so the screen is black when the scene swaps.
		yield return new WaitForSeconds(0.2f);

		AsyncOperation loadLevel = SceneManager.LoadSceneAsync(level);
		yield return loadLevel;
		
		// One more frame passes after the load before the pitch is reset and the fade-in starts.
		yield return null;
		musicSource.pitch = 1;
		fadeout.DOFade(0, 0.5f);
		transitioning = false;
	}

	public void Respawn()
	{
		StartCoroutine(DoRespawn());
	}

	IEnumerator DoRespawn()
	{
		// With the default postDeathTime of 1, the reload starts about 2s after the call: 1s here
		// plus 1s after the feedbacks.
		yield return new WaitForSeconds(postDeathTime);
		fadeOutFeedbacks.PlayFeedbacks();
		yield return new WaitForSeconds(1);
		dialogueRunner.Stop();
		// The death is recorded against currentLevel, which reloading the same scene leaves
		// unchanged.
		PlayerData.activeFile.RecordDeath(currentLevel);
		Scene scene = SceneManager.GetActiveScene(); 
		var loadLevel = SceneManager.LoadSceneAsync(scene.name);
		yield return loadLevel;
		
		yield return null;
		musicSource.pitch = 1;
		fadeout.DOFade(0, 0.3f);
	}

	/// <summary>
	/// Reads the data shared by all save files, or starts it blank, and tells the listeners.
	/// </summary>
	public void LoadShared()
	{
		string path = Application.persistentDataPath + "/sharedData.json";
		PlayerData.sharedData = File.Exists(path) ? JsonUtility.FromJson<SharedData>(File.ReadAllText(path)) : new SharedData();
		onSavesLoaded.Invoke();
	}

	public void SaveShared()
	{
		string jsonstring = JsonUtility.ToJson(PlayerData.sharedData, true);
		File.WriteAllText(Application.persistentDataPath+"/sharedData.json",jsonstring);
	}

	public void Save()
	{
		string jsonstring = JsonUtility.ToJson(PlayerData.activeFile, true);
		// The file name comes only from fileId, so two PlayerData objects with the same id write
		// to one file.
		File.WriteAllText($"{Application.persistentDataPath}/save_{PlayerData.activeFile.fileId}.json",jsonstring);
	}

	public void Load(int fileId)
	{
		string path = $"{Application.persistentDataPath}/save_{fileId}.json";
		// A missing file leaves activeFile as it was.
		if (File.Exists(path))
		{
			PlayerData.activeFile = JsonUtility.FromJson<PlayerData>(File.ReadAllText(path));
		}
	}

	public void DeleteFile(int fileId)
	{
		string path = $"{Application.persistentDataPath}/save_{fileId}.json";
		if (File.Exists(path))
		{
			File.Delete(path);
		}
	}
	
	[YarnCommand("specialAction")]
	public static void DoSpecialAction(string key)
	{
		// Does nothing until InteractionTrigger.Interact has run at least once.
		if (instance.lastInteraction != null)
		{
			instance.lastInteraction.DoSpecialAction(key);
		}
	}

	[YarnFunction("hasCoin")]
	public static bool HasCoin()
	{
		return PlayerData.activeFile.coinCount > 0;
	}
}
