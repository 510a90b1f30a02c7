/*
 * Checkpoint trigger identified by its position in SceneStuff.inst.checkpoints. At start it
 * replays onCheckpointReached if it is the active save's checkpoint. When the player enters, it
 * fires the previous checkpoint's unreached event and its own reached event, then stores its index
 * and saves, except in replay mode, where saving waits for the condition below.
 */
using UnityEngine;
using UnityEngine.Events;

public class Checkpoint : MonoBehaviour
{
    public Transform respawnPt;
    public UnityEvent onCheckpointReached;
    public UnityEvent onCheckpointUnreached;

    private void Start()
    {
        int index = System.Array.IndexOf(SceneStuff.inst.checkpoints, this);
        if (index != -1 && PlayerData.activeFile.checkpoint == index)
        {
            onCheckpointReached.Invoke();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject == PlayerController.instance.gameObject)
        {
            int index = System.Array.IndexOf(SceneStuff.inst.checkpoints, this);
            // Checkpoints missing from the array, or already current, are ignored, so re-entering
            // one does not save again.
            if (index < 0 || index == PlayerData.activeFile.checkpoint) return;

            // Unreach previous checkpoint
            int currCheck = PlayerData.activeFile.checkpoint;
            // The bounds check skips a stored index that is negative or beyond this scene's array.
            if (currCheck >= 0 && SceneStuff.inst.checkpoints.Length > currCheck) SceneStuff.inst.checkpoints[currCheck].onCheckpointUnreached.Invoke();

            onCheckpointReached.Invoke();
            PlayerData.activeFile.checkpoint = index;
            if (GameManager.instance.replayMode)
            {
                // In replay mode, saving resumes only once the player is back at the furthest
                // level reached, at or past the checkpoint held before this one.
                if (GameManager.instance.currentLevel >= PlayerData.activeFile.levelReached && index >= currCheck)
                {
                    GameManager.instance.replayMode = false;
                    GameManager.instance.Save();
                }
            }
            else
            {
                GameManager.instance.Save();
            }
        }
    }
}
