using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each entry is a reference to a tile type asset, which keeps its own subtype.
/// </summary>
public class TileSet : ScriptableObject {
    public List<TileType> tileTypes;
}
