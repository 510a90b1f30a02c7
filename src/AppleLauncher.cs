/*
 * Fires apples from around this object at a point aimHeight above the player, at a fixed speed
 * whatever the distance. The gap between launches is multiplied by timeReduction after each one,
 * and the barrage ends with one brick once the gap reaches brickTime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AppleLauncher : MonoBehaviour
{
	[SerializeField] private float timeBetweenLaunches = 0.5f;
	[SerializeField] private float launchSpeed = 20f;
	[SerializeField] private float aimHeight = 2.5f;
	[SerializeField] private float timeReduction = 0.95f;

	[SerializeField] private float brickTime = 0.05f;

	[SerializeField] private Rigidbody apple;
	[SerializeField] private Rigidbody brick;

	[SerializeField] private Vector3 maxRandomOffset;
	// Start is called before the first frame update
	void Start()
    {
		StartCoroutine(LaunchApples());
    }

	private IEnumerator LaunchApples()
	{
		while(true)
		{
			Vector3 randomOffset = new Vector3(Random.Range(-maxRandomOffset.x, maxRandomOffset.x),
				Random.Range(-maxRandomOffset.y, maxRandomOffset.y), Random.Range(-maxRandomOffset.z, maxRandomOffset.z));

			// With the defaults the gap is 0.5·0.95^k after k apples, and 0.95^45≈0.099 is the
			// first value at or below 0.1, so 45 apples fly before the brick; yield break then
			// ends the coroutine.
			if (timeBetweenLaunches <= brickTime)
			{
				Rigidbody brickInstance = Instantiate(brick, transform.position + randomOffset, Random.rotation);
				brickInstance.linearVelocity = ((PlayerController.instance.transform.position + Vector3.up * aimHeight) - brickInstance.transform.position).normalized * launchSpeed;
				yield break;
			}

			Rigidbody appleInstance = Instantiate(apple, transform.position + randomOffset, Random.rotation);
			appleInstance.linearVelocity = ((PlayerController.instance.transform.position + Vector3.up * aimHeight) - appleInstance.transform.position).normalized * launchSpeed;
			yield return new WaitForSeconds(timeBetweenLaunches);
			timeBetweenLaunches *= timeReduction;
		}
    }
}
