/*
 * Chooses a mesh, material and quarter-turn rotation for a cell from the Yes/No pattern of its
 * neighbors. Adjacencies holds a RuleType for each of 26 positions: the ring n through sw, above
 * with the eight a_ fields, and below with the eight b_ fields. SmartTile keeps an ordered list of
 * Rules, each a required pattern that may allow rotation. GetObject tests the rules in turn
 * through CheckAdjacency, or through CheckAdjacencyWithRotation, which turns the actual pattern
 * with RotateClockwise. It returns the first match's chunk data as a TempChunkObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One value per neighbor position, used both for a cell's actual surroundings and for a rule's
/// required pattern. Every field starts as DontCare, so a rule constrains only the fields it sets.
/// </summary>
[Serializable]
public class Adjacencies {
    /// <summary>
    /// The eight ring fields on the cell's own level, which are the ones RotateClockwise cycles.
    /// </summary>
    public RuleType n = RuleType.DontCare;
    public RuleType e = RuleType.DontCare;
    public RuleType s = RuleType.DontCare;
    public RuleType w = RuleType.DontCare;
    public RuleType nw = RuleType.DontCare;
    public RuleType ne = RuleType.DontCare;
    public RuleType se = RuleType.DontCare;
    public RuleType sw = RuleType.DontCare;
    /// <summary>
    /// above and below take part in matching but are never moved by rotation.
    /// </summary>
    public RuleType above = RuleType.DontCare;
    public RuleType a_nw = RuleType.DontCare;
    public RuleType a_n = RuleType.DontCare;
    public RuleType a_ne = RuleType.DontCare;
    public RuleType a_w = RuleType.DontCare;
    public RuleType a_e = RuleType.DontCare;
    public RuleType a_sw = RuleType.DontCare;
    public RuleType a_s = RuleType.DontCare;
    public RuleType a_se = RuleType.DontCare;
    public RuleType below = RuleType.DontCare;
    public RuleType b_nw = RuleType.DontCare;
    public RuleType b_n = RuleType.DontCare;
    public RuleType b_ne = RuleType.DontCare;
    public RuleType b_w = RuleType.DontCare;
    public RuleType b_e = RuleType.DontCare;
    public RuleType b_sw = RuleType.DontCare;
    public RuleType b_s = RuleType.DontCare;
    public RuleType b_se = RuleType.DontCare;

    /// <summary>
    /// Rotates each of the three rings by one step in place. After one call, the old w value sits
    /// in n, and the old nw value sits in ne. Four calls restore the original pattern.
    /// </summary>
    public void RotateClockwise() {
        var tmp = nw;
        nw = sw;
        sw = se;
        se = ne;
        ne = tmp;

        // The side fields cycle separately from the diagonal fields, so a side value never moves
        // to a diagonal.
        tmp = n;
        n = w;
        w = s;
        s = e;
        e = tmp;

        tmp = a_nw;
        a_nw = a_sw;
        a_sw = a_se;
        a_se = a_ne;
        a_ne = tmp;

        tmp = a_n;
        a_n = a_w;
        a_w = a_s;
        a_s = a_e;
        a_e = tmp;

        tmp = b_nw;
        b_nw = b_sw;
        b_sw = b_se;
        b_se = b_ne;
        b_ne = tmp;

        tmp = b_n;
        b_n = b_w;
        b_w = b_s;
        b_s = b_e;
        b_e = tmp;
    }
}


/// <summary>
/// A required neighbor pattern paired with the chunk used when it matches.
/// </summary>
[Serializable]
public class Rule {
    public string label;
    public Adjacencies adjacencies;
    /// <summary>
    /// When true, the pattern is also tried after one, two and three clockwise turns of the actual
    /// neighbors.
    /// </summary>
    public bool rotate;
    /// <summary>
    /// Supplies the mesh and material for a match. A rule without it produces no object.
    /// </summary>
    public TileChunkData tileChunkData;
}

[Serializable]
[CreateAssetMenu(fileName = "SmartTile", menuName = "3D Tile/Smart Tile", order = 1)]
public class SmartTile : TileType {
    /// <summary>
    /// Checked in list order, and the first rule that matches in any allowed rotation wins, so
    /// earlier entries take priority.
    /// </summary>
    [SerializeField]
    public List<Rule> rules;

    /// <summary>
    /// Fills the list with fifteen default patterns. None of them has tileChunkData assigned, so
    /// GetObject returns null for their matches until chunk data is set.
    /// </summary>
    public SmartTile() {
        List<Rule> rules = new List<Rule>() {
        new Rule() { //Full
            // Full leaves the a_ and b_ fields and above and below as DontCare, so it matches
            // whenever the ring is all Yes. It is not rotated because a uniform ring looks the
            // same after every turn.
            label = "Full",
            adjacencies = new Adjacencies() {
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
            },
        new Rule() { //Edge
            label = "Edge",
            adjacencies = new Adjacencies() {
                nw = RuleType.Yes,
                n = RuleType.Yes,
                ne = RuleType.Yes,
                w = RuleType.Yes,
                e = RuleType.Yes,
                s = RuleType.No
            },
            rotate = true,
            },
        new Rule() { //Corner
            label = "Corner",
            adjacencies = new Adjacencies() {
                n = RuleType.Yes,
                ne = RuleType.Yes,
                w = RuleType.No,
                e = RuleType.Yes,
                s = RuleType.No
            },
            rotate = true,
            },
        new Rule() { //Penninsula
            label = "Peninsula",
            adjacencies = new Adjacencies() {
                n = RuleType.No,
                w = RuleType.No,
                e = RuleType.Yes,
                s = RuleType.No
            },
            rotate = true,
            },
        new Rule() { //Island
            label = "Island",
            adjacencies = new Adjacencies() {
                n = RuleType.No,
                w = RuleType.No,
                e = RuleType.No,
                s = RuleType.No
            },
            rotate = false,
            },
        new Rule() { //Isthmus
            label = "Isthmus",
            adjacencies = new Adjacencies() {
                n = RuleType.No,
                w = RuleType.Yes,
                e = RuleType.Yes,
                s = RuleType.No
            },
            rotate = true,
            },
        new Rule() { //Invert corner
            label = "Invert Corner",
            adjacencies = new Adjacencies() {
                nw = RuleType.Yes,
                n = RuleType.Yes,
                ne = RuleType.Yes,
                w = RuleType.Yes,
                e = RuleType.Yes,
                sw = RuleType.No,
                s = RuleType.Yes,
                se = RuleType.Yes
            },
            rotate = true,
            },
        new Rule() { //Opposite inv corners
            label = "Opposite Invert Corners",
            adjacencies = new Adjacencies() {
                nw = RuleType.Yes,
                n = RuleType.Yes,
                ne = RuleType.No,
                w = RuleType.Yes,
                e = RuleType.Yes,
                sw = RuleType.No,
                s = RuleType.Yes,
                se = RuleType.Yes
            },
            rotate = true,
            },
        new Rule() { //Adjacent inv corners
            label = "Adjacent Invert Corners",
            adjacencies = new Adjacencies() {
                nw = RuleType.No,
                n = RuleType.Yes,
                ne = RuleType.Yes,
                w = RuleType.Yes,
                e = RuleType.Yes,
                sw = RuleType.No,
                s = RuleType.Yes,
                se = RuleType.Yes
            },
            rotate = true,
            },
        new Rule() { //3 inv corners
            label = "Three Invert Corners",
            adjacencies = new Adjacencies() {
                nw = RuleType.No,
                n = RuleType.Yes,
                ne = RuleType.Yes,
                w = RuleType.Yes,
                e = RuleType.Yes,
                sw = RuleType.No,
                s = RuleType.Yes,
                se = RuleType.No
            },
            rotate = true,
            },
        new Rule() { //Corner with inv
            label = "Corner With Invert Corner",
            adjacencies = new Adjacencies() {
                n = RuleType.Yes,
                ne = RuleType.No,
                w = RuleType.No,
                e = RuleType.Yes,
                s = RuleType.No
            },
            rotate = true,
            },
        new Rule() { //Edge with left corner
            label = "Edge With Left Invert Corner",
            adjacencies = new Adjacencies() {
                nw = RuleType.No,
                n = RuleType.Yes,
                ne = RuleType.Yes,
                w = RuleType.Yes,
                e = RuleType.Yes,
                s = RuleType.No
            },
            rotate = true,
            },
        new Rule() { //Edge with right corner
            label = "Edge With Right Invert Corner",
            adjacencies = new Adjacencies() {
                nw = RuleType.Yes,
                n = RuleType.Yes,
                ne = RuleType.No,
                w = RuleType.Yes,
                e = RuleType.Yes,
                s = RuleType.No
            },
            rotate = true,
            },
        new Rule() { //Edge with two inverts
            label = "Edge With Two Invert Corners",
            adjacencies = new Adjacencies() {
                nw = RuleType.No,
                n = RuleType.Yes,
                ne = RuleType.No,
                w = RuleType.Yes,
                e = RuleType.Yes,
                s = RuleType.No
            },
            rotate = true,
            },
        new Rule() { //4Invert corners
            label = "Four Invert Corners",
            adjacencies = new Adjacencies() {
                nw = RuleType.No,
                n = RuleType.Yes,
                ne = RuleType.No,
                w = RuleType.Yes,
                e = RuleType.Yes,
                sw = RuleType.No,
                s = RuleType.Yes,
                se = RuleType.No
            },
            rotate = false,
            }
        };

        // The local list built above replaces the field, and the field is the only copy kept.
        this.rules = rules;
    }

    /// <summary>
    /// Returns null when no rule matches or when the matched rule lacks chunk data. worldPos is not
    /// read. The result carries the chunk's single sharedMaterial, its whole shared mesh, and the
    /// number of clockwise turns that made the pattern match.
    /// </summary>
    public TempChunkObject GetObject(Adjacencies adj, Vector3 worldPos) {

        int rotation = 0;
        Rule correctRule = null;

        if (SkipRender(adj)) {
            return null;
        }

        // Stops at the first match. A rotating rule that fails has turned adj four times, back to
        // its original state, so the next rule sees the original pattern.
        foreach (var rule in rules) {
            bool match = false;

            // A successful rotating match leaves the caller's adj turned by the returned rotation
            // count, because RotateClockwise works in place.
            if (rule.rotate) {
                match = CheckAdjacencyWithRotation(adj, rule.adjacencies, out rotation);
            } else {
                match = CheckAdjacency(adj, rule.adjacencies);
                rotation = 0;
            }

            if (match) {
                correctRule = rule;
                break;
            }
        }

        // A matched rule without chunk data gives the same null result as no match.
        if (correctRule != null && correctRule.tileChunkData) {
            TempChunkObject tempObj = new TempChunkObject();

            // The renderer's sharedMaterial is one material, so only one material is paired with
            // the mesh.
            tempObj.mat = correctRule.tileChunkData.rend.sharedMaterial;
            tempObj.mesh = correctRule.tileChunkData.meshFilter.sharedMesh;
            tempObj.rot = rotation;

            return tempObj;
        }

        return null;
    }

    /// <summary>
    /// Tries the required pattern against actual after 0 to 3 clockwise turns and reports the first
    /// count that fits. A cell whose n, nw and ne are No and whose other ring fields are Yes fails
    /// Edge at 0 and at 1 turn, then matches at 2, so rotation is 2.
    /// </summary>
    bool CheckAdjacencyWithRotation(Adjacencies actual, Adjacencies required, out int rotation) {
        for (int i = 0; i < 4; i++) {
            var match = CheckAdjacency(actual, required);

            if (match) {
                rotation = i;
                return true;
            }

            // Turning after a failed check means the fourth failure leaves actual back in its
            // starting orientation.
            actual.RotateClockwise();
        }

        // -1 is only reported on failure, and GetObject then ignores it.
        rotation = -1;
        return false;
    }

    /// <summary>
    /// Tests all 26 positions. A required DontCare accepts any actual value, but an actual DontCare
    /// meets only a required DontCare, because other values are compared with ==.
    /// </summary>
    bool CheckAdjacency(Adjacencies actual, Adjacencies required) {
        if (required.nw == RuleType.DontCare || actual.nw == required.nw) {
            if (required.n == RuleType.DontCare || actual.n == required.n) {
                if (required.ne == RuleType.DontCare || actual.ne == required.ne) {
                    if (required.w == RuleType.DontCare || actual.w == required.w) {
                        if (required.e == RuleType.DontCare || actual.e == required.e) {
                            if (required.sw == RuleType.DontCare || actual.sw == required.sw) {
                                if (required.s == RuleType.DontCare || actual.s == required.s) {
                                    if (required.se == RuleType.DontCare || actual.se == required.se) {
                                        if (required.above == RuleType.DontCare || actual.above == required.above) {
                                            if (required.a_nw == RuleType.DontCare || actual.a_nw == required.a_nw) {
                                                if (required.a_n == RuleType.DontCare || actual.a_n == required.a_n) {
                                                    if (required.a_ne == RuleType.DontCare || actual.a_ne == required.a_ne) {
                                                        if (required.a_w == RuleType.DontCare || actual.a_w == required.a_w) {
                                                            if (required.a_e == RuleType.DontCare || actual.a_e == required.a_e) {
                                                                if (required.a_sw == RuleType.DontCare || actual.a_sw == required.a_sw) {
                                                                    if (required.a_s == RuleType.DontCare || actual.a_s == required.a_s) {
                                                                        if (required.a_se == RuleType.DontCare || actual.a_se == required.a_se) {
                                                                            if (required.below == RuleType.DontCare || actual.below == required.below) {
                                                                                if (required.b_nw == RuleType.DontCare || actual.b_nw == required.b_nw) {
                                                                                    if (required.b_n == RuleType.DontCare || actual.b_n == required.b_n) {
                                                                                        if (required.b_ne == RuleType.DontCare || actual.b_ne == required.b_ne) {
                                                                                            if (required.b_w == RuleType.DontCare || actual.b_w == required.b_w) {
                                                                                                if (required.b_e == RuleType.DontCare || actual.b_e == required.b_e) {
                                                                                                    if (required.b_sw == RuleType.DontCare || actual.b_sw == required.b_sw) {
                                                                                                        if (required.b_s == RuleType.DontCare || actual.b_s == required.b_s) {
                                                                                                            return required.b_se == RuleType.DontCare || actual.b_se == required.b_se;
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        // Reached as soon as any position differs, since each nested test guards all the later
        // ones.
        return false;
    }

    bool SkipRender(Adjacencies adj) {
        return adj.n == RuleType.No &&
            adj.s == RuleType.No &&
            adj.e == RuleType.No &&
            adj.w == RuleType.No &&
            adj.nw == RuleType.No &&
            adj.ne == RuleType.No &&
            adj.sw == RuleType.No &&
            adj.se == RuleType.No &&
            adj.above == RuleType.No &&
            adj.a_ne == RuleType.No &&
            adj.a_n == RuleType.No &&
            adj.a_nw == RuleType.No &&
            adj.a_e == RuleType.No &&
            adj.a_w == RuleType.No &&
            adj.a_se == RuleType.No &&
            adj.a_s == RuleType.No &&
            adj.sw == RuleType.Yes;
    }
}
