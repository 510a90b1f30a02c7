/*
 * Spawn clones the prefab at this object's position and rotation, multiplying the prefab's scale
 * by scale.
 */
using UnityEngine;

public class Spawner : MonoBehaviour
{
    public GameObject objectToSpawn;

    public float scale = 1;
    
    public void Spawn() {
        GameObject spawnedObject = Instantiate(objectToSpawn, transform.position, transform.rotation);
        spawnedObject.transform.localScale *= scale;
    }
}
