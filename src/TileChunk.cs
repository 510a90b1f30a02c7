/*
 * Builds the merged render meshes and box colliders for one chunk-sized box of tilemap cells.
 * RebuildRange walks the cells, asks each smart or override tile type for a mesh chosen from its
 * neighbour mask, and collects the results by tile code into TempChunkData. RebuildFromData then
 * destroys the previous pieces and makes one GameObject per code, combining its meshes into one
 * mesh and adding box colliders. OptimizeBounds merges the per-cell collider boxes into larger
 * boxes before they become colliders. Pieces are tracked in chunkPieces so the next rebuild or
 * Clear can remove them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
[Serializable]
public class TileChunk : ScriptableObject
{

	/// <summary>
	/// GameObjects made by the last rebuild, one per tile code found; Clear destroys them and
	/// empties the list.
	/// </summary>
	public List<GameObject> chunkPieces = new List<GameObject>();

	/// <summary>
	/// Rebuilds this chunk from the cells with min inclusive and max exclusive on each axis, as
	/// Tilemap.RebuildChunks passes them. Codes 1 to 99 and 1000 and up are drawn here; empty,
	/// group and placed-object cells are skipped.
	/// </summary>
	public void RebuildRange(Tilemap tilemap, Vector3Int min, Vector3Int max)
	{
		Dictionary<int, TempChunkData> tempChunkData = new Dictionary<int, TempChunkData>();
		// Every cell collider is one full cell: tileWidth across x and z, levelHeight up y.
		Vector3 tileSize = new Vector3(tilemap.tileWidth, tilemap.levelHeight, tilemap.tileWidth);
		for (int i = min.x; i < max.x; i++)
			for (int j = min.y; j < max.y; j++)
				for (int k = min.z; k < max.z; k++)
				{
					int tileCode = tilemap.data[i, j, k];
					// Plain tile code: the type index is (code - 1) / 4, so code 10 (index 2,
					// rotation 1) reads index 2.
					if (tileCode < 100 && tileCode > 0)
					{
						int tileTypeIndex = tilemap.ToTileTypeIndex(tileCode, 0);
						TileType type = tilemap.tileSet.tileTypes[tileTypeIndex];
						SmartTile smartTile = null;
						// Exact type checks: a MatSwapTile draws with its base SmartTile's rules,
						// a SmartTile with its own; any other type, subclasses included, gets no
						// chunk mesh here.
						if (type.GetType() == typeof(MatSwapTile))
						{
							smartTile = ((MatSwapTile)type).baseTile;
						}
						else if (type.GetType() == typeof(SmartTile))
						{
							smartTile = (SmartTile)type;
						}
						if (smartTile != null)
						{
							Adjacencies neighbors = tilemap.GetAdjacencies(new Vector3Int(i, j, k));
							// Cell centre in world units; with tileWidth 4 and levelHeight 2, cell
							// (3,1,2) centres at (14, 3, 10).
							Vector3 worldPos = new Vector3(i * tilemap.tileWidth + tilemap.tileWidth / 2, j * tilemap.levelHeight + tilemap.levelHeight / 2, k * tilemap.tileWidth + tilemap.tileWidth / 2);
							TempChunkObject newObject = smartTile.GetObject(neighbors, worldPos);

							// Groups are keyed by the full tile code, so one type at different
							// rotations, or with different overrides, ends up in separate pieces.
							if (!tempChunkData.ContainsKey(tileCode))
							{
								TempChunkData newChunkData = new TempChunkData();
								newChunkData.tag = type.tag;
								// The layer mask comes from the first rule's renderer, so the
								// rules list must not be empty.
								newChunkData.layerMask = smartTile.rules[0].tileChunkData.rend.renderingLayerMask;
								// The collider grid spans the whole range, indexed relative to
								// min; cells without this code stay null.
								newChunkData.colliderBounds = new Bounds?[max.x - min.x, max.y - min.y, max.z - min.z];
								tempChunkData.Add(tileCode, newChunkData);
							}
							if (newObject != null)
							{
								// The swap tile's material replaces whatever the base rule
								// returned.
								if (type.GetType() == typeof(MatSwapTile))
								{
									newObject.mat = ((MatSwapTile)type).newMaterial;
								}
								// The group's material is the first non-null one returned; later
								// meshes are drawn with it whatever their own material.
								if (tempChunkData[tileCode].mat == null)
								{
									tempChunkData[tileCode].mat = newObject.mat;
								}
								// meshes, worldPos and rotations stay parallel: the same index
								// describes one cell.
								tempChunkData[tileCode].meshes.Add(newObject.mesh);
								tempChunkData[tileCode].worldPos.Add(worldPos);
								tempChunkData[tileCode].rotations.Add(newObject.rot);
							}
							// A collider box is recorded even when GetObject returned nothing, so
							// the cell stays solid without a visible mesh.
							tempChunkData[tileCode].colliderBounds[i - min.x, j - min.y, k - min.z] = new Bounds(worldPos, tileSize);
						}
					}
					else if (tileCode >= 1000)
					{
						// The low three digits of code minus 1000 give the override index: 4005
						// gives 5. The cast throws if that entry is not an OverrideTile.
						int overrideIndex = (tileCode - 1000) % 1000;

						OverrideTile type = (OverrideTile)tilemap.tileSet.tileTypes[overrideIndex];
						Adjacencies neighbors = tilemap.GetAdjacencies(new Vector3Int(i, j, k));
						Vector3 worldPos = new Vector3(i * tilemap.tileWidth + tilemap.tileWidth / 2, j * tilemap.levelHeight + tilemap.levelHeight / 2, k * tilemap.tileWidth + tilemap.tileWidth / 2);

						if (!tempChunkData.ContainsKey(tileCode))
						{
							TempChunkData newChunkData = new TempChunkData();
							newChunkData.tag = type.tag;
							newChunkData.layerMask = type.quad.rend.renderingLayerMask;
							newChunkData.colliderBounds = new Bounds?[max.x - min.x, max.y - min.y, max.z - min.z];
							tempChunkData.Add(tileCode, newChunkData);
						}

						// Unlike smart tiles, override tiles choose their mesh from the neighbour
						// mask alone, without the cell position.
						TempChunkObject newObject = type.GetObject(neighbors);
						if (newObject != null)
						{
							if (tempChunkData[tileCode].mat == null)
							{
								tempChunkData[tileCode].mat = newObject.mat;
							}
							tempChunkData[tileCode].meshes.Add(newObject.mesh);
							tempChunkData[tileCode].worldPos.Add(worldPos);
							tempChunkData[tileCode].rotations.Add(newObject.rot);
						}
						tempChunkData[tileCode].colliderBounds[i - min.x, j - min.y, k - min.z] = new Bounds(worldPos, tileSize);
					}
				}

		RebuildFromData(tempChunkData.Values.ToArray(), tilemap);
	}

	/// <summary>
	/// Greedily merges filled cells into boxes: from each remaining cell it grows a run along the
	/// first axis, then whole rows along the second, then whole slabs along the third, clearing
	/// every cell it takes, so the array it is given comes back empty. Example: a 3-by-1-by-2 block
	/// with tileWidth 4 and levelHeight 2 becomes one box 12 by 2 by 8.
	/// </summary>
	private List<Bounds> OptimizeBounds(Bounds?[,,] b)
	{
		List<Bounds> optimizedBounds = new List<Bounds>();

		for (int x = 0; x < b.GetLength(0); x++)
		{
			for (int y = 0; y < b.GetLength(1); y++)
			{
				for (int z = 0; z < b.GetLength(2); z++)
				{
					if (b[x, y, z].HasValue)
					{
						Bounds curBounds = b[x, y, z].Value;
						b[x, y, z] = null;
						Vector3Int added = Vector3Int.one;
						//Increase Width
						while (x + added.x < b.GetLength(0) && b[x + added.x, y, z].HasValue)
						{
							curBounds.Encapsulate(b[x + added.x, y, z].Value);
							b[x + added.x, y, z] = null;
							added.x++;
						}

						//Increase Length
						while (y + added.y < b.GetLength(1) && WholeRowNotNull(b, x, y + added.y, z, added.x))
						{
							// Encapsulating the row's first cell is enough: the box already spans
							// the row's full extent along the first axis.
							curBounds.Encapsulate(b[x, y + added.y, z].Value);
							for (int i = 0; i < added.x; i++)
							{
								b[x + i, y + added.y, z] = null;
							}
							added.y++;
						}

						//Increase Height
						while (z + added.z < b.GetLength(2) && WholeSquareNotNull(b, x, y, z + added.z, added.x, added.y))
						{
							curBounds.Encapsulate(b[x, y, z + added.z].Value);
							for (int i = 0; i < added.x; i++)
							{
								for (int j = 0; j < added.y; j++)
								{
									b[x + i, y + j, z + added.z] = null;
								}
							}
							added.z++;
						}

						optimizedBounds.Add(curBounds);
					}
				}
			}
		}

		return optimizedBounds;
	}

	/// <summary>
	/// True when width cells from x along the first axis are all filled; callers keep x + width
	/// within the array.
	/// </summary>
	private bool WholeRowNotNull(Bounds?[,,] b, int x, int y, int z, int width)
	{
		for (int i = 0; i < width; i++)
		{
			if (!b[x + i, y, z].HasValue) return false;
		}
		return true;
	}

	/// <summary>
	/// Checks height consecutive rows along the second axis, each width cells long.
	/// </summary>
	private bool WholeSquareNotNull(Bounds?[,,] b, int x, int y, int z, int width, int height)
	{
		for (int i = 0; i < height; i++)
		{
			if (!WholeRowNotNull(b, x, y + i, z, width)) return false;
		}
		return true;
	}

	/// <summary>
	/// Clear runs first, then each group gets one GameObject with a combined mesh and its merged
	/// box colliders.
	/// </summary>
	private void RebuildFromData(TempChunkData[] chunkData, Tilemap tilemap)
	{
		Clear();
		foreach (TempChunkData data in chunkData)
		{
			GameObject chunkPiece = new GameObject();
			chunkPiece.transform.SetParent(tilemap.mapContainer);

			chunkPiece.name = "MapChunk";
			// A null or empty tag leaves the new object's default tag.
			if (data.tag != null && data.tag != "")
			{
				chunkPiece.tag = data.tag;
			}
			MeshFilter mf = chunkPiece.AddComponent<MeshFilter>();
			MeshRenderer mr = chunkPiece.AddComponent<MeshRenderer>();
			mr.material = data.mat;
			mr.renderingLayerMask = data.layerMask;

			CombineInstance[] combine = new CombineInstance[data.meshes.Count];

			for (int i = 0; i < data.meshes.Count; i++)
			{
				combine[i].mesh = data.meshes[i];
				// Quarter turns about y: rot 1 gives -90 degrees, rot 2 gives -180.
				Quaternion rotation = Quaternion.Euler(Vector3.down * 90 * data.rotations[i]);
				// The mesh is rotated about its own origin first and then moved to the cell
				// centre; with the factors swapped it would swing around the map origin.
				Matrix4x4 transformMatrix = Matrix4x4.Translate(data.worldPos[i]) * Matrix4x4.Rotate(rotation);
				combine[i].transform = transformMatrix;
			}

			Mesh finishedMesh = new Mesh();
			// With default arguments CombineMeshes merges all instances into one submesh, applying
			// each instance's matrix.
			finishedMesh.CombineMeshes(combine);
			mf.sharedMesh = finishedMesh;

			chunkPieces.Add(chunkPiece);

			// OptimizeBounds consumes the group's collider grid; each merged box becomes one
			// BoxCollider on this piece.
			List<Bounds> chunkColliderBoundsOptimized = OptimizeBounds(data.colliderBounds);
			foreach (Bounds b in chunkColliderBoundsOptimized)
			{
				BoxCollider bc = chunkPiece.AddComponent<BoxCollider>();
				bc.center = b.center;
				bc.size = b.size;
			}
		}
	}

	/// <summary>
	/// Destroys every piece from the last rebuild together with its mesh, then empties the list;
	/// RebuildFromData calls it before building new pieces.
	/// </summary>
	public void Clear()
	{
		foreach (GameObject obj in chunkPieces)
		{
			// DestroyImmediate is used so this also works in edit mode. The merged mesh was made
			// for the piece, so it goes with it.
			if (obj != null) DestroyImmediate(obj.GetComponent<MeshFilter>().sharedMesh);
			DestroyImmediate(obj);
		}
		chunkPieces.Clear();
	}
}

/// <summary>
/// Per-tile-code accumulator filled by RebuildRange and turned into one chunk piece by
/// RebuildFromData.
/// </summary>
public class TempChunkData
{
	public Material mat;
	public uint layerMask;
	public List<Mesh> meshes = new List<Mesh>();
	public Bounds?[,,] colliderBounds;
	public List<int> rotations = new List<int>();
	public List<Vector3> worldPos = new List<Vector3>();
	public string tag;
}

/// <summary>
/// What a tile type returns for one cell: mesh, material, and rot in quarter turns about y.
/// </summary>
public class TempChunkObject
{
	public Mesh mesh;
	public Material mat;
	public int rot;
}
