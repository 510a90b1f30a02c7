using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "LineTile", menuName = "3D Tile/Line Tile", order = 2)]
public class LineTile : TileType
{
    public bool useEnds = true;
    public GameObject endTile;
    public GameObject middleTile;

    public GameObject GetObject(Vector3Int pos, Vector3Int startPos, Vector3Int endPos, TileGroupData groupData = null)
    {
        GameObject newObj = null;
        bool isStart = pos == startPos;
        bool isEnd = pos == endPos;
        // With useEnds set the first and last cells use endTile; otherwise every cell uses
        // middleTile.
        GameObject tileToSpawn = useEnds && (isStart || isEnd) ? endTile : middleTile;
        int rotation = 0;
        // The run is taken as straight along x or z; x is checked first, so a diagonal run is
        // handled as an x run.
        if (endPos.x > startPos.x)
            rotation = 0;
        else if (endPos.z < startPos.z)
            rotation = 1;
        else if (endPos.x < startPos.x)
            rotation = 2;
        else if (endPos.z > startPos.z)
            rotation = 3;

        // The end cell faces back toward the start.
        if (useEnds && isEnd)
            rotation = (rotation + 2) % 4;

        newObj = Instantiate(tileToSpawn);
        newObj.transform.rotation = Quaternion.Euler(Vector3.up * 90 * rotation);
        // The first tile carries the group data; later tiles record their positions in it.
        if (groupData == null)
            newObj.AddComponent<TileGroupData>();
        else
            groupData.otherTilePositions.Add(pos);

        return newObj;
    }
    /// <summary>
    /// Builds the run from startPos to endPos inclusive, first tile first.
    /// </summary>
    public List<GameObject> GetObjects(Vector3Int startPos, Vector3Int endPos)
    {
        List<GameObject> objects = new List<GameObject>();
        // A run that is not straight is taken as an x run, as GetObject turns it, so its end is
        // brought onto that line.
        endPos = endPos.x != startPos.x ? new Vector3Int(endPos.x, startPos.y, startPos.z) : new Vector3Int(startPos.x, startPos.y, endPos.z);
        TileGroupData groupData = GetObject(startPos, startPos, endPos).GetComponent<TileGroupData>();
        objects.Add(groupData.gameObject);
        // spawn middle tiles
        Vector3Int currentPos = startPos;
        // Each step moves one cell on the chosen axis until it reaches endPos.
        while (currentPos != endPos)
        {
            if (endPos.x > startPos.x)
                currentPos.x += 1;
            else if (endPos.z < startPos.z)
                currentPos.z -= 1;
            else if (endPos.x < startPos.x)
                currentPos.x -= 1;
            else if (endPos.z > startPos.z)
                currentPos.z += 1;

            GameObject o = GetObject(currentPos, startPos, endPos, groupData);
            objects.Add(o);
        }
        return objects;
    }
}
