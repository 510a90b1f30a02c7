/*
 * Runs the finale. StartSequence freezes the player, turns them around and starts a wave, and
 * after that Update waits for the player's x to come within 3 of this object. It then stops the
 * audio, hides the player, shows the corpse, the end screen and a camera, and moves itself 4 units
 * along x. PlayEnding, ToAfterlife and StartFade go on to the ending animation and the fades.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Unity.Cinemachine;

public class EndSequence : MonoBehaviour
{
	public GameObject endScreen;

	public GameObject corpse;

	public CinemachineCamera cineCam;

	public Animation anim;

	public Selectable continueBtn;

	public AudioSource aud;

	private bool started;
	private bool hit;

	public void StartSequence()
	{
		gameObject.SetActive(true);
		StartCoroutine(DoSequence());
	}

	private IEnumerator DoSequence()
	{
		PlayerController.instance.enabled = false;
		PlayerController.instance.rb.linearVelocity = Vector3.zero;
		PlayerController.instance.anim.SetFloat("speed", 0);
		PlayerController.instance.transform.DORotate(new Vector3(0, 180, 0), 0.3f);

		yield return new WaitForSeconds(0.5f);
		PlayerController.instance.anim.CrossFade("wave_hand", 0.1f);

		started = true;
	}

	private void Update()
	{
		// The hit flag makes this run once, and the test is signed, so a player anywhere on the
		// negative-x side also triggers it.
		if(started && !hit && PlayerController.instance.transform.position.x - transform.position.x < 3)
		{
			GameManager.instance.musicSource.Stop();
			aud.Stop();
			endScreen.SetActive(true);
			continueBtn.Select();
			hit = true;
			PlayerController.instance.gameObject.SetActive(false);
			transform.Translate(Vector3.right * 4, Space.World);
			GetComponent<LinearFlyTree>().enabled = false;

			corpse.SetActive(true);
			cineCam.gameObject.SetActive(true);
		}
	}

	public void PlayEnding()
	{
		aud.Play();
		endScreen.SetActive(false);
		anim.Play();
	}

	public void ToAfterlife()
	{
		// Alpha snaps to fully opaque with no tween before NextLevel is called.
		GameManager.instance.fadeout.alpha = 1;
		GameManager.instance.NextLevel();
	}

	public void StartFade()
	{
		GameManager.instance.fadeout.DOFade(1, 3);
	}
}
