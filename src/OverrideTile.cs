/*
 * Picks a texture cell for a flat tile from its eight neighbours and returns a quad mesh whose UVs
 * frame that cell of a padded texture atlas. GetObject walks the rule list in order and takes the
 * first rule whose neighbour pattern fits, trying all four turns of the neighbours for rules
 * marked rotate. The turn count that matched travels with the mesh so the caller can orient it.
 * The constructor fills the list with a default rule set laid out for a four-by-four atlas of
 * 128-pixel cells.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "TextureTile", menuName = "3D Tile/Texture Tile", order = 4)]
public class OverrideTile : TileType
{
    /// <summary>
    /// Source of the quad mesh that is copied on each call and of the material handed back with it.
    /// </summary>
    public TileChunkData quad;
    /// <summary>
    /// Atlas size in pixels, the size of one cell and the pixel gap placed before each cell;
    /// together they turn a cell index into UV coordinates.
    /// </summary>
    public Vector2Int textureSize;
    public Vector2Int tilePixelSize;
    public int padding;
    /// <summary>
    /// Checked in order and the first match wins, so a specific rule placed after a looser one that
    /// fits the same neighbours is never reached.
    /// </summary>
    public List<OverrideTextureRule> rules;

    public TempChunkObject GetObject(Adjacencies adj)
    {
        int rotation = 0;
        OverrideTextureRule rule = null;
        foreach (OverrideTextureRule r in rules)
        {
            bool isRule = false;
            // A rotating rule reports how many clockwise turns of the neighbours made it fit; a
            // fixed rule always reports 0.
            if (r.rotate)
                isRule = CheckAdjacencyWithRotation(adj, r.adjacencies, out rotation);
            else
            {
                isRule = CheckAdjacency(adj, r.adjacencies);
                rotation = 0;
            }
            if (isRule)
            {
                rule = r;
                break;
            }
        }

        if (rule != null)
        {
            Vector2Int pos;
            // With randomize set, a cell is drawn uniformly from randomTilesPos, which must then
            // not be empty; otherwise the fixed tilePos is used.
            if (rule.randomize)
                pos = rule.randomTilesPos[Random.Range(0, rule.randomTilesPos.Count)];
            else
                pos = rule.tilePos;
            // Instantiating the shared mesh makes a copy, so writing UVs does not change the mesh
            // that other objects share.
            Mesh mesh = Instantiate(quad.meshFilter.sharedMesh);
            // Cell (x, y) starts after x cells and x+1 paddings. Example with cell 128 and padding
            // 1: tilePos (1, 3) gives bottomLeft (130, 388) and topRight (258, 516), which divided
            // by 517 are about (0.251, 0.750) to (0.499, 0.998).
            Vector2Int bottomLeft = new Vector2Int((pos.x * tilePixelSize.x) + (pos.x + 1) * padding, (pos.y * tilePixelSize.y) + (pos.y + 1) * padding);
            Vector2Int topRight = new Vector2Int(((pos.x + 1) * tilePixelSize.x) + (pos.x + 1) * padding, ((pos.y + 1) * tilePixelSize.y) + (pos.y + 1) * padding);

            Vector2 bottomLeftUV = new Vector2((float)bottomLeft.x / textureSize.x, (float)bottomLeft.y / textureSize.y);
            Vector2 topRightUV = new Vector2((float)topRight.x / textureSize.x, (float)topRight.y / textureSize.y);

            // UVs are set by vertex index as bottom-left, top-left, bottom-right, top-right, so
            // the quad mesh must have exactly four vertices in that corner order.
            Vector2[] uvs = new Vector2[4];
            uvs[0] = new Vector2(bottomLeftUV.x, bottomLeftUV.y);
            uvs[1] = new Vector2(bottomLeftUV.x, topRightUV.y);
            uvs[2] = new Vector2(topRightUV.x, bottomLeftUV.y);
            uvs[3] = new Vector2(topRightUV.x, topRightUV.y);

            mesh.uv = uvs;

            return new TempChunkObject()
            {
                mesh = mesh,
                mat = quad.rend.sharedMaterial,
                rot = rotation,
            };
        }
        // No rule fits these neighbours, so no quad is produced.
        return null;
    }

    /// <summary>
    /// Tests up to four orientations, calling RotateClockwise on actual after each miss; the first
    /// match returns its turn count i, and after four misses rotation is -1.
    /// </summary>
    private bool CheckAdjacencyWithRotation(Adjacencies actual, Adjacencies required, out int rotation)
    {
        for (int i = 0; i < 4; i++)
        {
            if (CheckAdjacency(actual, required))
            {
                rotation = i;
                return true;
            }
            actual.RotateClockwise();
        }
        rotation = -1;
        return false;
    }
    /// <summary>
    /// Each of the eight slots must equal the required value unless the requirement is DontCare.
    /// Slots left out of a rule's initializer hold RuleType's default value and are compared like
    /// any other.
    /// </summary>
    private bool CheckAdjacency(Adjacencies actual, Adjacencies required)
    {
        if (required.nw == RuleType.DontCare || actual.nw == required.nw)
            if (required.n == RuleType.DontCare || actual.n == required.n)
                if (required.ne == RuleType.DontCare || actual.ne == required.ne)
                    if (required.w == RuleType.DontCare || actual.w == required.w)
                        if (required.e == RuleType.DontCare || actual.e == required.e)
                            if (required.sw == RuleType.DontCare || actual.sw == required.sw)
                                if (required.s == RuleType.DontCare || actual.s == required.s)
                                    if (required.se == RuleType.DontCare || actual.se == required.se)
                                        return true;
        return false;
    }

    /// <summary>
    /// Fills in the default atlas layout and rules, so a new asset starts with a working set.
    /// </summary>
    public OverrideTile()
    {
        // Four cells of 128 with a pixel of padding before each and after the last.
        textureSize = new Vector2Int(517, 517);
        tilePixelSize = new Vector2Int(128, 128);
        padding = 1;
        List<OverrideTextureRule> rules = new List<OverrideTextureRule>();
        // Full needs all eight neighbours present and is not turned, since every turn gives the
        // same pattern.
        rules.Add(new OverrideTextureRule()
        {
            label = "Full",
            adjacencies = new Adjacencies()
            {
                nw = RuleType.Yes,
                n = RuleType.Yes,
                ne = RuleType.Yes,
                w = RuleType.Yes,
                e = RuleType.Yes,
                sw = RuleType.Yes,
                s = RuleType.Yes,
                se = RuleType.Yes,
            },
            rotate = false,
            tilePos = new Vector2Int(0, 2),
        });
        // Edge names six slots, with every neighbour present except the south one; sw and se are
        // left at the default value.
        rules.Add(new OverrideTextureRule()
        {
            label = "Edge",
            adjacencies = new Adjacencies()
            {
                nw = RuleType.Yes,
                n = RuleType.Yes,
                ne = RuleType.Yes,
                w = RuleType.Yes,
                e = RuleType.Yes,
                s = RuleType.No,
            },
            rotate = true,
            tilePos = new Vector2Int(1, 3),
        });
        // Corner needs n, ne and e present with w and s missing; with rotate set it also fits the
        // three turned versions.
        rules.Add(new OverrideTextureRule()
        {
            label = "Corner",
            adjacencies = new Adjacencies()
            {
                n = RuleType.Yes,
                ne = RuleType.Yes,
                w = RuleType.No,
                e = RuleType.Yes,
                s = RuleType.No,
            },
            rotate = true,
            tilePos = new Vector2Int(0, 3),
        });
        rules.Add(new OverrideTextureRule()
        {
            label = "Peninsula",
            adjacencies = new Adjacencies()
            {
                n = RuleType.No,
                w = RuleType.No,
                e = RuleType.Yes,
                s = RuleType.No,
            },
            rotate = true,
            tilePos = new Vector2Int(1, 0),
        });
        // Island needs all four sides missing and is not turned, being the same in every
        // orientation.
        rules.Add(new OverrideTextureRule()
        {
            label = "Island",
            adjacencies = new Adjacencies()
            {
                n = RuleType.No,
                w = RuleType.No,
                e = RuleType.No,
                s = RuleType.No,
            },
            rotate = false,
            tilePos = new Vector2Int(1, 2),
        });
        rules.Add(new OverrideTextureRule()
        {
            label = "Isthmus",
            adjacencies = new Adjacencies()
            {
                n = RuleType.No,
                w = RuleType.Yes,
                e = RuleType.Yes,
                s = RuleType.No,
            },
            rotate = true,
            tilePos = new Vector2Int(3, 0),
        });
        rules.Add(new OverrideTextureRule()
        {
            label = "Invert Corner",
            adjacencies = new Adjacencies()
            {
                nw = RuleType.Yes,
                n = RuleType.Yes,
                ne = RuleType.Yes,
                w = RuleType.Yes,
                e = RuleType.Yes,
                sw = RuleType.No,
                s = RuleType.Yes,
                se = RuleType.Yes,
            },
            rotate = true,
            tilePos = new Vector2Int(3, 3),
        });
        rules.Add(new OverrideTextureRule()
        {
            label = "Opposite Invert Corners",
            adjacencies = new Adjacencies()
            {
                nw = RuleType.Yes,
                n = RuleType.Yes,
                ne = RuleType.No,
                w = RuleType.Yes,
                e = RuleType.Yes,
                sw = RuleType.No,
                s = RuleType.Yes,
                se = RuleType.Yes,
            },
            rotate = true,
            tilePos = new Vector2Int(3, 2),
        });
        rules.Add(new OverrideTextureRule()
        {
            label = "Adjacent Invert Corners",
            adjacencies = new Adjacencies()
            {
                nw = RuleType.No,
                n = RuleType.Yes,
                ne = RuleType.Yes,
                w = RuleType.Yes,
                e = RuleType.Yes,
                sw = RuleType.No,
                s = RuleType.Yes,
                se = RuleType.Yes,
            },
            rotate = true,
            tilePos = new Vector2Int(3, 1),
        });
        rules.Add(new OverrideTextureRule()
        {
            label = "Three Invert Corners",
            adjacencies = new Adjacencies()
            {
                nw = RuleType.No,
                n = RuleType.Yes,
                ne = RuleType.Yes,
                w = RuleType.Yes,
                e = RuleType.Yes,
                sw = RuleType.No,
                s = RuleType.Yes,
                se = RuleType.No,
            },
            rotate = true,
            tilePos = new Vector2Int(2, 2),
        });
        // Differs from Corner only by a missing ne diagonal, so the two never fit the same
        // neighbours.
        rules.Add(new OverrideTextureRule()
        {
            label = "Corner With Invert Corner",
            adjacencies = new Adjacencies()
            {
                n = RuleType.Yes,
                ne = RuleType.No,
                w = RuleType.No,
                e = RuleType.Yes,
                s = RuleType.No,
            },
            rotate = true,
            tilePos = new Vector2Int(0, 1),
        });
        rules.Add(new OverrideTextureRule()
        {
            label = "Edge With Left Invert Corner",
            adjacencies = new Adjacencies()
            {
                nw = RuleType.No,
                n = RuleType.Yes,
                ne = RuleType.Yes,
                w = RuleType.Yes,
                e = RuleType.Yes,
                s = RuleType.No,
            },
            rotate = true,
            tilePos = new Vector2Int(2, 0),
        });
        rules.Add(new OverrideTextureRule()
        {
            label = "Edge With Right Invert Corner",
            adjacencies = new Adjacencies()
            {
                nw = RuleType.Yes,
                n = RuleType.Yes,
                ne = RuleType.No,
                w = RuleType.Yes,
                e = RuleType.Yes,
                s = RuleType.No,
            },
            rotate = true,
            tilePos = new Vector2Int(2, 3),
        });
        rules.Add(new OverrideTextureRule()
        {
            label = "Edge With Two Invert Corners",
            adjacencies = new Adjacencies()
            {
                nw = RuleType.No,
                n = RuleType.Yes,
                ne = RuleType.No,
                w = RuleType.Yes,
                e = RuleType.Yes,
                s = RuleType.No,
            },
            rotate = true,
            tilePos = new Vector2Int(1, 1),
        });
        // Four Invert Corners has all sides present and all diagonals missing, which is the same
        // under every turn, so it is not rotated.
        rules.Add(new OverrideTextureRule()
        {
            label = "Four Invert Corners",
            adjacencies = new Adjacencies()
            {
                nw = RuleType.No,
                n = RuleType.Yes,
                ne = RuleType.No,
                w = RuleType.Yes,
                e = RuleType.Yes,
                sw = RuleType.No,
                s = RuleType.Yes,
                se = RuleType.No,
            },
            rotate = false,
            tilePos = new Vector2Int(2, 1),
        });
        // Replaces the field's list only after every default rule is added.
        this.rules = rules;
    }
}
/// <summary>
/// One texture choice: the neighbour pattern that selects it, whether turned versions count, and
/// the atlas cell or random pool of cells it uses; label only names the rule.
/// </summary>
[System.Serializable]
public class OverrideTextureRule
{
    public string label;
    public Adjacencies adjacencies;
    public bool rotate;
    public Vector2Int tilePos;
    public bool randomize;
    /// <summary>
    /// Cells drawn from when randomize is set; starts empty.
    /// </summary>
    public List<Vector2Int> randomTilesPos = new List<Vector2Int>();
}
