/*
 * Chooses and spawns the piece of a gabled house that belongs at one grid cell of a box, from
 * where the cell sits against the box's bounds. Cells on the bottom layer's outline get bottom
 * wall pieces, and higher outline cells up to yMax get plain wall pieces. Cells above yMax form a
 * roof that slopes up from the xMin and xMax sides to a ridge, with gable walls at the zMin and
 * zMax ends. The piece comes back at the origin, already turned and mirrored, for the caller to
 * place; a cell that fits no piece yields null.
 */
using UnityEngine;

[System.Serializable]
public class HouseTileSet
{
    public GameObject wallCorner;
    public GameObject wallSide;
    public GameObject wallBottomCorner;
    public GameObject wallBottomSide;
    public GameObject roofBottomCorner;
    public GameObject roofBottomSide;
    public GameObject roofFrontSide;
    public GameObject roofSide;
    public GameObject roofFrontTop;
    public GameObject roofTop;

    /// <summary>
    /// The tests form one if/else chain in a fixed order, so earlier, narrower cases win: corners
    /// before sides, the bottom layer before upper walls, the ridge before the slopes. rot counts
    /// quarter turns about y and flipped mirrors z.
    /// </summary>
    public GameObject PickObject(Vector3Int pos, BoundsInt bounds)
    {
        GameObject prefab = null;
        int rot = 0;
        bool flipped = false;
        GameObject newObj = null;

        #region corners and edges
        // Corners take rot 0 to 3 in the order xMin/zMin, xMin/zMax, xMax/zMax, xMax/zMin,
        // matching the side cases below for the zMin, xMin, zMax and xMax faces.
        if (pos.x == bounds.xMin && pos.y == bounds.yMin && pos.z == bounds.zMin) //wall corner on the bottom layer
            prefab = wallBottomCorner;
        else if (pos.x == bounds.xMin && pos.y == bounds.yMin && pos.z == bounds.zMax) //wall corner on the bottom layer
        {
            prefab = wallBottomCorner;
            rot = 1;
        }
        else if (pos.x == bounds.xMax && pos.y == bounds.yMin && pos.z == bounds.zMax) //wall corner on the bottom layer
        {
            prefab = wallBottomCorner;
            rot = 2;
        }
        else if (pos.x == bounds.xMax && pos.y == bounds.yMin && pos.z == bounds.zMin) //wall corner on the bottom layer
        {
            prefab = wallBottomCorner;
            rot = 3;
        }
        else if (pos.z == bounds.zMin && pos.y == bounds.yMin) //bottom wall side
            prefab = wallBottomSide;
        else if (pos.x == bounds.xMin && pos.y == bounds.yMin) //bottom wall side
        {
            prefab = wallBottomSide;
            rot = 1;
        }
        else if (pos.z == bounds.zMax && pos.y == bounds.yMin) //bottom wall side
        {
            prefab = wallBottomSide;
            rot = 2;
        }
        else if (pos.x == bounds.xMax && pos.y == bounds.yMin) //bottom wall side
        {
            prefab = wallBottomSide;
            rot = 3;
        }
        else if (pos.x == bounds.xMin && pos.y <= bounds.yMax && pos.z == bounds.zMin) //wall corner above bottom
            prefab = wallCorner;
        else if (pos.x == bounds.xMin && pos.y <= bounds.yMax && pos.z == bounds.zMax) //wall corner above bottom
        {
            prefab = wallCorner;
            rot = 1;
        }
        else if (pos.x == bounds.xMax && pos.y <= bounds.yMax && pos.z == bounds.zMax) //wall corner above bottom
        {
            prefab = wallCorner;
            rot = 2;
        }
        else if (pos.x == bounds.xMax && pos.y <= bounds.yMax && pos.z == bounds.zMin) //wall corner above bottom
        {
            prefab = wallCorner;
            rot = 3;
        }
        else if (pos.z == bounds.zMin && pos.y <= bounds.yMax) //wall side above bottom
            prefab = wallSide;
        else if (pos.x == bounds.xMin && pos.y <= bounds.yMax) //wall side above bottom
        {
            prefab = wallSide;
            rot = 1;
        }
        else if (pos.z == bounds.zMax && pos.y <= bounds.yMax) //wall side above bottom
        {
            prefab = wallSide;
            rot = 2;
        }
        else if (pos.x == bounds.xMax && pos.y <= bounds.yMax) //wall side above bottom
        {
            prefab = wallSide;
            rot = 3;
        }
        #endregion
        #region Triangles
        else if (pos.y > bounds.yMax && pos.y - (bounds.yMax) - 1 == pos.x - bounds.xMin && pos.y - (bounds.yMax) - 1 == bounds.xMax - pos.x && pos.z == bounds.zMin) //top roof triangle
        {
            prefab = roofFrontTop;
        }
        else if (pos.y > bounds.yMax && pos.y - (bounds.yMax) - 1 == pos.x - bounds.xMin && pos.y - (bounds.yMax) - 1 == bounds.xMax - pos.x && pos.z == bounds.zMax) //top roof triangle
        {
            prefab = roofFrontTop;
            rot = 2;
        }
        else if (pos.y > bounds.yMax && pos.y - (bounds.yMax) - 1 == pos.x - bounds.xMin && pos.y - (bounds.yMax) - 1 == bounds.xMax - pos.x) //top roof triangle
        {
            prefab = roofTop;
        }
        else if (pos.x == bounds.xMin && pos.y == bounds.yMax + 1 && pos.z == bounds.zMin) //bottom roof triangle
            prefab = roofBottomCorner;
        else if (pos.x == bounds.xMin && pos.y == bounds.yMax + 1 && pos.z == bounds.zMax) //bottom roof triangle
        {
            prefab = roofBottomCorner;
            flipped = true;
        }
        else if (pos.x == bounds.xMax && pos.y == bounds.yMax + 1 && pos.z == bounds.zMax) //bottom roof triangle
        {
            prefab = roofBottomCorner;
            rot = 2;
        }
        else if (pos.x == bounds.xMax && pos.y == bounds.yMax + 1 && pos.z == bounds.zMin) //bottom roof triangle
        {
            prefab = roofBottomCorner;
            rot = 2;
            flipped = true;
        }
        else if (pos.x == bounds.xMin && pos.y == bounds.yMax + 1) //side roof bottom triangle
        {
            prefab = roofBottomSide;
        }
        else if (pos.x == bounds.xMax && pos.y == bounds.yMax + 1) //side roof bottom triangle
        {
            prefab = roofBottomSide;
            rot = 2;
        }
        #endregion
        #region Roof Corners
        else if (pos.y > bounds.yMax + 1 && pos.y - (bounds.yMax) - 1 == pos.x - bounds.xMin && pos.z == bounds.zMin) //roof side triangle
        {
            prefab = roofFrontSide;
        }
        else if (pos.y > bounds.yMax + 1 && pos.y - (bounds.yMax) - 1 == pos.x - bounds.xMin && pos.z == bounds.zMax) //roof side triangle
        {
            prefab = roofFrontSide;
            flipped = true;
        }
        else if (pos.y > bounds.yMax + 1 && pos.y - (bounds.yMax) - 1 == bounds.xMax - pos.x && pos.z == bounds.zMax) //roof side triangle
        {
            prefab = roofFrontSide;
            rot = 2;
        }
        else if (pos.y > bounds.yMax + 1 && pos.y - (bounds.yMax) - 1 == bounds.xMax - pos.x && pos.z == bounds.zMin) //roof side triangle
        {
            prefab = roofFrontSide;
            flipped = true;
            rot = 2;
        }
        else if (pos.y > bounds.yMax + 1 && pos.y - (bounds.yMax) - 1 == pos.x - bounds.xMin) //roof side triangle
        {
            prefab = roofSide;
        }
        else if (pos.y > bounds.yMax + 1 && pos.y - (bounds.yMax) - 1 == bounds.xMax - pos.x) //roof side triangle
        {
            prefab = roofSide;
            rot = 2;
        }
        #endregion
        #region Gable Walls
        else if (pos.y > bounds.yMax && pos.y - (bounds.yMax) - 1 < pos.x - bounds.xMin && pos.y - (bounds.yMax) - 1 < bounds.xMax - pos.x && pos.z == bounds.zMin) //top roof wall side
        {
            prefab = wallSide;
        }
        else if (pos.y > bounds.yMax && pos.y - (bounds.yMax) - 1 < pos.x - bounds.xMin && pos.y - (bounds.yMax) - 1 < bounds.xMax - pos.x && pos.z == bounds.zMax) //top roof wall side
        {
            prefab = wallSide;
            rot = 2;
        }
        #endregion

        // A null prefab, from no matching case or an unassigned field, leaves newObj null.
        if (prefab != null)
        {
            newObj = Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
            if (flipped)
                newObj.transform.localScale = new Vector3(1, 1, -1);
            newObj.transform.Rotate(Vector3.up * 90 * rot);
        }

        return newObj;
    }
}
