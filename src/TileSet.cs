using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// [SerializeReference] keeps each list entry's own subtype when the asset is saved.
/// </summary>
public class TileSet : ScriptableObject {
    [SerializeReference]
    public List<TileType> tileTypes;
}
