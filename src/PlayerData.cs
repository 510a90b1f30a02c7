/*
 * Holds one save slot's progress in serializable form, plus static references to the active slot
 * and to data shared across slots. Deaths are kept per level as rows of counts: slot 0 holds
 * deaths before any checkpoint and slot k+1 holds deaths after checkpoint k. RecordDeath and
 * DeathCount both grow rows on demand. The constructor reads GameManager's hat list, so
 * GameManager.instance must be set first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public class PlayerData
{
    public static PlayerData activeFile;
    public static SharedData sharedData;
    public CharacterCreator.SerializeableChosenOptions appearance;
    /// <summary>
    /// A value of -1 means no checkpoint has been reached yet, and maps to counts slot 0.
    /// </summary>
    public int checkpoint = -1;
    public int currentHat = -1;
    // One row per level; JsonUtility keeps a list of serializable rows, not a list of lists.
    public List<DeathRow> deaths = new();
    public List<string> coinsCollected = new();
    public List<AxeType> axesBroken = new();
    public int fileId;
    public int levelReached;
    public HatState[] hatStates;
    public int coinCount;
    public bool kaizo;
    /// <summary>
    /// True for a kaizo save, or when the current scene's debug flag forces it.
    /// </summary>
    public bool Kaizo => kaizo || (SceneStuff.inst != null && SceneStuff.inst.forceKaizo);

    public PlayerData()
    {
        hatStates = new HatState[GameManager.instance.settings.hats.Length];
        for (int i = 0; i < hatStates.Length; i++)
        {
            hatStates[i] = HatState.NotFound;
        }
    }

    public void RecordDeath(int level)
    {
        // New rows are sized for the current scene, with one slot before the checkpoints plus one
        // per checkpoint; for example, 3 checkpoints give 4 zeros.
        while (deaths.Count < level + 1)
        {
            deaths.Add(new());
            deaths.Last().counts.Add(0);
            for (int i = 0; i < SceneStuff.inst.checkpoints.Length; i++)
            {
                deaths.Last().counts.Add(0);
            }
        }
        // A row padded in a scene with fewer checkpoints grows to the slot it counts.
        while (deaths[level].counts.Count < checkpoint + 2) deaths[level].counts.Add(0);
        // For example, checkpoint 1 increments counts[2].
        deaths[level].counts[checkpoint + 1]++;
    }

    public void RecordAxeBreak(AxeType axeType)
    {
        // Duplicates are ignored, so the all-axes check runs only when a new axe type is added.
        if (!axesBroken.Contains(axeType))
        {
            axesBroken.Add(axeType);
            if (SceneStuff.inst != null && SceneStuff.inst.allAxesCheck != null)
            {
                SceneStuff.inst.allAxesCheck.Check();
            }
        }
    }

    public int DeathCount(Checkpoint checkpoint)
    {
        int level = GameManager.instance.currentLevel;
        while (deaths.Count < level + 1)
        {
            deaths.Add(new());
            deaths.Last().counts.Add(0);
            for (int i = 0; i < SceneStuff.inst.checkpoints.Length; i++)
            {
                deaths.Last().counts.Add(0);
            }
        }
        // A null checkpoint returns the level's total across all slots.
        if (checkpoint == null)
        {
            return deaths[level].counts.Sum();
        }
        // A checkpoint missing from the scene list, or no SceneStuff at all, gives -1 and so reads
        // slot 0.
        int index = SceneStuff.inst != null ? Array.IndexOf(SceneStuff.inst.checkpoints, checkpoint) : -1;
        while (deaths[level].counts.Count < index + 2) deaths[level].counts.Add(0);
        return deaths[level].counts[index + 1];
   }

    public void SetHatState(HatSO hat, HatState state)
    {
        // Unknown hats are ignored; the index lines up with hatStates because both come from
        // settings.hats.
        int index = Array.IndexOf(GameManager.instance.settings.hats, hat);
        if (index >= 0)
        {
            hatStates[index] = state;
        }
    }
}

[Serializable]
public class DeathRow
{
    public List<int> counts = new();
}

[Serializable]
public class SharedData
{
    public bool kaizoModeUnlocked;
}
