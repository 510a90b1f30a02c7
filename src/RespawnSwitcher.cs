/*
 * Shows exactly one of several objects by cycling on the death count at a checkpoint: with three
 * options, deaths 0, 1, 2, 3 pick 0, 1, 2, 0. Kaizo mode always picks the last one.
 */
using UnityEngine;

public class RespawnSwitcher : MonoBehaviour
{
    [SerializeField] private Checkpoint checkpoint;
    [SerializeField] private GameObject[] options;

    private void Start()
    {
        int deathCount = PlayerData.activeFile.DeathCount(checkpoint);
        int option = PlayerData.activeFile.Kaizo ? (options.Length - 1) : (deathCount % options.Length);
        for (int i = 0; i < options.Length; i++)
        {
            options[i].SetActive(i == option);
        }
    }
}
