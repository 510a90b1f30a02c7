/*
 * Drives a rigidbody toward moveGoal while a live player is in the trigger, and back to its start
 * once the player has been out for cooldownTime seconds; in between it holds still. pushCollider
 * is on only while the player is in range. Update advances the cooldown timer, and FixedUpdate
 * resets it and picks the target.
 */
using UnityEngine;

public class PushTree : MonoBehaviour
{
    public Rigidbody rb;
    public Transform moveGoal;
    public Collider pushCollider;
    public float toSpeed = 17;
    public float returnSpeed = 8;
    public float cooldownTime = 1;

    private bool inRange;
    private Vector3 startPos;
    private float timer;

    private void Awake()
    {
        startPos = rb.transform.position;
    }

    private void OnTriggerEnter(Collider other)
    {
        PlayerController chara = other.GetComponent<PlayerController>();
        if (chara != null && !chara.dead)
        {
            inRange = true;
            pushCollider.enabled = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        PlayerController chara = other.GetComponent<PlayerController>();
        // A dead player leaving also ends the push.
        if (chara != null)
        {
            inRange = false;
            pushCollider.enabled = false;
        }
    }

    private void FixedUpdate()
    {
        Vector3 difference;
        bool backwards = false;
        if (inRange)
        {
            // Holding the timer at zero while the player is in range makes the cooldown count only
            // from when they leave.
            timer = 0;
            difference = moveGoal.position - rb.transform.position;
        }
        else if (timer >= cooldownTime)
        {
            difference = startPos - rb.transform.position;
            backwards = true;
        }
        else
        {
            difference = Vector3.zero;
        }

        // Within 0.2 units of the target the body is stopped; otherwise it moves at full speed,
        // for example 17 units per second toward the goal and 8 on the way back.
        if (difference.magnitude > 0.2)
        {
            rb.linearVelocity = difference.normalized * (backwards ? returnSpeed : toSpeed);
        }
        else
            rb.linearVelocity = Vector3.zero;
    }

    private void Update()
    {
        // The timer stops counting at cooldownTime instead of growing without limit.
        if (timer < cooldownTime) timer += Time.deltaTime;
    }
}
