/*
 * Spawns a prefab at a world position plus a random offset, turned by quarter turns about y and
 * optionally spun at random.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "BasicTile", menuName = "3D Tile/Basic Tile", order = 5)]
[System.Serializable]
public class BasicTile : TileType
{
    public GameObject prefab;
    public Vector3 maxOffset = Vector3.zero;
    public Vector3 origin = Vector3.zero;

    public bool randomize;
    public bool randomizeRotation;
    public GameObject[] prefabChoices;

    public bool[,,] occupiedSpace;

    public GameObject GetObject(Vector3 worldPos, int rotation)
    {
        GameObject realPrefab = prefab;
        if (randomize)
            realPrefab = prefabChoices[Random.Range(0, prefabChoices.Length)];
        // Each axis is shifted on its own within plus or minus its maxOffset component; a zero
        // maxOffset leaves worldPos plus origin.
        Vector3 pos = worldPos + origin + new Vector3(Random.Range(-maxOffset.x, maxOffset.x), Random.Range(-maxOffset.y, maxOffset.y), Random.Range(-maxOffset.z, maxOffset.z));
        GameObject newObj = Instantiate(realPrefab);
        newObj.transform.position = pos;
        newObj.transform.rotation = Quaternion.Euler(Vector3.up * 90 * rotation);
        if (randomizeRotation)
            newObj.transform.rotation *= Quaternion.Euler(0, Random.Range(0, 360), 0);
        return newObj;
    }
}
