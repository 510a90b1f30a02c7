/*
 * Abstract asset base for tile types, holding a name and a tag string.
 */
using UnityEngine;

public abstract class TileType : ScriptableObject {
    public string tileName;
    public string tag;
}
