/*
 * Runs a player's climb on a ladder. Starting a climb disables the trigger so it cannot be started
 * again mid-climb. On each frame the player's height is compared with the bottom and top markers,
 * either to end the climb or to run the dismount at the top.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Ladder : MonoBehaviour
{
	public Transform top;
	public Transform bottom;
	public InteractionTrigger trigger;

	public Vector3 topStandOffset = new Vector3(0, 1, 1);

	private bool climbing;

	public void StartClimbing()
	{
		climbing = true;
		PlayerController.instance.StartLaddering(this);
		trigger.enabled = false;
	} 
	
	public void StopClimbing()
	{
		climbing = false;
		PlayerController.instance.StopLaddering();
		trigger.enabled = true;
	}

	IEnumerator ReachTop()
	{
		// Cleared first so that Update does not start this coroutine again on the frames while the
		// player is still above the top marker.
		climbing = false;
		PlayerController.instance.anim.SetBool("onLadder", false);
		PlayerController.instance.transform.DOMove(transform.TransformPoint(top.localPosition + topStandOffset), 0.4f);
		// Input is blocked as the 0.4s move starts and freed at 0.25s, before the move ends.
		PlayerController.instance.blockers.Add(this);
		yield return new WaitForSeconds(0.25f);
		PlayerController.instance.blockers.Remove(this);
		StopClimbing();
	}

	void Update()
	{
		if (climbing)
		{
			if (PlayerController.instance.transform.position.y < bottom.position.y)
			{
				StopClimbing();
			}
			else if (PlayerController.instance.transform.position.y > top.position.y)
			{
				StartCoroutine(ReachTop());
			}
		}
	}
}
