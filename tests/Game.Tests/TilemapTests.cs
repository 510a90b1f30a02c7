/*
 * Builds a small tile map per test, drives its editing calls, then reads the result back from the
 * per-cell codes in map.data, the objects in map.tiles, and the merged chunk meshes and box
 * colliders. At finds which smart piece and turn a cell got by looking for a vertex at that cell's
 * centre in a material's merged mesh. Colliders turns every chunk box into bounds so merges can be
 * compared exactly. Prefab, Piece, Smart and Line build the assets the tile types need, and the
 * constructor runs InitializeData so each test starts from a freshly initialised 6x2x6 grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Plays the level editor: a Tilemap (cells 4 wide, 2 high, chunks of 3x2x3) whose tile set holds
    /// a crate (basic), grass and rock (smart), moss (grass with its own material) and an atlas
    /// override. Each smart piece's mesh is a triangle raised by its rule index, so the merged chunk
    /// meshes tell which piece and turn each cell got.
    /// </summary>
    public class TilemapTests : GameTest
    {
        /// <summary>
        /// Indices into the tileTypes list built below, in the same order.
        /// </summary>
        const int Crate = 0, Grass = 1, Rock = 2, Moss = 3, Atlas = 4;
        Tilemap map;
        Material grassMat, rockMat, mossMat, atlasMat;

        public TilemapTests()
        {
            grassMat = Example.Assets.Material("grass");
            rockMat = Example.Assets.Material("rock");
            mossMat = Example.Assets.Material("moss");
            atlasMat = Example.Assets.Material("atlas");
            Host.BuildScene("tilemap", () =>
            {
                Example.Boot.Build();
                map = new GameObject("Tilemap").AddComponent<Tilemap>();
                map.mapContainer = new GameObject("Map").transform;
                // Six cells a side and two layers, so chunks of 3x2x3 give two chunks along x and
                // z and one in y.
                map.gridSize = new Vector3Int(6, 2, 6);
                map.chunkSize = new Vector3Int(3, 2, 3);
                var grass = Smart(grassMat);
                // A flat unit quad; its four vertices are why At reads override pieces with a
                // stride of 4.
                var quad = new Mesh { vertices = new[] { Vector3.zero, Vector3.right, Vector3.forward, new Vector3(1, 0, 1) } };
                quad.triangles = new[] { 0, 2, 1, 1, 2, 3 };
                map.tileSet = Asset<TileSet>(s => s.tileTypes = new List<TileType>
                {
                    Asset<BasicTile>(t => { t.prefab = Prefab("Crate"); t.origin = Vector3.down; }),
                    grass,
                    Smart(rockMat),
                    Asset<MatSwapTile>(t => { t.baseTile = grass; t.newMaterial = mossMat; }),
                    Asset<OverrideTile>(t =>
                    {
                        t.quad = Piece(quad, atlasMat);
                        t.tilePixelSize = new Vector2Int(16, 16);
                        // Atlas cells of 16 px in a 68 px texture; the expected UVs are pixel
                        // corners divided by 68.
                        t.textureSize = new Vector2Int(68, 68);
                    }),
                });
                // SetObject indexes props from 0: barrel is 0, lamp is 1.
                map.placeableObjects = new List<GameObject> { Prefab("Barrel"), Prefab("Lamp") };
                map.InitializeData();
            });
        }

        static T Asset<T>(Action<T> set) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            set(asset);
            return asset;
        }

        /// <summary>A prefab with a mesh and a collider filling one cell, as every piece asset has.</summary>
        static GameObject Prefab(string name, Mesh mesh = null, Material mat = null)
        {
            var go = new GameObject(name);
            var piece = go.AddComponent<TileChunkData>();
            piece.meshFilter = go.AddComponent<MeshFilter>();
            piece.meshFilter.sharedMesh = mesh;
            piece.rend = go.AddComponent<MeshRenderer>();
            piece.rend.sharedMaterial = mat;
            piece.col = new[] { go.AddComponent<BoxCollider>() };
            // A box of 4 by 2 by 4 fills one cell, so merged colliders come out in whole cells.
            piece.col[0].size = new Vector3(4, 2, 4);
            Host.MakePrefab(go);
            return go;
        }

        /// <summary>A line tile with an end and a middle piece.</summary>
        static LineTile Line() => Asset<LineTile>(t => { t.endTile = Prefab("End"); t.middleTile = Prefab("Middle"); });

        static TileChunkData Piece(Mesh mesh, Material mat) => Prefab("Piece", mesh, mat).GetComponent<TileChunkData>();

        static Mesh Triangle(float height)
        {
            var mesh = new Mesh
            {
                vertices = new[] { new Vector3(0, height, 0), new Vector3(1, height, 0), new Vector3(0, height, 1) },
                normals = new[] { Vector3.up, Vector3.up, Vector3.up },
                tangents = new Vector4[3],
                uv = new Vector2[3],
            };
            // The first two vertices make an edge from (0,h,0) to (1,h,0), pointing +x before any
            // turn; At reads the turn from that edge.
            mesh.triangles = new[] { 0, 2, 1 };
            return mesh;
        }

        static SmartTile Smart(Material mat)
        {
            var tile = ScriptableObject.CreateInstance<SmartTile>();
            // Rule i gets Triangle(i), so a piece's height names its rule. The count is however
            // many rules a new SmartTile holds.
            for (int i = 0; i < tile.rules.Count; i++) tile.rules[i].tileChunkData = Piece(Triangle(i), mat);
            return tile;
        }

        /// <summary>
        /// Null chunk slots hold nothing and are skipped.
        /// </summary>
        IEnumerable<GameObject> Pieces => map.chunks.data.Where(c => c != null).SelectMany(c => c.chunkPieces);

        /// <summary>
        /// Uses each collider's local centre and size, so the bounds are in the chunk piece's own
        /// space.
        /// </summary>
        Bounds[] Colliders => Pieces.SelectMany(p => p.GetComponents<BoxCollider>()).Select(c => new Bounds(c.center, c.size)).ToArray();

        /// <summary>
        /// The piece merged at ground cell (x, z) in mat's chunk pieces: its rule (the mesh's marker
        /// height), its quarter turns (where its first edge points: +x, +z, -x, -z) and its UVs.
        /// </summary>
        (int rule, int turns, Vector2[] uv) At(Material mat, int x, int z, int stride = 3)
        {
            // Only pieces rendered with mat are searched, so each material's merged mesh is read
            // apart from the others.
            foreach (var p in Pieces.Where(p => p.GetComponent<MeshRenderer>().sharedMaterial == mat))
            {
                var mesh = p.GetComponent<MeshFilter>().sharedMesh;
                var v = mesh.vertices;
                // Steps one piece at a time: 3 vertices for a triangle piece, 4 for the override
                // quad.
                for (int i = 0; i < v.Length; i += stride)
                {
                    // A piece belongs to cell (x, z) when its first vertex sits at the cell centre
                    // (x*4+2, z*4+2). For example, cell (1, 0) is at x 6, z 2.
                    if (Mathf.Abs(v[i].x - (x * 4 + 2)) > 0.01f || Mathf.Abs(v[i].z - (z * 4 + 2)) > 0.01f) continue;
                    var d = v[i + 1] - v[i];
                    // At takes the merged marker to sit one unit above the piece's height, so y -
                    // 1 gives the rule. The first edge's direction gives the turns: +x is 0, +z is
                    // 1, -x is 2, anything else 3.
                    return (Mathf.RoundToInt(v[i].y - 1), d.x > 0.5f ? 0 : d.z > 0.5f ? 1 : d.x < -0.5f ? 2 : 3, mesh.uv.Skip(i).Take(stride).ToArray());
                }
            }
            // No piece of that material has a vertex at this cell.
            return (-1, -1, null);
        }

        /// <summary>A path east from (0,0) to (2,0), then north to (2,2); the corner piece has its own material.</summary>
        (GameObject obj, List<Vector3Int> cells) Path(int height = 1)
        {
            // Only the corner uses the kerb material, so the merged path mesh splits into two
            // submeshes.
            var pathMat = Example.Assets.Material("path");
            var path = Asset<PathTile>(t =>
            {
                t.start = Piece(Triangle(0), pathMat);
                t.straight = Piece(Triangle(1), pathMat);
                t.corner = Piece(Triangle(2), Example.Assets.Material("kerb"));
                t.end = Piece(Triangle(3), pathMat);
            });
            // Three waypoints make an L of five cells; height is passed on to GetObjects.
            return path.GetObjects(new[] { Cell(0, 0), Cell(2, 0), Cell(2, 2) }, map, height);
        }

        static Vector3Int Cell(int x, int z, int y = 0) => new Vector3Int(x, y, z);

        /// <summary>
        /// Strips the 7-character "(Clone)" suffix and appends the yaw rounded to whole degrees,
        /// e.g. "End 180".
        /// </summary>
        static string Turned(GameObject piece) => $"{piece.name[..^7]} {Mathf.RoundToInt(piece.transform.eulerAngles.y)}";

        [Fact]
        public void InitializeDataSizesTheGridAndRoundsChunksUp()
        {
            map.gridSize = new Vector3Int(7, 2, 3);
            // 7x2x3 gives 42 cells. Chunks of 3x2x3 round 7/3 up to 3, while 2/2 and 3/3 give 1.
            map.InitializeData();

            Assert.Equal(42, map.data.data.Length);
            Assert.Equal(42, map.tiles.data.Length);
            Assert.Equal((3, 1, 1), (map.chunks.xSize, map.chunks.ySize, map.chunks.zSize));
        }

        [Fact]
        public void ChangeTilePlacesAndRemovesABasicTileObject()
        {
            // Cell takes (x, z, y). One quarter turn is expected as 90 degrees of yaw and code 2,
            // and the crate sits at the cell centre (2*4+2, 0, 3*4+2) = (10, 0, 14).
            map.ChangeTile(Cell(2, 3), Crate, rotation: 1);

            Assert.Equal(2, map.data[2, 0, 3]);
            var crate = map.tiles[2, 0, 3];
            Assert.Equal("Crate(Clone)", crate.name);
            Assert.Equal(new Vector3(10, 0, 14), crate.transform.position);
            Assert.Equal(90, crate.transform.eulerAngles.y, 3);
            Assert.Same(map.mapContainer, crate.transform.parent);

            // x -1 is outside the grid, so nothing should change.
            map.ChangeTile(Cell(-1, 3), Crate);
            // Type -1 clears the cell and destroys its object; Unity's == null then reports the
            // crate as gone.
            map.ChangeTile(Cell(2, 3), -1);

            Assert.True(crate == null);
            Assert.DoesNotContain(map.data.data, c => c != 0);
        }

        [Fact]
        public void FillAreaClearsTheAreaAndMergesItsColliders()
        {
            map.ChangeTile(Cell(2, 0), Crate);
            var crate = map.tiles[2, 0, 0];
            // SetObject takes (layer, (x, z), prop index), so this barrel lands in tiles[1, 0, 1].
            map.SetObject(0, new Vector2Int(1, 1), 0);
            var barrel = map.tiles[1, 0, 1];

            // Filling x 0..2, z 0..1 replaces both objects with six grass codes of 5. A single box
            // of 3x2 cells (12 by 8 units, centred at x 6, z 4) covers them all.
            map.FillArea(Cell(0, 0), Cell(2, 1), Grass);

            Assert.True(crate == null && barrel == null);
            Assert.Equal(Enumerable.Repeat(5, 6), map.data.data.Where(c => c != 0));
            Assert.Equal(new[] { new Bounds(new Vector3(6, 1, 4), new Vector3(12, 2, 8)) }, Colliders);
        }

        [Fact]
        public void ClearRangeRemovesObjectsPropsAndWholeGroups()
        {
            map.ChangeTile(Cell(0, 0), Crate);
            var crate = map.tiles[0, 0, 0];
            map.SetObject(1, new Vector2Int(1, 0), 1);
            var lamp = map.tiles[1, 1, 0];
            var line = Line();
            var run = line.GetObjects(Cell(0, 2), Cell(2, 2));
            // The line's first object is its anchor, and AddTileGroup ties all three cells to it.
            map.AddTileGroup(run[0], new List<Vector3Int> { Cell(0, 2), Cell(1, 2), Cell(2, 2) });

            // Cell(1, 2, 1) is x 1, z 2, y 1. The range takes in the crate, the lamp at (1,1,0)
            // and part of the line, and the whole line is expected to go. The assertions expect a
            // single code of 1 left at (0,0,0).
            map.ClearRange(Cell(0, 0, 0), Cell(1, 2, 1));

            Assert.True(crate == null && lamp == null && run[0] == null);
            Assert.Equal(1, map.data[0, 0, 0]);
            Assert.Equal(new[] { 1 }, map.data.data.Where(c => c != 0));
        }

        [Fact]
        public void SetObjectPlacesAPropAndReplacesTheOldOne()
        {
            map.SetObject(1, new Vector2Int(2, 3), 0);
            // z 6 is past the grid, so this call should change nothing and one prop code of 200
            // remains.
            map.SetObject(1, new Vector2Int(2, 6), 0);
            var barrel = map.tiles[2, 1, 3];

            Assert.Equal(new[] { 200 }, map.data.data.Where(c => c != 0));
            Assert.Equal("Barrel(Clone)", barrel.name);
            // A layer-1 prop is expected at y 3 over the cell centre (10, 14).
            Assert.Equal(new Vector3(10, 3, 14), barrel.transform.position);

            // A second prop on the same cell destroys the barrel; the lamp, index 1, gives code
            // 201.
            map.SetObject(1, new Vector2Int(2, 3), 1);
            var lamp = map.tiles[2, 1, 3];

            Assert.True(barrel == null);
            Assert.Equal(201, map.data[2, 1, 3]);
            Assert.Equal("Lamp(Clone)", lamp.name);

            // A tile on the prop's cell and layer takes the prop away too.
            map.ChangeTile(Cell(2, 3, 1), Crate);

            Assert.True(lamp == null);
            Assert.Equal(1, map.data[2, 1, 3]);

            // A prop on one cell of a group takes the whole group away.
            var run = Line().GetObjects(Cell(0, 0), Cell(2, 0));
            map.AddTileGroup(run[0], new List<Vector3Int> { Cell(0, 0), Cell(1, 0), Cell(2, 0) });
            // The expected codes, in data order, are the new barrel at (1,0,0), then the crate at
            // (2,1,3).
            map.SetObject(0, new Vector2Int(1, 0), 0);

            Assert.True(run[0] == null);
            Assert.Equal(new[] { 200, 1 }, map.data.data.Where(c => c != 0));
        }

        [Fact]
        public void ChangeOverrideOnAPlainTileKeepsItsTypeSoItsNeighboursJoinIt()
        {
            map.ChangeTile(Cell(0, 0), Grass);
            map.ChangeTile(Cell(1, 0), Grass);

            // The neighbour still joins the overridden cell: it takes rule 3 facing +x. The
            // overridden cell loses its grass piece and gets an unturned atlas quad.
            map.ChangeOverride(Cell(1, 0), Atlas);

            Assert.Equal(RuleType.Yes, map.GetAdjacencies(Cell(0, 0)).e);
            Assert.Equal(3004, map.data[1, 0, 0]);
            var grassPiece = At(grassMat, 0, 0);
            Assert.Equal((3, 0), (grassPiece.rule, grassPiece.turns));
            Assert.Equal(-1, At(grassMat, 1, 0).rule);
            Assert.Equal(0, At(atlasMat, 1, 0, 4).turns);

            // Repeating the override leaves the code as it was.
            map.ChangeOverride(Cell(1, 0), Atlas);

            Assert.Equal(3004, map.data[1, 0, 0]);
        }

        [Fact]
        public void AddTileGroupPointsEveryCellAtItsAnchorAndAllFallTogether()
        {
            var (path, cells) = Path(2);
            // Gives the path the group data that line and rect tiles make themselves: every cell
            // after the anchor.
            path.AddComponent<TileGroupData>().otherTilePositions = cells.Skip(1).ToList();

            // Height 2 fills both layers, so 5 cells times 2 give ten -1 codes, with the object
            // stored at the anchor (0,0,0).
            map.AddTileGroup(path, cells, 2);

            Assert.Equal(Enumerable.Repeat(-1, 10), map.data.data.Where(c => c != 0));
            Assert.Same(path, map.tiles[0, 0, 0]);

            // (2, 1) is a path cell, so grass there destroys the whole path and only grass's code
            // 5 is left.
            map.ChangeTile(Cell(2, 1), Grass);

            Assert.True(path == null);
            Assert.Equal(new[] { 5 }, map.data.data.Where(c => c != 0));
        }

        [Fact]
        public void RegenerateResizesKeepingTheCellsAndRebuildsTheChunks()
        {
            map.FillArea(Cell(0, 0), Cell(1, 1), Grass);
            map.ChangeTile(Cell(5, 5), Crate);
            var crate = map.tiles[5, 0, 5];
            var oldPieces = Pieces.ToArray();
            // A group placed before the resize still falls whole after it.
            var run = Line().GetObjects(Cell(2, 4), Cell(4, 4));
            map.AddTileGroup(run[0], new List<Vector3Int> { Cell(2, 4), Cell(3, 4), Cell(4, 4) });
            // 9x2x9 gives 162 cells and 3 chunks per side.
            map.gridSize = new Vector3Int(9, 2, 9);

            map.Regenerate();

            Assert.Equal((162, 162, 3, 3), (map.data.data.Length, map.tiles.data.Length, map.chunks.xSize, map.chunks.zSize));
            Assert.Equal(5, map.data[1, 0, 1]);
            // Regenerate rebuilds every object and chunk piece, so old references read null while
            // cell codes survive. The new crate sits at 5*4+2 = 22.
            Assert.True(crate == null && oldPieces.All(p => p == null));
            Assert.Equal(new Vector3(22, 0, 22), map.tiles[5, 0, 5].transform.position);
            // The 2x2 grass block merges into one box, 8 by 8, centred at (4, 4).
            Assert.Equal(new[] { new Bounds(new Vector3(4, 1, 4), new Vector3(8, 2, 8)) }, Colliders);
            // The line still answers to one of its cells after the resize.
            map.ChangeTile(Cell(4, 4), -1);
            Assert.True(run[0] == null);

            crate = map.tiles[5, 0, 5];
            // Shrinking to 4x2x4 drops the crate's cell (5, 5), leaving the four grass codes.
            map.gridSize = new Vector3Int(4, 2, 4);
            map.Regenerate();

            Assert.Equal(4, map.data.data.Count(c => c != 0));
            Assert.True(crate == null);
        }

        [Fact]
        public void RebuildRangeBuildsObjectsAndChunkMeshesFromTheCodesOnce()
        {
            // Codes go straight into data, so nothing is built until RebuildRange runs.
            map.data[0, 0, 0] = map.data[1, 0, 0] = map.data[0, 0, 1] = map.ToTileCode(Grass, 0);
            map.data[4, 0, 4] = map.ToTileCode(Crate, 2);

            // The range overruns the grid on every side. Running it twice should replace the crate
            // rather than add one, and merge the grass into a single chunk piece.
            map.RebuildRange(new Vector3Int(-1, -1, -1), new Vector3Int(6, 2, 6));
            var crate = map.tiles[4, 0, 4];
            map.RebuildRange(new Vector3Int(-1, -1, -1), new Vector3Int(6, 2, 6));

            Assert.True(crate == null);
            // Code turn 2 reads back as 180 degrees.
            Assert.Equal(180, map.tiles[4, 0, 4].transform.eulerAngles.y, 3);
            Assert.Single(Pieces);
            // In the L of three cells, (0,0) gets the corner rule 10, and each arm gets rule 3
            // turned to face it (2 and 3).
            Assert.Equal(new[] { (10, 0), (3, 2), (3, 3) }, new[] { At(grassMat, 0, 0), At(grassMat, 1, 0), At(grassMat, 0, 1) }.Select(p => (p.rule, p.turns)));
            // Merging gives one box over the two cells along x and a separate box over (0, 1).
            Assert.Equal(new[] { new Bounds(new Vector3(4, 1, 2), new Vector3(8, 2, 4)), new Bounds(new Vector3(2, 1, 6), new Vector3(4, 2, 4)) }, Colliders);
        }

        [Fact]
        public void SmartTilePicksPiecesAndTurnsFromItsNeighbours()
        {
            // A 3x3 block, one tile stacked on its centre, and a lone tile at (5, 5).
            map.FillArea(Cell(0, 0), Cell(2, 2), Grass);
            map.ChangeTile(Cell(1, 1, 1), Grass);
            map.ChangeTile(Cell(5, 5), Grass);

            Assert.Equal(RuleType.Yes, map.GetAdjacencies(Cell(1, 1)).above);
            Assert.Equal(RuleType.No, map.GetAdjacencies(Cell(1, 0)).above);
            var pieces = new[] { (1, 1), (1, 0), (2, 1), (1, 2), (0, 1), (0, 0), (2, 0), (5, 5) }.Select(c => At(grassMat, c.Item1, c.Item2));
            // Full, the four edges, two corners, and an island (a non-turning rule after turning ones).
            Assert.Equal(new[] { (0, 0), (1, 0), (1, 1), (1, 2), (1, 3), (2, 0), (2, 1), (4, 0) }, pieces.Select(p => (p.rule, p.turns)));
        }

        [Fact]
        public void MatSwapTileJoinsItsBaseTileWithItsOwnMaterial()
        {
            map.ChangeTile(Cell(0, 0), Grass);
            // Moss is grass with another material, so the pair join: each takes rule 3 facing the
            // other (turns 0 and 2). Rock does not join grass and stays an island, rule 4.
            map.ChangeTile(Cell(1, 0), Moss);
            map.ChangeTile(Cell(0, 1), Rock);

            var pieces = new[] { At(grassMat, 0, 0), At(mossMat, 1, 0), At(rockMat, 0, 1) };

            Assert.Equal(new[] { (3, 0), (3, 2), (4, 0) }, pieces.Select(p => (p.rule, p.turns)));
        }

        [Fact]
        public void OverrideTilePicksAtlasCellsAndTurns()
        {
            // An override on an empty cell is expected as code 1004; the same override on a grass
            // cell gave 3004.
            map.ChangeOverride(Cell(0, 0), Atlas);
            map.ChangeOverride(Cell(1, 0), Atlas);
            map.ChangeOverride(Cell(4, 4), Atlas);

            Assert.Equal(1004, map.data[4, 0, 4]);
            // 16 px atlas rectangles with corners in the order At reads the quad's vertices,
            // scaled by the 68 px texture size.
            Vector2[] Uv(int x, int y) => new[] { new Vector2(x, y), new Vector2(x, y + 16), new Vector2(x + 16, y), new Vector2(x + 16, y + 16) }.Select(v => v / 68f).ToArray();
            var pieces = new[] { At(atlasMat, 0, 0, 4), At(atlasMat, 1, 0, 4), At(atlasMat, 4, 4, 4) };
            // The joined pair share one atlas cell, one of them turned 2 to face the other; the
            // lone cell uses a cell 34 px further down.
            Assert.Equal(new[] { 0, 2, 0 }, pieces.Select(p => p.turns));
            Assert.Equal(new[] { Uv(18, 1), Uv(18, 1), Uv(18, 35) }, pieces.Select(p => p.uv));
        }

        [Fact]
        public void LineTileUsesEndPiecesFacingOutAtBothEnds()
        {
            var line = Line();

            // A run from x 3 back to x 0 gives four pieces listed from the start, with both ends
            // facing out. The anchor's group data lists the other three cells in run order.
            var run = line.GetObjects(Cell(3, 1), Cell(0, 1));

            Assert.Equal(new[] { "End 180", "Middle 180", "Middle 180", "End 0" }, run.Select(Turned));
            Assert.Equal(new[] { Cell(2, 1), Cell(1, 1), Cell(0, 1) }, run[0].GetComponent<TileGroupData>().otherTilePositions);

            // Without ends every piece is a middle; a run along z turns them 270.
            line.useEnds = false;
            run = line.GetObjects(Cell(0, 4), Cell(0, 5));

            Assert.Equal(new[] { "Middle 270", "Middle 270" }, run.Select(Turned));

            // A diagonal run is laid as an x run.
            run = line.GetObjects(Cell(0, 0), Cell(2, 1));
            Assert.Equal(new[] { Cell(1, 0), Cell(2, 0) }, run[0].GetComponent<TileGroupData>().otherTilePositions);
        }

        [Fact]
        public void RectTileMirrorsCornersAndSidesRoundTheRectangle()
        {
            var rect = Asset<RectTile>(t =>
            {
                t.cornerTile = Prefab("Corner");
                t.endTile = Prefab("End");
                t.frontTile = Prefab("Front");
                t.middleTile = Prefab("Middle");
            });

            // A 3x3 rectangle from (1,1) to (3,3). Corners and sides are mirrored with negative x
            // or z scale instead of being rotated.
            var pieces = rect.GetObjects(Cell(1, 1), Cell(3, 3));

            Assert.Equal(new[] { "Corner 1 1", "End 1 1", "Corner 1 -1", "Front 1 1", "Middle 1 1", "Front 1 -1", "Corner -1 1", "End -1 1", "Corner -1 -1" },
                pieces.Select(o => $"{o.name[..^7]} {o.transform.localScale.x} {o.transform.localScale.z}"));
            // The anchor at (1,1) lists the other eight cells, x major, then z.
            Assert.Equal(new[] { Cell(1, 2), Cell(1, 3), Cell(2, 1), Cell(2, 2), Cell(2, 3), Cell(3, 1), Cell(3, 2), Cell(3, 3) },
                pieces[0].GetComponent<TileGroupData>().otherTilePositions);
        }

        [Fact]
        public void PathTileMergesItsPiecesByMaterialAndJoinsTheirColliders()
        {
            var (path, cells) = Path();

            Assert.Equal(new[] { Cell(0, 0), Cell(1, 0), Cell(2, 0), Cell(2, 1), Cell(2, 2) }, cells);
            Assert.Same(map.mapContainer, path.transform.parent);
            Assert.Equal(new[] { "path", "kerb" }, path.GetComponent<MeshRenderer>().sharedMaterials.Select(m => m.name));
            var mesh = path.GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal((12, 3), (mesh.GetTriangles(0).Length, mesh.GetTriangles(1).Length));
            Assert.Equal(new Vector3(10, 3, 2), mesh.vertices[mesh.GetTriangles(1)[0]]);
            Assert.Equal(new[] { new Vector3(2, 1, 2), new Vector3(6, 2, 2), new Vector3(10, 2, 6), new Vector3(10, 4, 10) },
                new[] { 0, 3, 6, 9 }.Select(i => mesh.vertices[mesh.GetTriangles(0)[i]]));
            var boxes = path.GetComponents<BoxCollider>().Select(c => new Bounds(c.center, c.size));
            Assert.Equal(new[] { new Bounds(new Vector3(6, 1, 2), new Vector3(12, 2, 4)), new Bounds(new Vector3(10, 1, 8), new Vector3(4, 2, 8)) }, boxes);
        }

        [Fact]
        public void HouseTileSetPicksWallAndRoofPiecesRoundTheBox()
        {
            map.houseTileSet = new HouseTileSet();
            // Each field gets a prefab named after itself, so a picked piece's name shows which
            // field was chosen.
            foreach (var field in typeof(HouseTileSet).GetFields()) field.SetValue(map.houseTileSet, Prefab(field.Name));
            var box = new BoundsInt(0, 0, 0, 2, 1, 2);
            string Pick(int x, int y, int z)
            {
                var piece = map.houseTileSet.PickObject(new Vector3Int(x, y, z), box);
                // The z scale is added so that mirrored picks show as -1.
                return piece == null ? "none" : $"{Turned(piece)} {piece.transform.localScale.z}";
            }

            Assert.Equal(new[] { "wallBottomCorner 0 1", "wallBottomCorner 180 1", "wallBottomSide 0 1", "wallSide 270 1", "none", "roofBottomCorner 0 -1", "roofBottomSide 180 1", "wallSide 0 1", "roofFrontTop 0 1", "roofTop 0 1" },
                new[] { Pick(0, 0, 0), Pick(2, 0, 2), Pick(1, 0, 0), Pick(2, 1, 1), Pick(1, 1, 1), Pick(0, 2, 2), Pick(2, 2, 1), Pick(1, 2, 0), Pick(1, 3, 0), Pick(1, 3, 1) });
        }
    }
}
