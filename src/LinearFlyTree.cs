/*
 * Moves the object at constant speed from its start position by totalChange, and kills a live
 * player it hits on the way.
 */
using MoreMountains.Feedbacks;
using UnityEngine;

public class LinearFlyTree : MonoBehaviour
{
    public Vector3 totalChange;
    public MMF_Player feedbacks;
	public float speed = 6f;

	private Vector3 startPos;
	private bool moving = true;

	private void Awake()
	{
        startPos = transform.position;
    }

	private void OnCollisionEnter(Collision collision)
	{
		PlayerController player = collision.collider.GetComponent<PlayerController>();
		if (player != null && !player.dead && moving)
		{
			// Unparenting the feedbacks keeps them at the contact point instead of travelling with
			// the tree.
			feedbacks.transform.SetParent(null);
			feedbacks.transform.position = collision.contacts[0].point;
			feedbacks.PlayFeedbacks();
			player.Kill();
		}
	}

	private void FixedUpdate()
	{
		if (moving)
		{
			transform.position = Vector3.MoveTowards(transform.position, startPos + totalChange, speed * Time.fixedDeltaTime);
			// The exact comparison holds because MoveTowards returns the target itself once it is
			// within one step; after that, hits no longer kill.
			if (transform.position == startPos + totalChange)
			{
				moving = false;
			}
		}
    }
}
