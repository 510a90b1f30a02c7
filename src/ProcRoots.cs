/*
 * Grows a procedural root as a tube mesh, adding one node every iterationTime seconds from the
 * object's origin. Each step turns the heading sideways by a random amount, stops if the next
 * point leaves the bounds box or touches growthLayerMask, tilts downward while the ground is far
 * below, then rebuilds the mesh and the MeshCollider. After each step it may spawn a shorter,
 * thinner copy from subRootPrefab at an older node. In Kaizo mode the random state is reseeded
 * from seed before each draw, and each draw sets the next seed, so growth repeats the same way.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ProcRoots : MonoBehaviour
{
    public float iterationTime = 1;
    public float nodeDist = 0.2f;
    public int circleVerts = 8;
    public float radius = 0.1f;
    public float maxRadius = 0.2f;
    public float maxTurn = 10;
    public int maxIterations = 20;
    public float chanceOfSubRoot = 0.2f;
    public int seed = 100;
    public BoxCollider bounds;
    public ProcRoots subRootPrefab;
    public LayerMask growthLayerMask;
    private MeshFilter mf;
    /// <summary>
    /// Both growDir and nodes are in local space; they are converted with TransformPoint for
    /// physics queries.
    /// </summary>
    private Vector3 growDir = Vector3.forward;
    private List<Vector3> nodes = new List<Vector3>();
    private float fallAngleChange = 12;
    private float maxFall = 20;
    private float minFallHeight = 0.3f;
    /// <summary>
    /// The current downward tilt in degrees, kept between 0 and maxFall.
    /// </summary>
    private float fallAngle;
    
    private void Start()
    {
        mf = GetComponent<MeshFilter>();
        // The first node is the local origin.
        nodes.Add(Vector3.zero);
        StartCoroutine(SpreadRoots());
    }

    private IEnumerator SpreadRoots()
    {
        // The collider is added once and is given each rebuilt mesh.
        MeshCollider col = gameObject.AddComponent<MeshCollider>();
        for (int i = 0; i < maxIterations; i++)
        {
            TurnGrowthHorizontally();
            // A trial point along the turned heading, used only for the bounds and overlap tests;
            // the stored node uses the heading after the downward tilt.
            Vector3 nextNode = nodes[nodes.Count - 1] + growDir * nodeDist;
            Vector3 nextNodeW = transform.TransformPoint(nextNode);
            if ((bounds != null && !bounds.bounds.Contains(nextNodeW)) || Physics.CheckSphere(nextNodeW, 0.1f, growthLayerMask, QueryTriggerInteraction.Ignore))
            {
                // Fewer than 2 nodes means no segment was ever built, so the object is destroyed.
                if (nodes.Count < 2)
                {
                    //Remove entire thing, not enough space to grow at all
                    Destroy(gameObject);
                    break;
                }
                else
                {
                    //Limit size to environment & then stop
                    //No new node, end
                    break;
                }
            }
            // This is the height of the root's underside above ground found within 100 units; with
            // no hit it is float.MaxValue, which counts as a drop.
            float groundDist = Physics.Raycast(nextNodeW, -Vector3.up, out RaycastHit hit, 100, growthLayerMask, QueryTriggerInteraction.Ignore) ? nextNodeW.y - radius - hit.point.y : float.MaxValue;
            Vector3 newDir = TurnGrowthVertically(groundDist);
            Vector3 newNode = nodes[nodes.Count - 1] + newDir * nodeDist;
            nodes.Add(newNode);
            RebuildMesh();
            col.sharedMesh = mf.sharedMesh;
            yield return new WaitForSeconds(iterationTime);
            // Sub-roots branch from the third node from the end, at least two segments back from
            // the tip.
            if (nodes.Count > 3)
            {
                TryMakingSubroots(nodes[nodes.Count - 3], i);
            }
        }
    }

    void TryMakingSubroots(Vector3 pos, int iteration)
    {
        // Reseeding before the draw makes the outcome fixed for a given chain of seeds.
        if (PlayerData.activeFile.Kaizo)
        {
            Random.InitState(seed);
        }
        // Branching needs a passing random roll, a parent with more than 4 iterations, an
        // iteration at least 3 from the end, and a clear 0.5-unit sphere around the point.
        if (Random.value < chanceOfSubRoot && maxIterations > 4 && iteration < maxIterations - 3 && !Physics.CheckSphere(transform.TransformPoint(pos), 0.5f, growthLayerMask, QueryTriggerInteraction.Ignore))
        {
            int turnAmount = Random.Range(-45, 45);
            Quaternion rot = Quaternion.Euler(0, turnAmount, 0) * transform.rotation;
            ProcRoots subRoot = Instantiate(subRootPrefab, transform.TransformPoint(pos), rot);
            subRoot.bounds = bounds;
            // For example, a parent with maxIterations 20, radius 0.1 and maxRadius 0.2 makes a
            // child with 10 iterations, maxRadius 0.1 and radius 0.05.
            subRoot.maxIterations = (int)(maxIterations * 0.5f);
            subRoot.maxRadius = radius;
            subRoot.radius = radius * (radius / maxRadius);
        }
        // The next seed is drawn from the current state, and it is written even outside Kaizo
        // mode.
        seed = (int)(Random.value * 10000);
    }

    private Vector3 TurnGrowthVertically(float groundDist)
    {
        // A ground distance of zero or less means the root is at or below the surface, so the
        // heading stays flat and fallAngle is left unchanged.
        if (groundDist <= 0)
        {
            return growDir;
        }
        else if (groundDist > minFallHeight)
        {
            // With steps of 12 and a cap of 20, the tilt goes 12, then 20; close ground walks it
            // back down the same way.
            fallAngle = Mathf.Clamp(fallAngle + fallAngleChange, 0, maxFall);
        }
        else
        {
            fallAngle = Mathf.Clamp(fallAngle - fallAngleChange, 0, maxFall);
        }
        // The tilt rotates growDir about the X axis without storing the result, so it never builds
        // up in growDir.
        Vector3 fallDir = Quaternion.Euler(fallAngle, 0, 0) * growDir;
        return fallDir;
    }

    private void TurnGrowthHorizontally()
    {
        if (PlayerData.activeFile.Kaizo)
        {
            Random.InitState(seed);
        }
        float turnAmount = Random.Range(-maxTurn, maxTurn);
        // Sideways turns are stored in growDir, so the heading drifts from step to step.
        growDir = Quaternion.Euler(0, turnAmount, 0) * growDir;
        seed = (int)(Random.value * 10000);
    }

    private void RebuildMesh()
    {
        Mesh m = new Mesh();
        // A ring of circleVerts vertices for each node but the last, plus one tip vertex at the
        // last node.
        Vector3[] v = new Vector3[circleVerts * (nodes.Count - 1) + 1];
        for (int i = 0; i < nodes.Count - 1; i++)
        {
            // The radius tapers from near maxRadius at the base toward radius at the tip; with 5
            // nodes, ring 0 uses t 0.8 and ring 3 uses t 0.2.
            float r = Mathf.Lerp(radius, maxRadius, (nodes.Count - i - 1) / (float)nodes.Count);
            for (int j = 0; j < circleVerts; j++)
            {
                Vector3 fwd = (nodes[i + 1] - nodes[i]).normalized;
                // The ring's reference direction is crosswise to both the segment and the object's
                // up axis.
                Vector3 perpendicular = Vector3.Cross(fwd, transform.up).normalized;
                float angle = 360f / circleVerts * j;
                Vector3 vert = nodes[i] + Quaternion.AngleAxis(angle, fwd) * perpendicular * r;
                v[i * circleVerts + j] = vert;
            }
        }
        // A single tip vertex closes the tube to a point.
        v[v.Length - 1] = nodes[nodes.Count - 1];
        m.vertices = v;
        // Six indices per quad between neighbouring rings, plus a fan of three-index triangles to
        // the tip; 8 vertices per ring and 5 nodes give 8*3*6 + 24 = 168.
        int[] tris = new int[circleVerts * (nodes.Count - 2) * 6 + circleVerts * 3];
        for (int i = 0; i < nodes.Count - 2; i++)
        {
            for (int j = 0; j < circleVerts; j++)
            {

                int i0 = i * circleVerts + j;
                // The modulo wraps the last vertex of a ring back to the first, which closes the
                // tube.
                int i1 = i * circleVerts + (j + 1) % circleVerts;
                int i2 = (i + 1) * circleVerts + j;
                int i3 = (i + 1) * circleVerts + (j + 1) % circleVerts;
                //must face clockwise when viewed from outside
                int index = (i * circleVerts + j) * 6;
                tris[index] = i0;
                tris[index + 1] = i1;
                tris[index + 2] = i2;
                tris[index + 3] = i3;
                tris[index + 4] = i2;
                tris[index + 5] = i1;
            }
        }
        for (int i = 0; i < circleVerts; i++)
        {
            int i0 = (nodes.Count - 2) * circleVerts + i;
            int i3 = (nodes.Count - 2) * circleVerts + ((i + 1) % circleVerts);
            int i1 = v.Length - 1;
            //must face clockwise when viewed from outside
            int index = (nodes.Count - 2) * circleVerts * 6 + i * 3;
            tris[index] = i0;
            tris[index + 1] = i3;
            tris[index + 2] = i1;
        }
        m.triangles = tris;
        Vector2[] uv = new Vector2[v.Length];
        for (int i = 0; i < uv.Length; i++)
        {
            // Every UV is the centre point, so the texture is sampled at one spot.
            uv[i] = new(0.5f, 0.5f);
        }
        m.uv = uv;
        m.RecalculateNormals();
        m.RecalculateBounds();
        m.RecalculateTangents();
        // The mesh of the previous step is released before the new one takes its place.
        Destroy(mf.mesh);
        mf.mesh = m;
    }
}
