/*
 * Builds an endless maze from a fixed set of slots: the current room sits in the middle slot and
 * its four neighbours sit in the compass slots. Leaving through one side teleports the player
 * teleportDistance the opposite way and tells the camera about the warp. The rooms are then laid
 * out again around the neighbour just entered, which now sits in the middle.
 */
using Unity.Cinemachine;
using UnityEngine;

public class LostWoodsChanger : MonoBehaviour
{
	public Transform RoomMiddlePos;
	public Transform RoomNorthPos;
	public Transform RoomEastPos;
	public Transform RoomSouthPos;
	public Transform RoomWestPos;
	public LostWoodsRoom currentRoom;
	public float teleportDistance = 16;

	private void Start()
	{
		LoadRoom(currentRoom);
	}

	public void GoNorth()
	{
		// The player walked into the north slot, so moving back returns them to the middle, where
		// the north room is about to be placed; with the default 16, z = 10 becomes z = -6.
		DoJump(Vector3.back);
		LoadRoom(currentRoom?.RoomNorth);
	}
	
	public void GoEast()
	{
		DoJump(Vector3.left);
		LoadRoom(currentRoom?.RoomEast);
	}
	
	public void GoSouth()
	{
		DoJump(Vector3.forward);
		LoadRoom(currentRoom?.RoomSouth);
	}
	
	public void GoWest()
	{
		DoJump(Vector3.right);
		LoadRoom(currentRoom?.RoomWest);
	}

	void DoJump(Vector3 jump)
	{
		CinemachineCamera cam = GameManager.instance.cineCam;
		// The rigidbody and the transform are both moved so they agree in the same frame.
		PlayerController.instance.rb.position += jump * teleportDistance;
		PlayerController.instance.transform.position = PlayerController.instance.rb.position;
		// Passing the same offset lets the camera jump with the player instead of panning across
		// the gap.
		cam.OnTargetObjectWarped(PlayerController.instance.transform, jump * teleportDistance);
	}
	
	void LoadRoom(LostWoodsRoom newRoom)
	{
		// The old set is switched off before the new one is switched on, so a room that belongs to
		// both ends up active.
		if (currentRoom != null)
		{
			currentRoom.gameObject.SetActive(false);
			if (currentRoom.RoomNorth != null)
			{
				currentRoom.RoomNorth.gameObject.SetActive(false);
			}
			if (currentRoom.RoomEast != null)
			{
				currentRoom.RoomEast.gameObject.SetActive(false);
			}
			if (currentRoom.RoomSouth != null)
			{
				currentRoom.RoomSouth.gameObject.SetActive(false);
			}
			if (currentRoom.RoomWest != null)
			{
				currentRoom.RoomWest.gameObject.SetActive(false);
			}
		}
		// A null room leaves every slot empty, and currentRoom becomes null.
		if (newRoom != null)
		{
			newRoom.transform.position = RoomMiddlePos.position;
			newRoom.gameObject.SetActive(true);
			if (newRoom.RoomNorth != null)
			{
				newRoom.RoomNorth.transform.position = RoomNorthPos.position;
				newRoom.RoomNorth.gameObject.SetActive(true);
			}
			if (newRoom.RoomEast != null)
			{
				newRoom.RoomEast.transform.position = RoomEastPos.position;
				newRoom.RoomEast.gameObject.SetActive(true);
			}
			if (newRoom.RoomSouth != null)
			{
				newRoom.RoomSouth.transform.position = RoomSouthPos.position;
				newRoom.RoomSouth.gameObject.SetActive(true);
			}
			if (newRoom.RoomWest != null)
			{
				newRoom.RoomWest.transform.position = RoomWestPos.position;
				newRoom.RoomWest.gameObject.SetActive(true);
			}
		}

		currentRoom = newRoom;
	}
}
