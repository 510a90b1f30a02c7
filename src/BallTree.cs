/*
 * Stays kinematic until StartRolling, then pulls toward the player with acceleration proportional
 * to distance: 10 units away gives 50.
 */
using UnityEngine;

public class BallTree : MonoBehaviour
{
	public Rigidbody rb;

	public float chaseAcceleration = 5;

	public void StartRolling()
	{
		rb.isKinematic = false;
	}

	private void FixedUpdate()
	{
		if(!rb.isKinematic)
		{
			Vector3 accelDirection = PlayerController.instance.transform.position - transform.position;
			rb.AddForce(accelDirection * chaseAcceleration, ForceMode.Acceleration);
		}
	}
}
