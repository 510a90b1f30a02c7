/*
 * Unity component holding two grid cell coordinates, named left and right.
 */
using UnityEngine;

public class PathTileData : MonoBehaviour
{
    public Vector3Int leftTile;
    public Vector3Int rightTile;
}
