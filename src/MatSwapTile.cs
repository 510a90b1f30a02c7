/*
 * Asset data only: a SmartTile paired with a replacement Material.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MatSwapTile", menuName = "3D Tile/Mat Swap Tile")]
public class MatSwapTile : TileType
{
    public SmartTile baseTile;
    public Material newMaterial;
}
