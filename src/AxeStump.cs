/*
 * On the first trigger entry by the player, sets the animator's activated flag, then fires a swing
 * every timeBetweenAttacks seconds with no end, the first swing coming after one full wait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AxeStump : MonoBehaviour
{
	public Animator anim;

	public float timeBetweenAttacks = 2;

	private bool activated;

	private void OnTriggerEnter(Collider col)
	{
		if(!activated && col.GetComponent<PlayerController>() != null)
		{
			activated = true;
			anim.SetBool("activated", true);
			StartCoroutine(DoAttacks());
		}
	}

	private IEnumerator DoAttacks()
	{
		while(true)
		{
			yield return new WaitForSeconds(timeBetweenAttacks);
			anim.SetTrigger("swing");
		}
	}
}
