/*
 * Advances to the next level when any collider under the player's root object enters this trigger.
 */
using UnityEngine;

public class LevelEnd : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.transform.root.gameObject == PlayerController.instance.transform.root.gameObject)
        {
            GameManager.instance.NextLevel();
        }
    }
}
