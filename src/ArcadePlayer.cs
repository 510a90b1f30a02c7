/*
 * Moves a 2D sprite from the Move input every physics step and keeps it inside ±maxDist of its
 * parent's origin. While there is input it steps through walk frames, some of which play a
 * footstep. The first contact with a Tree-tagged trigger marks it dead and calls arcade.DoDeath
 * once.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class ArcadePlayer : MonoBehaviour
{
	public Arcade arcade;

	public AudioSource aud;

	public SpriteRenderer rend;

	public Vector2 maxDist = new Vector2(4, 3);
	public float moveSpeed = 1;

	[System.Serializable]
	public class WalkFrame
	{
		public Sprite sprite;
		public bool footstep;
		public float time = 0.2f;
	}

	public WalkFrame[] walkCycle;

	private float walkTimer;
	private int walkState;

	[System.NonSerialized] public bool dead;

	private void FixedUpdate()
	{
		Vector2 move = InputSystem.actions.FindAction("Move").ReadValue<Vector2>();
		Move(move);
	}

	public void Move(Vector3 move)
	{
		if(!dead)
		{
			if(move.magnitude > 0)
			{
				walkTimer += Time.fixedDeltaTime;
				if(walkTimer > walkCycle[walkState].time)
				{
					// Subtracting keeps the leftover time, so 0.25 s against a 0.2 s frame carries
					// 0.05 s into the next frame; walkCycle must not be empty.
					walkTimer -= walkCycle[walkState].time;
					walkState = (walkState + 1) % walkCycle.Length;
					rend.sprite = walkCycle[walkState].sprite;

					if(walkCycle[walkState].footstep)
					{
						aud.Play();
					}
				}
			}

			Vector3 localPos = transform.localPosition + move * moveSpeed * Time.fixedDeltaTime;

			// Rebuilding through Vector2 also resets z to 0.
			localPos = new Vector2(Mathf.Clamp(localPos.x, -maxDist.x, maxDist.x), Mathf.Clamp(localPos.y, -maxDist.y, maxDist.y));

			transform.localPosition = localPos;
		}
	}

	private void OnTriggerEnter2D(Collider2D collision)
	{
		if(!dead && collision.tag == "Tree")
		{
			dead = true;
			arcade.DoDeath();
		}
	}
}
