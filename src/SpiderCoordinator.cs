/*
 * Shuffle hides every trigger except the one that called it, then gives each spider a destination
 * from the shuffled destinations and activates it. Spider i gets shuffled entry i, so destinations
 * needs at least as many entries as spiders.
 */
using MoreMountains.Tools;
using UnityEngine;

public class SpiderCoordinator : MonoBehaviour
{
    public SpiderPlant[] spiders;
    public Transform[] destinations;
    public GameObject[] triggers;

    public void Shuffle(GameObject sourceTrigger)
    {
        foreach(GameObject trigger in triggers)
        {
            trigger.SetActive(trigger != sourceTrigger);
        }

        Transform[] shuffled = destinations.MMShuffle();
        for (int i = 0; i < spiders.Length; i++)
        {
            spiders[i].controller.followTarget = shuffled[i];
            spiders[i].Activate();
        }
    }
}
