/*
 * Drives an arcade enemy that stays hidden until Activate puts it back at its recorded start and
 * starts a coroutine that switches between chasing and wandering at random intervals. Each physics
 * step sums a push away from every overlapping tree with either a pull toward the player or the
 * wander direction, then clamps the result to the player's box. OnDisable stops that coroutine, so
 * each activation must start it again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ArcadeTree : MonoBehaviour
{
	public ArcadePlayer target;
	public Arcade arcade;

	public float chaseSpeed = 5;
	public float wanderSpeed = 0.5f;
	public float avoidSpeed = 2;

	public float minStateTime = 1;
	public float maxStateTime = 4;

	private List<ArcadeTree> treesInRange = new List<ArcadeTree>();

	private Vector3 wanderDir = Vector3.up;

	private Vector3 startPos;

	private bool chasing;

	private void Start()
	{
		startPos = transform.position;
		gameObject.SetActive(false);
	}

	private void OnDisable()
	{
		StopAllCoroutines();
	}

	private void FixedUpdate()
	{
		// Once the player is inactive or the arcade has stopped, the component disables itself and
		// FixedUpdate no longer runs from the next step.
		if(!target.gameObject.activeInHierarchy || arcade.stopped)
		{
			enabled = false;
		}
		Vector3 velocity = Vector3.zero;

		foreach(ArcadeTree tree in treesInRange)
		{
			// Pushes add up per neighbour, so two trees on the same side give twice avoidSpeed.
			Vector3 avoidDir = (transform.localPosition - tree.transform.localPosition).normalized;
			velocity += avoidDir * avoidSpeed;
		}

		if(chasing)
		{
			Vector3 chaseDir = (target.transform.localPosition - transform.localPosition).normalized;
			velocity += chaseDir * chaseSpeed;
		}
		else
		{
			velocity += wanderDir * wanderSpeed;
		}

		Vector3 newPos = transform.localPosition + velocity * Time.fixedDeltaTime;

		newPos = new Vector3(Mathf.Clamp(newPos.x, -target.maxDist.x, target.maxDist.x), Mathf.Clamp(newPos.y, -target.maxDist.y, target.maxDist.y), 0);

		transform.localPosition = newPos;
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		ArcadeTree cachedTree = collision.gameObject.GetComponent<ArcadeTree>();
		if(cachedTree != null && !treesInRange.Contains(cachedTree))
		{
			treesInRange.Add(cachedTree);
		}
	}

	private void OnTriggerExit2D(Collider2D collision)
	{
		ArcadeTree cachedTree = collision.gameObject.GetComponent<ArcadeTree>();
		if(cachedTree != null && treesInRange.Contains(cachedTree))
		{
			treesInRange.Remove(cachedTree);
		}
	}

	public void Activate()
	{
		transform.position = startPos;
		enabled = true;
		gameObject.SetActive(true);
		StartCoroutine(CycleStates());
	}

	private IEnumerator CycleStates()
	{
		// The flip at the top of the loop follows at once, so the first phase is chase or wander
		// with equal odds.
		chasing = Random.value > 0.5f;
		while(true)
		{
			chasing = !chasing;
			if(!chasing)
			{
				wanderDir = Random.insideUnitCircle.normalized;
			}
			float waitTime = Random.Range(minStateTime, maxStateTime);
			yield return new WaitForSeconds(waitTime);
		}
	}
}
