/*
 * Holds a tile level as three parallel grids: an integer code per cell, the GameObject spawned for
 * a cell, and a coarser grid of TileChunk assets that hold merged meshes. Editing calls write
 * codes and first remove whatever group or placed object stood in the cell; ChangeTile,
 * ChangeOverride and FillArea then call RebuildRange on the changed box plus a one-cell margin in
 * x and z. RebuildRange respawns per-cell objects for basic tiles and has each touched chunk
 * rebuild its meshes and colliders, and those rebuilds call GetAdjacencies to learn which
 * neighbours share a cell's type. Multi-cell groups are stored as negative pointers to an anchor
 * cell, so removing one group cell through the editing calls removes the whole group. The
 * component also runs in edit mode, and most removals use DestroyImmediate.
 */
using System.Collections.Generic;
using UnityEngine;

using System;

[ExecuteInEditMode]
public class Tilemap : MonoBehaviour
{
    /// <summary>
    /// Tile types indexed by type index; plain codes and override indices both look up here.
    /// </summary>
    public TileSet tileSet;
    public HouseTileSet houseTileSet;

    /// <summary>
    /// One code per cell: 0 empty, 1 to 99 plain tile with rotation, 100 to 999 placed object, 1000
    /// and up override on a base type, negative a group pointer.
    /// </summary>
    [SerializeField]
    public TileData<int> data;
    /// <summary>
    /// Object spawned for a cell: basic tile instances, placed objects, and a group's object at its
    /// anchor cell.
    /// </summary>
    [SerializeField]
    public TileData<GameObject> tiles;
    /// <summary>
    /// One TileChunk per chunkSize block, created the first time that block is rebuilt.
    /// </summary>
    [SerializeField]
    public TileData<TileChunk> chunks;

    /// <summary>
    /// World height of one y level; tileWidth is the world size of a cell along x and z.
    /// </summary>
    public float levelHeight = 2;
    /// <summary>
    /// Cells per chunk on each axis; the last chunk on an axis may be partial.
    /// </summary>
    public Vector3Int chunkSize = new Vector3Int(5, 5, 5);

    public Vector3Int gridSize = new Vector3Int(20, 5, 20);
    public float tileWidth = 4;

    /// <summary>
    /// Prefabs indexed by objectType in SetObject.
    /// </summary>
    public List<GameObject> placeableObjects;

    /// <summary>
    /// Parent for spawned basic tiles and chunk pieces.
    /// </summary>
    public Transform mapContainer;

    /// <summary>
    /// Allocates empty grids for gridSize. Chunk counts round up, so gridSize (20,5,20) with
    /// chunkSize (5,5,5) gives 4 by 1 by 4 chunks, and a width of 22 would give 5. Objects
    /// referenced by the old grids are not destroyed.
    /// </summary>
    public void InitializeData()
    {
        data = new TileData<int>(gridSize.x, gridSize.y, gridSize.z);
        tiles = new TileData<GameObject>(gridSize.x, gridSize.y, gridSize.z);
        chunks = new TileData<TileChunk>(Mathf.CeilToInt((float)gridSize.x / chunkSize.x),
                                          Mathf.CeilToInt((float)gridSize.y / chunkSize.y),
                                          Mathf.CeilToInt((float)gridSize.z / chunkSize.z));
    }

    /// <summary>
    /// Marks every position, repeated upward for height levels, with a pointer to positions[0],
    /// which must exist. Levels outside the grid are skipped; x and z are not checked. Nothing is
    /// rebuilt here.
    /// </summary>
    public void AddTileGroup(GameObject ob, List<Vector3Int> positions, int height = 1)
    {
        // The anchor's own cell gets the pointer too, so DestroyTileGroup can find the group from
        // any of its cells.
        int index = GroupPointer(positions[0]);

        for (int i = 0; i < height; i++)
        {
            foreach (Vector3Int v in positions)
            {
                if (v.y + i >= 0 && v.y + i < gridSize.y)
                {
                    data[v.x, v.y + i, v.z] = index;
                }
            }
        }

        // Only the anchor cell holds ob; DestroyTileGroup reaches the other cells through the
        // object's TileGroupData or the pointer scan.
        tiles[positions[0].x, positions[0].y, positions[0].z] = ob;
    }
    /// <summary>
    /// Writes a plain tile code at position after removing any group or object there; tileNum -1
    /// empties the cell. Only x and z are range-checked, so y must be valid.
    /// </summary>
    public void ChangeTile(Vector3Int position, int tileNum, bool rebuild = true, int rotation = 0)
    {
        if (data == null)
        {
            InitializeData();
        }

        if (position.x < 0 || position.z < 0 || position.x >= tiles.xSize || position.z >= tiles.zSize)
        {
            return;
        }

        // A negative code is a group pointer, so the whole group goes; codes of 100 and up,
        // overrides included, are cleared as a group anchored at this cell.
        if (data[position.x, position.y, position.z] < 0)
        {
            DestroyTileGroup(data[position.x, position.y, position.z]);
        }
        else if (data[position.x, position.y, position.z] >= 100)
        {
            DestroyTileGroup(position);
        }

        if (tileNum == -1) // removed
        {
            data[position.x, position.y, position.z] = 0;
        }
        else
        {
            data[position.x, position.y, position.z] = ToTileCode(tileNum, rotation);
        }

        if (rebuild)
        {
            // Rebuilds the 3-by-3 square on this level, inclusive, since neighbouring smart tiles
            // pick their shape from this cell.
            Vector3Int min = new Vector3Int(position.x - 1, position.y, position.z - 1);
            Vector3Int max = new Vector3Int(position.x + 1, position.y, position.z + 1);
            RebuildRange(min, max);
        }
    }

    /// <summary>
    /// Packs a type index and a rotation of 0 to 3 into a plain code: index 2 with rotation 1 gives
    /// 10. Indices up to 23 keep every rotation below 100.
    /// </summary>
    public int ToTileCode(int tileTypeIndex, int rotation)
	{
        return tileTypeIndex * 4 + rotation + 1;
	}

    /// <summary>
    /// With rotation 0 the integer division drops the rotation, so codes 9 to 12 all give index 2.
    /// </summary>
    public int ToTileTypeIndex(int tileCode, int rotation)
	{
        return (tileCode - 1 - rotation) / 4;
	}

    /// <summary>
    /// Turns the cell into an override on its current base: code = base * 1000 + tileNum + 1000.
    /// Example: cell code 9 (type index 2) has base 3, so tileNum 5 gives 4005.
    /// </summary>
    public void ChangeOverride(Vector3Int position, int tileNum, bool rebuild = true)
    {
        if (data == null)
        {
            InitializeData();
        }

        if (position.x < 0 || position.z < 0 || position.x >= tiles.xSize || position.z >= tiles.zSize)
        {
            return;
        }

        if (data[position.x, position.y, position.z] < 0)
        {
            DestroyTileGroup(data[position.x, position.y, position.z]);
        }
        else if (data[position.x, position.y, position.z] >= 100 && data[position.x, position.y, position.z] < 1000)
        {
            DestroyTileGroup(position);
        }
        // Keeps the base part of an existing override, so a new override stays on the same base; a
        // plain cell's base is its type index plus one, as TileTypePart compares it.
        int tileType = data[position.x, position.y, position.z];
        if (tileType >= 1000)
        {
            // Example: 7012 gives base 6.
            tileType = (tileType - 1000) / 1000;
        }
        else
        {
            tileType = TileTypePart(tileType);
        }

        // tileNum must stay below 1000 or it spills into the base: base 3 with tileNum 1005 reads
        // back as base 4, index 5.
        int newTileCode = tileType * 1000 + tileNum + 1000;
        data[position.x, position.y, position.z] = newTileCode;

        if (rebuild)
        {
            Vector3Int min = new Vector3Int(position.x - 1, position.y, position.z - 1);
            Vector3Int max = new Vector3Int(position.x + 1, position.y, position.z + 1);
            RebuildRange(min, max);
        }
    }

    /// <summary>
    /// Sets every in-grid cell from min to max, both inclusive, to tileType at rotation 0, then
    /// rebuilds once over the box widened by one in x and z rather than once per cell.
    /// </summary>
    public void FillArea(Vector3Int min, Vector3Int max, int tileType)
    {

        // Removes groups, placed objects and spawned tile objects in the box before the codes are
        // overwritten.
        ClearRange(min, max);

        for (int x = min.x; x <= max.x; x++)
        {
            for (int y = min.y; y <= max.y; y++)
            {
                for (int z = min.z; z <= max.z; z++)
                {
                    if (x >= 0 && y >= 0 && z >= 0 && x < tiles.xSize && y < tiles.ySize && z < tiles.zSize)
                    {
                        ChangeTile(new Vector3Int(x, y, z), tileType, false);
                    }
                }
            }
        }
        Vector3Int newMin = new Vector3Int(min.x - 1, min.y, min.z - 1);
        Vector3Int newMax = new Vector3Int(max.x + 1, max.y, max.z + 1);
        RebuildRange(newMin, newMax);
    }

    /// <summary>
    /// Works over the inclusive box: whole groups and placed objects go with their codes, while
    /// plain and override cells lose only their spawned object and keep their codes.
    /// </summary>
    public void ClearRange(Vector3Int min, Vector3Int max)
    {
        for (int x = min.x; x <= max.x; x++)
        {
            for (int y = min.y; y <= max.y; y++)
            {
                for (int z = min.z; z <= max.z; z++)
                {
                    if (x >= 0 && y >= 0 && z >= 0 && x < tiles.xSize && y < tiles.ySize && z < tiles.zSize)
                    {

                        if (data[x, y, z] < 0)
                        {
                            DestroyTileGroup(data[x, y, z]);
                        }
                        else if (data[x, y, z] >= 100 && data[x, y, z] < 1000)
                        {
                            DestroyTileGroup(new Vector3Int(x, y, z));
                        }
                        else
                        {
                            int tileCode = data[x, y, z];
                            GameObject ob = tiles[x, y, z];
                            if ((tileCode < 100 && tileCode > 0) || tileCode >= 1000)
                            {

                                if (ob != null) DestroyImmediate(ob);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Applies a changed gridSize and rebuilds everything. RebuildRange's max is inclusive, so
    /// passing gridSize reaches one past the grid, and its bounds check drops that layer.
    /// </summary>
    public void Regenerate()
    {
        Resize();
        RebuildRange(Vector3Int.zero, new Vector3Int(gridSize.x, gridSize.y, gridSize.z));
    }

    /// <summary>
    /// Copies the overlapping part of the old grids into new ones sized by gridSize, destroys
    /// objects left only outside it, then destroys old chunk pieces and starts an empty chunk grid.
    /// data and tiles must already exist.
    /// </summary>
    private void Resize()
    {
        // Cells outside the old size start empty; cells outside the new size are dropped with their
        // objects.
        TileData<int> oldData = new TileData<int>(gridSize.x, gridSize.y, gridSize.z);
        TileData<GameObject> oldTiles = new TileData<GameObject>(gridSize.x, gridSize.y, gridSize.z);

        for (int x = 0; x < gridSize.x; x++)
        {
            for (int y = 0; y < gridSize.y; y++)
            {
                for (int z = 0; z < gridSize.z; z++)
                {
                    if (x < data.xSize && y < data.ySize && z < data.zSize)
                    {
                        oldData[x, y, z] = data[x, y, z];
                        // A group pointer encodes its anchor with the grid size, so it is encoded
                        // again for the new one.
                        if (data[x, y, z] < 0)
                        {
                            // Example: with an old grid 20 wide and 5 high, pointer -224 is anchor
                            // (3,1,2); a new grid 10 wide and 5 high encodes it as -(3 + 10 + 100)
                            // - 1 = -114.
                            oldData[x, y, z] = GroupPointer(GroupAnchor(data[x, y, z], data.xSize, data.ySize));
                        }
                    }
                    if (x < tiles.xSize && y < tiles.ySize && z < tiles.zSize)
                    {
                        oldTiles[x, y, z] = tiles[x, y, z];
                    }
                }
            }
        }

        // Any object still referenced by the new grid survives; every other object from the old
        // grid is destroyed.
        var kept = new HashSet<GameObject>(oldTiles.data);
        foreach (GameObject ob in tiles.data) if (ob != null && !kept.Contains(ob)) DestroyImmediate(ob);
        data = oldData;
        tiles = oldTiles;

        if (chunks != null && chunks.data != null)
        {
            foreach (TileChunk c in chunks.data)
            {
                if (c != null)
                {
                    foreach (GameObject g in c.chunkPieces)
                    {
                        if (g != null)
                        {
                            DestroyImmediate(g.gameObject);
                        }
                    }
                }
            }
        }
        // Chunk entries start null; RebuildChunks creates them as cells are rebuilt.
        chunks = new TileData<TileChunk>(Mathf.CeilToInt((float)gridSize.x / chunkSize.x),
                                          Mathf.CeilToInt((float)gridSize.y / chunkSize.y),
                                          Mathf.CeilToInt((float)gridSize.z / chunkSize.z));

    }

    /// <summary>
    /// min and max are inclusive and may reach past the grid. Each in-grid cell marks its chunk;
    /// plain cells get their object replaced (a BasicTile spawns one, other types leave null),
    /// cells above 1000 lose theirs, and empty cells lose any leftover. Group and placed-object
    /// cells are untouched. Every marked chunk is then rebuilt whole.
    /// </summary>
    public void RebuildRange(Vector3Int min, Vector3Int max)
    {
        HashSet<Vector3Int> chunksToRebuild = new HashSet<Vector3Int>();
        for (int x = min.x; x <= max.x; x++)
        {
            for (int y = min.y; y <= max.y; y++)
            {
                for (int z = min.z; z <= max.z; z++)
                {
                    if (x >= 0 && y >= 0 && z >= 0 && x < tiles.xSize && y < tiles.ySize && z < tiles.zSize)
                    {

                        // Chunk coordinate by integer division: cell 12 with chunk size 5 is in
                        // chunk 2.
                        chunksToRebuild.Add(new Vector3Int(x / chunkSize.x, y / chunkSize.y, z / chunkSize.z));

                        int tileCode = data[x, y, z];
                        GameObject ob = tiles[x, y, z];
                        if ((tileCode < 100 && tileCode > 0) || tileCode > 1000)
                        {

                            if (ob != null) DestroyImmediate(ob);

                            if (tileCode < 100)
                            {
                                Vector3 pos = new Vector3(x * tileWidth + tileWidth / 2, y * levelHeight + levelHeight / 2, z * tileWidth + tileWidth / 2);
                                // (code - 1) / 4 is the type index and (code - 1) % 4 the
                                // rotation: code 10 gives index 2, rotation 1.
                                TileType tileType = tileSet.tileTypes[(tileCode - 1) / 4];
                                GameObject newOB = null;
                                if (tileType.GetType() == typeof(BasicTile))
                                {
                                    newOB = ((BasicTile)tileType).GetObject(pos, (tileCode - 1) % 4);
                                }

                                tiles[x, y, z] = newOB;

                                if (newOB != null)
                                {
                                    newOB.transform.parent = mapContainer;
                                }
                            }
                        }
                        else if (tileCode == 0)
                        {
                            // An emptied cell loses any object left from its previous tile.
                            if (ob != null) DestroyImmediate(ob);
                        }
                    }
                }
            }
        }

        RebuildChunks(chunksToRebuild);
    }

    /// <summary>
    /// Chunk cPos covers cells from cPos * chunkSize up to but not including the next chunk,
    /// clamped to gridSize: with width 22 and chunk size 5, chunk 4 covers cells 20 and 21.
    /// </summary>
    private void RebuildChunks(HashSet<Vector3Int> chunkPositions)
    {
        foreach (Vector3Int cPos in chunkPositions)
        {
            Vector3Int min = new Vector3Int(cPos.x * chunkSize.x,
                                            cPos.y * chunkSize.y,
                                            cPos.z * chunkSize.z);
            Vector3Int max = new Vector3Int(Mathf.Clamp(min.x + chunkSize.x, 0, gridSize.x),
                                            Mathf.Clamp(min.y + chunkSize.y, 0, gridSize.y),
                                            Mathf.Clamp(min.z + chunkSize.z, 0, gridSize.z));

            if (chunks[cPos.x, cPos.y, cPos.z] == null)
            {
                chunks[cPos.x, cPos.y, cPos.z] = ScriptableObject.CreateInstance<TileChunk>();
            }

            chunks[cPos.x, cPos.y, cPos.z].RebuildRange(this, min, max);

        }
    }

    /// <summary>
    /// Encodes an anchor as a negative number with x varying fastest, then y, then z, unlike the
    /// TileData order. With gridSize (20,5,20), anchor (3,1,2) gives -(3 + 20 + 200) - 1 = -224.
    /// </summary>
    private int GroupPointer(Vector3Int anchor) => -(anchor.x + anchor.y * gridSize.x + anchor.z * gridSize.x * gridSize.y) - 1;

    /// <summary>
    /// Reverses GroupPointer for a grid xSize by ySize wide; -1 is anchor index 0.
    /// </summary>
    private static Vector3Int GroupAnchor(int pointer, int xSize, int ySize)
    {
        int index = -(pointer + 1);

        // Example: pointer -224 with xSize 20 and ySize 5 is index 223, giving (3, 1, 2).
        return new Vector3Int(index % xSize,
                              (index / xSize) % ySize,
                              index / (xSize * ySize));
    }

    private void DestroyTileGroup(int pointer)
    {
        // Reverses the encoding in AddTileGroup.
        DestroyTileGroup(GroupAnchor(pointer, gridSize.x, gridSize.y));
    }

    /// <summary>
    /// Removes the group anchored at pos: the anchor's object, the objects and codes at the
    /// positions its TileGroupData lists, and every cell holding the anchor's pointer. For a single
    /// placed object it destroys the object and zeroes the cell.
    /// </summary>
    private void DestroyTileGroup(Vector3Int pos)
    {
        GameObject groupOb = tiles[pos.x, pos.y, pos.z];
        if (groupOb != null)
        {
            TileGroupData gData = groupOb.GetComponent<TileGroupData>();
            if (gData != null)
            {
                foreach (Vector3Int v in gData.otherTilePositions)
                {
                    if (tiles[v.x, v.y, v.z] != null)
                    {
                        DestroyImmediate(tiles[v.x, v.y, v.z]);
                    }
                    data[v.x, v.y, v.z] = 0;
                }
            }
            DestroyImmediate(groupOb);
        }
        // Cells AddTileGroup stacked above the group's cells hold its pointer too.
        int pointer = GroupPointer(pos);
        // Costs one pass over the whole grid per removal.
        for (int i = 0; i < data.data.Length; i++) if (data.data[i] == pointer) data.data[i] = 0;
        data[pos.x, pos.y, pos.z] = 0;
    }

    /// <summary>
    /// Uses Destroy, which defers the removal, unlike the DestroyImmediate used elsewhere; only
    /// this cell's code is cleared.
    /// </summary>
    private void DestroyAt(Vector3Int pos)
    {
        Destroy(tiles[pos.x, pos.y, pos.z]);
        data[pos.x, pos.y, pos.z] = 0;
    }

    /// <summary>
    /// Places prefab placeableObjects[objectType] at (position.x, level, position.y); position.y is
    /// the z coordinate and level is not range-checked. The code 200 + objectType stays in the 100
    /// to 999 object band only for objectType below 800.
    /// </summary>
    public void SetObject(int level, Vector2Int position, int objectType)
    {
        if (position.x < 0 || position.y < 0 || position.x >= tiles.xSize || position.y >= tiles.zSize)
        {
            return;
        }

        // A group under the cell falls whole, with its other cells, as in ChangeTile.
        if (data[position.x, level, position.y] < 0)
        {
            DestroyTileGroup(data[position.x, level, position.y]);
        }
        else if (data[position.x, level, position.y] >= 100 && data[position.x, level, position.y] < 1000)
        {
            DestroyTileGroup(new Vector3Int(position.x, level, position.y));
        }

        // Clears a leftover spawned object, such as a basic tile, that the group removal did not
        // touch.
        if (tiles[position.x, level, position.y] != null)
        {
            DestroyImmediate(tiles[position.x, level, position.y]);
        }

        data[position.x, level, position.y] = 200 + objectType;

        // Instantiate without a parent leaves the object at the scene root, not under
        // mapContainer.
        GameObject ob = Instantiate(placeableObjects[objectType]);
        tiles[position.x, level, position.y] = ob;

        Vector3 pos = new Vector3(position.x * tileWidth + tileWidth / 2, level * levelHeight + levelHeight / 2, position.y * tileWidth + tileWidth / 2);
        ob.transform.position = pos;
    }

    /// <summary>
    /// Builds a 26-neighbour match mask for a plain or override cell. The centre is reduced to a
    /// compare value: an override's index, or a plain tile's type index plus one after mapping a
    /// MatSwapTile to its base. Neighbours go through TileTypePart with the same override flag, so
    /// plain tiles match by base type and overrides by override index.
    /// </summary>
    public Adjacencies GetAdjacencies(Vector3Int position)
    {
        int realTileCode = data[position.x, position.y, position.z];
        bool tileOverride = realTileCode >= 1000;
        if (tileOverride)
        {
            // Example: 4005 compares as override 5.
            realTileCode = (realTileCode - 1000) % 1000;
        }
        else if (realTileCode != 0)
        {
            realTileCode = ToTileTypeIndex(realTileCode, 0);
            // Swap variants compare as their base, so a swapped tile joins its base tile's shape.
            if (tileSet.tileTypes[realTileCode].GetType() == typeof(MatSwapTile))
            {
                SmartTile originalBase = ((MatSwapTile)tileSet.tileTypes[realTileCode]).baseTile;
                realTileCode = tileSet.tileTypes.IndexOf(originalBase);
            }
            realTileCode++;
        }

        // Each of the 26 neighbours is Yes when it holds the same type and No otherwise; cells
        // outside the grid always count as No.
        Adjacencies adjacents = new Adjacencies
        {
            nw = (position.x != 0 && position.z != data.zSize - 1 && TileTypePart(data[position.x - 1, position.y, position.z + 1], tileOverride) == realTileCode) ? RuleType.Yes : RuleType.No,
            n = (position.z != data.zSize - 1 && TileTypePart(data[position.x, position.y, position.z + 1], tileOverride) == realTileCode) ? RuleType.Yes : RuleType.No,
            ne = (position.x != data.xSize - 1 && position.z != data.zSize - 1 && TileTypePart(data[position.x + 1, position.y, position.z + 1], tileOverride) == realTileCode) ? RuleType.Yes : RuleType.No,

            w = (position.x != 0 && TileTypePart(data[position.x - 1, position.y, position.z], tileOverride) == realTileCode) ? RuleType.Yes : RuleType.No,
            e = (position.x != data.xSize - 1 && TileTypePart(data[position.x + 1, position.y, position.z], tileOverride) == realTileCode) ? RuleType.Yes : RuleType.No,
            sw = (position.x != 0 && position.z != 0 && TileTypePart(data[position.x - 1, position.y, position.z - 1], tileOverride) == realTileCode) ? RuleType.Yes : RuleType.No,
            s = (position.z != 0 && TileTypePart(data[position.x, position.y, position.z - 1], tileOverride) == realTileCode) ? RuleType.Yes : RuleType.No,
            se = (position.x != data.xSize - 1 && position.z != 0 && TileTypePart(data[position.x + 1, position.y, position.z - 1], tileOverride) == realTileCode) ? RuleType.Yes : RuleType.No,

            above = (position.y != data.ySize - 1 && TileTypePart(data[position.x, position.y + 1, position.z], tileOverride) == realTileCode) ? RuleType.Yes : RuleType.No,
            a_nw = (position.y != data.ySize - 1 && position.x != 0 && position.z != data.zSize - 1 && TileTypePart(data[position.x - 1, position.y + 1, position.z + 1], tileOverride) == realTileCode) ? RuleType.Yes : RuleType.No,
            a_n = (position.y != data.ySize - 1 && position.z != data.zSize - 1 && TileTypePart(data[position.x, position.y + 1, position.z + 1], tileOverride) == realTileCode) ? RuleType.Yes : RuleType.No,
            a_ne = (position.y != data.ySize - 1 && position.x != data.xSize - 1 && position.z != data.zSize - 1 && TileTypePart(data[position.x + 1, position.y + 1, position.z + 1], tileOverride) == realTileCode) ? RuleType.Yes : RuleType.No,
            a_w = (position.y != data.ySize - 1 && position.x != 0 && TileTypePart(data[position.x - 1, position.y + 1, position.z], tileOverride) == realTileCode) ? RuleType.Yes : RuleType.No,
            a_e = (position.y != data.ySize - 1 && position.x != data.xSize - 1 && TileTypePart(data[position.x + 1, position.y + 1, position.z], tileOverride) == realTileCode) ? RuleType.Yes : RuleType.No,
            a_sw = (position.y != data.ySize - 1 && position.x != 0 && position.z != 0 && TileTypePart(data[position.x - 1, position.y + 1, position.z - 1], tileOverride) == realTileCode) ? RuleType.Yes : RuleType.No,
            a_s = (position.y != data.ySize - 1 && position.z != 0 && TileTypePart(data[position.x, position.y + 1, position.z - 1], tileOverride) == realTileCode) ? RuleType.Yes : RuleType.No,
            a_se = (position.y != data.ySize - 1 && position.x != data.xSize - 1 && position.z != 0 && TileTypePart(data[position.x + 1, position.y + 1, position.z - 1], tileOverride) == realTileCode) ? RuleType.Yes : RuleType.No,

            below = (position.y != 0 && TileTypePart(data[position.x, position.y - 1, position.z], tileOverride) == realTileCode) ? RuleType.Yes : RuleType.No,
            b_nw = (position.y != 0 && position.x != 0 && position.z != data.zSize - 1 && TileTypePart(data[position.x - 1, position.y - 1, position.z + 1], tileOverride) == realTileCode) ? RuleType.Yes : RuleType.No,
            b_n = (position.y != 0 && position.z != data.zSize - 1 && TileTypePart(data[position.x, position.y - 1, position.z + 1], tileOverride) == realTileCode) ? RuleType.Yes : RuleType.No,
            b_ne = (position.y != 0 && position.x != data.xSize - 1 && position.z != data.zSize - 1 && TileTypePart(data[position.x + 1, position.y - 1, position.z + 1], tileOverride) == realTileCode) ? RuleType.Yes : RuleType.No,
            b_w = (position.y != 0 && position.x != 0 && TileTypePart(data[position.x - 1, position.y - 1, position.z], tileOverride) == realTileCode) ? RuleType.Yes : RuleType.No,
            b_e = (position.y != 0 && position.x != data.xSize - 1 && TileTypePart(data[position.x + 1, position.y - 1, position.z], tileOverride) == realTileCode) ? RuleType.Yes : RuleType.No,
            b_sw = (position.y != 0 && position.x != 0 && position.z != 0 && TileTypePart(data[position.x - 1, position.y - 1, position.z - 1], tileOverride) == realTileCode) ? RuleType.Yes : RuleType.No,
            b_s = (position.y != 0 && position.z != 0 && TileTypePart(data[position.x, position.y - 1, position.z - 1], tileOverride) == realTileCode) ? RuleType.Yes : RuleType.No,
            b_se = (position.y != 0 && position.x != data.xSize - 1 && position.z != 0 && TileTypePart(data[position.x + 1, position.y - 1, position.z - 1], tileOverride) == realTileCode) ? RuleType.Yes : RuleType.No,
        };

        return adjacents;
    }

    /// <summary>
    /// Reduces a neighbour code to the value GetAdjacencies compares. With tileOverride set, only
    /// overrides give their index and everything else gives 0; without it, overrides give their
    /// base and plain tiles their type index plus one. Other codes give 0.
    /// </summary>
    private int TileTypePart(int tileCode, bool tileOverride = false)
    {
        if (tileCode > 1000)
        {
            if (tileOverride)
            {
                return (tileCode - 1000) % 1000;
            }
            else
            {
                // A neighbour override seen from a plain tile gives its base part, so 4005 gives
                // 3.
                return (tileCode - 1000) / 1000;
            }
        }
        else if (!tileOverride && tileCode > 0 && tileCode < 100)
        {
            int tileType = ToTileTypeIndex(tileCode, 0);
            // A failed lookup in tileSet is logged and treated as 0, the same as an empty cell.
            try
            {
                if (tileSet.tileTypes[tileType].GetType() == typeof(MatSwapTile))
                {
                    SmartTile originalBase = ((MatSwapTile)tileSet.tileTypes[tileType]).baseTile;
                    tileType = tileSet.tileTypes.IndexOf(originalBase);
                }

                // Adding one keeps type index 0 apart from the 0 returned for empty and other
                // codes.
                return tileType + 1;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return 0;
            }
        }
        return 0;
    }
}
