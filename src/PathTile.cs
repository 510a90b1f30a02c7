/*
 * Builds one mesh object with box colliders for a path through grid points. GetObjects walks each
 * segment between consecutive points cell by cell, repeats the whole path once per height layer,
 * and picks a start, straight, corner, invertCorner or end piece for each cell, turned to the
 * segment direction from GetRot. ExtractSubmesh copies each piece's submeshes, which are grouped
 * by material and merged into one mesh with one submesh per material. The pieces' collider boxes
 * are merged by two BoundsPass runs in MakeColliders and added as BoxColliders.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "PathTile", menuName = "3D Tile/Path Tile", order = 3)]
public class PathTile : TileType {
    public bool canBuildUpward;

    /// <summary>
    /// GetObjects uses this tile's pieces for every layer above the first; when it is null, this
    /// tile's own pieces are reused there.
    /// </summary>
    public PathTile upwardPaths;

    /// <summary>
    /// Piece for the first cell of each layer. Any of the five pieces may be null, and a null piece
    /// leaves its cells with no mesh, colliders or entry in the returned cell list.
    /// </summary>
    public TileChunkData start;
    public TileChunkData straight;
    public TileChunkData corner;
    public TileChunkData invertCorner;
    public TileChunkData end;

    /// <summary>
    /// Turns the step from startPt to endPt into quarter turns about Y: 0 for +x, 1 for -z, 2 for
    /// -x, and 3 for everything else, including +z and equal points. The x increase is tested
    /// first, so (0,0,0) to (2,0,-2) gives 0, while (0,0,0) to (0,0,4) falls through to 3.
    /// </summary>
    private int GetRot(Vector3Int startPt, Vector3Int endPt) {
        int rot = 0;

        if (endPt.x > startPt.x) {
            //right
            rot = 0;

        }
        else if (endPt.z < startPt.z) {
            //down
            rot = 1;
        }
        else if (endPt.x < startPt.x) {
            //left
            rot = 2;
        }
        else {
            //up
            rot = 3;
        }

        return rot;
    }

    /// <summary>
    /// Returns the new object under tilemap.mapContainer and the cells that received a piece. For
    /// pts (0,0,0),(3,0,0), cell 0 gets start, cells 1 and 2 get straight and cell 3 gets end, so
    /// four cells are returned for each layer.
    /// </summary>
    public (GameObject pathObj, List<Vector3Int> curvePts) GetObjects(Vector3Int[] pts, Tilemap tilemap, int height = 1) {
        List<Vector3Int> curvePts = new List<Vector3Int>();

        // -1 means no segment has been placed yet in the current layer, which selects the start
        // piece.
        int prevRot = -1;

        List<Bounds?> bounds = new List<Bounds?>();

        GameObject pathObj = new GameObject();
        pathObj.transform.SetParent(tilemap.mapContainer);
        pathObj.name = "ObjectGroup";
        var meshFilter = pathObj.AddComponent<MeshFilter>();
        var meshRenderer = pathObj.AddComponent<MeshRenderer>();

        Dictionary<Material, List<CombineInstance>> combineDic = new Dictionary<Material, List<CombineInstance>>();

        List<Material> mats;
        List<CombineInstance> combines;

        for (int h = 0; h < height; h++) {
            PathTile layerTile = h == 0 ? this : upwardPaths != null ? upwardPaths : this;

            // Segment i covers pts[i] and the cells after it up to but not including pts[i+1].
            // That point is placed by segment i+1 with its own turn piece, unless it is the path's
            // last point.
            for (int i = 0; i < pts.Length - 1; i++) {
                int curRot = GetRot(pts[i], pts[i + 1]);

                //First half of curve
                TileChunkData piece;
                // With prevRot 0, curRot 3 gives (3+1)%4 = 0 = prevRot, so corner. curRot 1 gives
                // (0+1)%4 = 1 = curRot, so invertCorner. curRot 0, or a reversal to 2, passes
                // neither test and gets straight.
                if (prevRot == -1) {
                    piece = layerTile.start;
                }
                else if (((curRot + 1) % 4) == prevRot) {
                    piece = layerTile.corner;
                }
                else if (((prevRot + 1) % 4) == curRot) {
                    piece = layerTile.invertCorner;
                }
                else {
                    piece = layerTile.straight;

                }

                // The rotation applies before the translation, so the piece turns about its own
                // origin and then moves to the center of cell pts[i], raised h levels.
                var mtrx = Matrix4x4.Translate(new Vector3(pts[i].x * tilemap.tileWidth + tilemap.tileWidth / 2, (pts[i].y + h) * tilemap.levelHeight + tilemap.levelHeight / 2, pts[i].z * tilemap.tileWidth + tilemap.tileWidth / 2)) * Matrix4x4.Rotate(Quaternion.Euler(Vector3.up * 90 * curRot));

                //Add pic to combine
                if (piece != null) {
                    // Cells are recorded without the layer offset h, so with height above 1 the
                    // same cells are added once per layer.
                    curvePts.Add(pts[i]);

                    //Distribute mats and prep mesh for combining
                    for (int j = 0; j < piece.meshFilter.sharedMesh.subMeshCount; j++) {
                        // Submesh j is drawn with material j, so the renderer needs at least as
                        // many shared materials as the mesh has submeshes.
                        var mat = piece.rend.sharedMaterials[j];
                        var combine = new CombineInstance();
                        combine.mesh = ExtractSubmesh(piece.meshFilter.sharedMesh, j);
                        combine.transform = mtrx;

                        if (!combineDic.ContainsKey(mat)) {
                            combineDic.Add(mat, new List<CombineInstance>());
                        }

                        combineDic[mat].Add(combine);
                    }

                    foreach (var col in piece.col) {
                        // Each collider box is reduced to two opposite corners, taken through the
                        // collider's own transform and then through mtrx. The bounds of those two
                        // points become one collider box.
                        Bounds bounds1 = GeometryUtility.CalculateBounds(new Vector3[] {
                            col.transform.TransformPoint(col.center + col.size / 2),
                            col.transform.TransformPoint(col.center - col.size / 2)
                        }, mtrx);

                        bounds.Add(bounds1);
                    }
                }

                //Feed through combine pipeline
                var p1 = pts[i];
                // The direction tests compare the segment's endpoints, not p1, so every pass takes
                // the same one-cell step, and an x change is chosen before a z change.
                while (p1 != pts[i + 1]) {
                    if (pts[i + 1].x > pts[i].x) {
                        p1.x++;
                    }
                    else if (pts[i + 1].z < pts[i].z) {
                        p1.z--;
                    }
                    else if (pts[i + 1].x < pts[i].x) {
                        p1.x--;
                    }
                    else if (pts[i + 1].z > pts[i].z) {
                        p1.z++;
                    }

                    // On the final segment the last point takes the end piece, and p1 then equals
                    // pts[i+1], so the while test stops right after that piece is added.
                    if (p1 == pts[pts.Length - 1]) {
                        piece = layerTile.end;

                    }
                    else if (p1 == pts[i + 1]) {
                        break;
                    }
                    else {
                        piece = layerTile.straight;

                    }
                    // p1 has already moved, so a null piece skips only this cell.
                    if (piece == null) {
                        continue;
                    }

                    curvePts.Add(p1);
                    mtrx = Matrix4x4.Translate(new Vector3(p1.x * tilemap.tileWidth + tilemap.tileWidth / 2, (p1.y + h) * tilemap.levelHeight + tilemap.levelHeight / 2, p1.z * tilemap.tileWidth + tilemap.tileWidth / 2)) * Matrix4x4.Rotate(Quaternion.Euler(Vector3.up * 90 * curRot));

                    //Feed through combine pipeline
                    for (int j = 0; j < piece.meshFilter.sharedMesh.subMeshCount; j++) {
                        var mat = piece.rend.sharedMaterials[j];
                        var combine = new CombineInstance();
                        combine.mesh = ExtractSubmesh(piece.meshFilter.sharedMesh, j);
                        combine.transform = mtrx;

                        if (!combineDic.ContainsKey(mat)) {
                            combineDic.Add(mat, new List<CombineInstance>());
                        }

                        combineDic[mat].Add(combine);
                    }

                    foreach (var col in piece.col) {
                        Bounds bounds1 = GeometryUtility.CalculateBounds(new Vector3[] {
                            col.transform.TransformPoint(col.center + col.size / 2),
                            col.transform.TransformPoint(col.center - col.size / 2)
                        }, mtrx);

                        bounds.Add(bounds1);
                    }
                }

                prevRot = curRot;
            }
            // Resets so the next layer begins again with its start piece.
            prevRot = -1;
        }
        mats = new List<Material>();
        combines = new List<CombineInstance>();

        // mergeSubMeshes true bakes each piece's matrix into the vertices and leaves one submesh
        // per material, so these meshes enter the final combine with an identity matrix.
        foreach (var item in combineDic) {
            Mesh m = new Mesh();
            m.CombineMeshes(item.Value.ToArray(), true);
            CombineInstance c = new CombineInstance();
            c.mesh = m;
            c.transform = Matrix4x4.identity;
            combines.Add(c);
            mats.Add(item.Key);
        }

        // mats and combines are filled in the same dictionary pass, so mats[k] lines up with
        // submesh k of endMesh.
        meshRenderer.sharedMaterials = mats.ToArray();

        var endMesh = new Mesh();
        endMesh.CombineMeshes(combines.ToArray(), false);
        meshFilter.mesh = endMesh;
        // The per-piece and per-material meshes were only steps toward endMesh.
        foreach (var list in combineDic.Values) foreach (var c in list) DestroyImmediate(c.mesh);
        foreach (var c in combines) DestroyImmediate(c.mesh);

        MakeColliders(pathObj, bounds);

        return (pathObj, curvePts);
    }

    /// <summary>
    /// Copies one submesh into a standalone mesh with vertices, normals, tangents and the first UV
    /// set, un-indexed. For indices [0,1,2, 2,1,3] the result has six vertices with indices 0 to 5,
    /// and shared vertices are duplicated.
    /// </summary>
    public Mesh ExtractSubmesh(Mesh m, int meshIndex) {
        var vertices = m.vertices;
        var normals = m.normals;
        var tangents = m.tangents;

        var newVerts = new List<Vector3>();
        var newNorms = new List<Vector3>();
        var newTangents = new List<Vector4>();
        var newIndecies = new List<int>();

        var indecies = m.GetTriangles(meshIndex);

        var uvs = new List<Vector2>();


        for (int i = 0; i < indecies.Length; i += 3) {
            int ind1 = indecies[i];
            int ind2 = indecies[i + 1];
            int ind3 = indecies[i + 2];

            //Adding new set
            newVerts.Add(vertices[ind1]);
            newVerts.Add(vertices[ind2]);
            newVerts.Add(vertices[ind3]);

            //Add normals
            newNorms.Add(normals[ind1]);
            newNorms.Add(normals[ind2]);
            newNorms.Add(normals[ind3]);

            //Add indecies
            newIndecies.Add(newIndecies.Count);
            // Each new index is the running count, so triangle t uses vertices 3t, 3t+1 and 3t+2.
            newIndecies.Add(newIndecies.Count);
            newIndecies.Add(newIndecies.Count);

            // Normals, tangents and UVs are read at the source index, so the source mesh needs
            // each of them for every vertex.
            newTangents.Add(tangents[ind1]);
            newTangents.Add(tangents[ind2]);
            newTangents.Add(tangents[ind3]);

            uvs.Add(m.uv[ind1]);
            uvs.Add(m.uv[ind2]);
            uvs.Add(m.uv[ind3]);
        }

        Mesh final = new Mesh();
        final.indexFormat = newVerts.Count > 65536 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16;
        final.SetVertices(newVerts);
        final.SetNormals(newNorms);
        final.SetTriangles(newIndecies, 0, true);
        final.SetTangents(newTangents);
        final.SetUVs(0, uvs);
        return final;
    }

    /// <summary>
    /// Merges box pairs whose extents agree within eps on two axes and whose faces touch on the
    /// third. A box absorbed into box i is set to null in the caller's list, so it is neither
    /// emitted nor merged again, and the returned list holds no nulls.
    /// </summary>
    List<Bounds?> BoundsPass(List<Bounds?> bounds) {
        float eps = 0.05f;

        List<Bounds?> newBounds = new List<Bounds?>();

        //Get extents
        for (int i = 0; i < bounds.Count; i++) {
            if (bounds[i] == null) continue;
            var bnds = (Bounds)bounds[i];

            // bnds grows with each merge, so later candidates are compared against the enlarged
            // box.
            for (int j = i + 1; j < bounds.Count; j++) {
                if (bounds[j] == null) continue;

                var widthMatch = Mathf.Abs(bnds.max.x - ((Bounds)bounds[j]).max.x) < eps;
                var widthMatchB = Mathf.Abs(bnds.min.x - ((Bounds)bounds[j]).min.x) < eps;

                var heightMatch = Mathf.Abs(bnds.max.y - ((Bounds)bounds[j]).max.y) < eps;
                var heightMatchB = Mathf.Abs(bnds.min.y - ((Bounds)bounds[j]).min.y) < eps;

                var depthMatch = Mathf.Abs(bnds.max.z - ((Bounds)bounds[j]).max.z) < eps;
                var depthMatchB = Mathf.Abs(bnds.min.z - ((Bounds)bounds[j]).min.z) < eps;

                // These test whether the two boxes touch on the x, y or z axis.
                var widthConnect = (Mathf.Abs(bnds.max.x - ((Bounds)bounds[j]).min.x) < eps) || (Mathf.Abs(bnds.min.x - ((Bounds)bounds[j]).max.x) < eps);
                var heightConnect = (Mathf.Abs(bnds.max.y - ((Bounds)bounds[j]).min.y) < eps) || (Mathf.Abs(bnds.min.y - ((Bounds)bounds[j]).max.y) < eps);
                var depthConnect = (Mathf.Abs(bnds.max.z - ((Bounds)bounds[j]).min.z) < eps) || (Mathf.Abs(bnds.min.z - ((Bounds)bounds[j]).max.z) < eps);

                // Boxes x 0..1 and x 1..2 with equal y and z extents pass the height and depth
                // tests and touch on x, so they merge into x 0..2. Overlapping boxes with no
                // touching face stay apart.
                if ((widthMatch && widthMatchB && heightMatch && heightMatchB && depthConnect) ||
                    (heightMatch && heightMatchB && depthMatch && depthMatchB && widthConnect) ||
                    (widthMatch && widthMatchB && depthMatch && depthMatchB && heightConnect)) {
                    bnds.Encapsulate((Bounds)bounds[j]);
                    bounds[j] = null;

                }
            }

            newBounds.Add(bnds);
        }



        return newBounds;
    }

    /// <summary>
    /// The second pass lets a box emitted early in the first pass absorb a later box that became
    /// adjacent only after it grew.
    /// </summary>
    void MakeColliders(GameObject ob, List<Bounds?> bounds) {
        var pass1 = BoundsPass(bounds);
        var pass2 = BoundsPass(pass1);
        foreach (var bnd in pass2) {
            if (bnd == null) continue;
            // Each surviving box becomes one BoxCollider on ob, with its center and size taken
            // from the bounds.
            var box = ob.AddComponent<BoxCollider>();
            box.center = ((Bounds)bnd).center;
            box.size = ((Bounds)bnd).size;
        }
    }
}
