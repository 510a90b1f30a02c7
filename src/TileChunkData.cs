/*
 * Component that holds references to a tile's mesh filter, renderer and colliders; chunk rebuilds
 * copy its renderer's layer mask.
 */
using UnityEngine;
public class TileChunkData : MonoBehaviour
{
	public MeshFilter meshFilter;
	public MeshRenderer rend;
	public BoxCollider[] col;
}
