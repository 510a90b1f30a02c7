/*
 * Builds a rectangle of tile objects between two corner cells. GetObjects visits every cell in the
 * inclusive x and z range at minPos.y, and GetObject picks a corner, end, front or middle prefab
 * for each cell, mirroring it toward the max side with negative scale.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "RectTile", menuName = "3D Tile/Rect Tile", order = 3)]
public class RectTile : TileType {
    public GameObject endTile, frontTile, cornerTile, middleTile;

    /// <summary>
    /// Corners are tested before x edges, and x edges before z edges. With minPos.x == maxPos.x,
    /// every cell therefore becomes a corner or endTile and never a frontTile.
    /// </summary>
    public GameObject GetObject(Vector3Int pos, Vector3Int minPos, Vector3Int maxPos, bool alongZ, TileGroupData groupData = null) {
        GameObject ob;
        GameObject tile;

        bool negX = false, negZ = false;

        if (pos.x == minPos.x && pos.z == minPos.z) {
            tile = cornerTile;

        }
        else if (pos.x == minPos.x && pos.z == maxPos.z) {
            tile = cornerTile;
            negZ = true;

        }
        else if (pos.x == maxPos.x && pos.z == minPos.z) {
            tile = cornerTile;
            negX = true;

        }
        else if (pos.x == maxPos.x && pos.z == maxPos.z) {
            tile = cornerTile;
            negX = true;
            negZ = true;

        }
        else if (pos.x == minPos.x) {
            tile = endTile;

        }
        else if (pos.x == maxPos.x) {
            tile = endTile;
            negX = true;

        }
        else if (pos.z == minPos.z) {
            tile = frontTile;

        }
        else if (pos.z == maxPos.z) {
            tile = frontTile;
            negZ = true;

        }
        else {
            tile = middleTile;

        }

        ob = Instantiate(tile);
        // Only scale is set here, and the position stays as instantiated.
        ob.transform.localScale = new Vector3(negX ? -1 : 1, 1, negZ ? -1 : 1);

        // Without groupData, the object gets its own TileGroupData; otherwise only pos is added to
        // the given group.
        if (groupData == null) {
            ob.AddComponent<TileGroupData>();
        } else {
            groupData.otherTilePositions.Add(pos);
        }

        return ob;
    }

    /// <summary>
    /// For minPos (0,0,0) and maxPos (2,0,1) this makes 3 × 2 = 6 objects. The first one carries
    /// the TileGroupData, and the other five positions are recorded in it.
    /// </summary>
    public List<GameObject> GetObjects(Vector3Int minPos, Vector3Int maxPos) {
        List<GameObject> obs = new List<GameObject>();
        TileGroupData mainTileData = null;

        int wid = maxPos.x - minPos.x;
        int len = maxPos.z - minPos.z;

        for (int x = 0; x <= wid; x++) {
            for (int z = 0; z <= len; z++) {
                var cellPos = new Vector3Int(minPos.x + x, minPos.y, minPos.z + z);
                var ob = GetObject(cellPos, minPos, maxPos, false, mainTileData);

                obs.Add(ob);
                if (mainTileData == null) mainTileData = ob.GetComponent<TileGroupData>();
            }
        }

        return obs;
    }
}
