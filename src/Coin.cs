/*
 * A collectible keyed by coinId in the active save file. A coin already saved removes itself at
 * start. Collecting one records it and counts it once, plays a sound, lifts it along a curve, and
 * then destroys its whole root object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Coin : MonoBehaviour
{
	[SerializeField] private string coinId;
	[SerializeField] private AudioSource aud;

	[SerializeField] private AnimationCurve heightCurve;
	[SerializeField] private float maxHeight = 30;
	[SerializeField] private float ascendTime = 2;

	private bool collected;

	// Start is called before the first frame update
	void Start()
    {
		if(PlayerData.activeFile.coinsCollected.Contains(coinId))
		{
			Destroy(gameObject);
		}
    }

	public void Collect()
	{
		if(!collected)
		{
			collected = true;
			StartCoroutine(DoCollect());
		}
	}

	private IEnumerator DoCollect()
	{
		if(!PlayerData.activeFile.coinsCollected.Contains(coinId))
		{
			PlayerData.activeFile.coinsCollected.Add(coinId);
			PlayerData.activeFile.coinCount++;
		}
		aud.Play();

		float startHeight = transform.position.y;

		// The curve is sampled from 0 to 1 over ascendTime, so a value of 0.5 puts the coin 15
		// units above its start when maxHeight is 30.
		for(float t = 0; t < ascendTime; t += Time.deltaTime)
		{
			transform.position = new Vector3(transform.position.x, startHeight + heightCurve.Evaluate(t / ascendTime) * maxHeight, transform.position.z);
			yield return null;
		}
		Destroy(transform.root.gameObject);
	}
}
