/*
 * Axe pickup that is removed at start if its type is already recorded broken. Otherwise PickUp
 * gives the player that axe by its enum index and destroys itself.
 */
using UnityEngine;

public class AxePickup : MonoBehaviour
{
    public AxeType axeType;

    private void Start()
    {
        if (PlayerData.activeFile.axesBroken.Contains(axeType))
        {
            Destroy(gameObject);
        }
    }

    public void PickUp()
    {
        PlayerController.instance.HoldAxe((int)axeType);
        Destroy(gameObject);
    }
}
