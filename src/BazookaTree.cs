/*
 * When the player enters the trigger and no shot is running, tweens the bazooka out to revealPos
 * while aiming it, fires it, then tweens it back to its starting position and scale. onCooldown
 * spans the whole cycle, about 2×revealTime plus afterShootTime, which is 1.8 s with the defaults.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using BigRookGames.Weapons;

public class BazookaTree : MonoBehaviour
{
	public float revealTime = 0.4f;
	public float afterShootTime = 1;

	public Transform revealPos;
	public GunfireController bazooka;

	private bool onCooldown;

	private Vector3 startPos;
	private Vector3 startScale;

	private void Start()
	{
		startPos = bazooka.transform.position;
		startScale = bazooka.transform.localScale;
	}

	private void OnTriggerEnter(Collider other)
	{
		if(other.GetComponent<PlayerController>() != null && !onCooldown)
		{
			StartCoroutine(Shoot());
		}
	}

	private IEnumerator Shoot()
	{
		onCooldown = true;
		bazooka.transform.DOScale(revealPos.localScale, revealTime);
		bazooka.transform.DOMove(revealPos.position, revealTime);
		for (float t = 0; t < revealTime; t += Time.deltaTime)
		{
			// Aims each frame at the point one unit up in the player's local space while the
			// position tween runs.
			bazooka.transform.LookAt(PlayerController.instance.transform.TransformPoint(Vector3.up));
			yield return null;
		}
		bazooka.FireWeapon();

		yield return new WaitForSeconds(afterShootTime);

		bazooka.transform.DOScale(startScale, revealTime);
		bazooka.transform.DOMove(startPos, revealTime);
		yield return new WaitForSeconds(revealTime);

		onCooldown = false;
	}
}
