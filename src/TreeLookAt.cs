/*
 * Turns the object each frame to face the player horizontally, using its own height as the
 * target's y so it never tilts.
 */
using UnityEngine;

public class TreeLookAt : MonoBehaviour
{
    private void Update()
    {
        Vector3 target = new Vector3(PlayerController.instance.transform.position.x, transform.position.y, PlayerController.instance.transform.position.z);
        transform.LookAt(target);
    }
}
