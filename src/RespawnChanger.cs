/*
 * At start, each listed object is shown only once the player has died at least deathNumber times
 * at its checkpoint, and is hidden otherwise. In Kaizo mode every listed object is shown.
 */
using UnityEngine;

public class RespawnChanger : MonoBehaviour
{
    public RespawnChange[] respawnChanges;

    [System.Serializable]
    public struct RespawnChange
    {
	    public int deathNumber;
        public GameObject ob;
        public Checkpoint checkpoint;
    }

    private void Start()
    {
        MakeChanges();
    }

    private void MakeChanges()
    {
        foreach(RespawnChange r in respawnChanges)
        {
            r.ob.SetActive(PlayerData.activeFile.Kaizo || r.deathNumber <= PlayerData.activeFile.DeathCount(r.checkpoint));
        }
    }
}
