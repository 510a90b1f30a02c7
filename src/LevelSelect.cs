/*
 * Rebuilds the level-select grid for one save and puts each level in the row for its act. Levels
 * up to maxLevel get a button that loads the file, clears its checkpoint, turns on replay mode and
 * jumps to that level; later levels get a locked placeholder.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelSelect : MonoBehaviour
{
	public LabeledButton levelBtn;
	public GameObject lockedBtn;
	
	public RectTransform[] rows;
	
	List<GameObject> spawnBtns = new List<GameObject>();

	public void Set(int maxLevel, int fileId)
	{
		// Buttons from an earlier call are destroyed so repeated calls do not stack.
		foreach (var obj in spawnBtns)
		{
			Destroy(obj);
		}
		spawnBtns.Clear();

		for (var i = 0; i < GameManager.instance.settings.levels.Length; i++)
		{
			LevelInfo level = GameManager.instance.settings.levels[i];

			if (i <= maxLevel)
			{
				// act counts from 1, so act 1 goes into rows[0].
				var spawnedBtn = Instantiate(levelBtn, rows[level.act-1]);
				spawnedBtn.label.text = level.displayName;
				spawnBtns.Add(spawnedBtn.gameObject);
				spawnedBtn.btn.onPress.AddListener(() =>
				{
					GameManager.instance.Load(fileId);
					PlayerData.activeFile.checkpoint = -1;
					GameManager.instance.replayMode = true;
					GameManager.instance.JumpToLevel(level.loadName);
				});
				if (i == 0)
				{
					spawnedBtn.btn.Select();
				}

			}
			else
			{
				var spawnedLockBtn = Instantiate(lockedBtn, rows[level.act-1]);
				spawnBtns.Add(spawnedLockBtn);
			}
		}
	}
}
