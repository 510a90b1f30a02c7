/*
 * Neighbour links for one room; a null link leaves that slot empty.
 */
using UnityEngine;

public class LostWoodsRoom : MonoBehaviour
{
	public LostWoodsRoom RoomNorth;
	public LostWoodsRoom RoomEast;
	public LostWoodsRoom RoomSouth;
	public LostWoodsRoom RoomWest;
}
