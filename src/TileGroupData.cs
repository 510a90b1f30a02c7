/*
 * Component listing the other grid cells a tile group occupies; removing the group clears them.
 */
using System.Collections.Generic;
using UnityEngine;

public class TileGroupData : MonoBehaviour
{
    public List<Vector3Int> otherTilePositions = new List<Vector3Int>();
}
