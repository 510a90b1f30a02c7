/*
 * Launches the rigidbody with startVelocity and, while the tree is live, kills a player it hits
 * and plays ground feedback once on its first hard non-player impact. It becomes started once its
 * speed exceeds deadThreshold. After at least minLiveTime it becomes permanently dead as soon as
 * its speed falls below that threshold. With freezeAfter set, it is made kinematic once it sinks
 * to freezeHeight.
 */
using UnityEngine;
using UnityEngine.Events;
using MoreMountains.Feedbacks;

public class RollingTree : MonoBehaviour
{
    public Rigidbody rb;
    public MMF_Player feedbacks;
    public MMF_Player groundFeedback;
    public Vector3 startVelocity;
	public float deadThreshold = 1.5f;
	public float minLiveTime = 1;
	public bool limitSpeedCheckToY = true;
	public UnityEvent onCollide;
	public bool freezeAfter = false;
    public float freezeHeight = 1;

    private bool started;
    private bool dead;
    private bool touchedGround;
    private float liveTime = 0;

    private void Awake()
    {
        rb.linearVelocity = startVelocity;
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (!dead)
        {
            // This check uses the full velocity and a fixed 1.5, independent of deadThreshold and
            // limitSpeedCheckToY.
            if (rb.linearVelocity.magnitude > 1.5f)
            {
                PlayerController chara = collision.collider.GetComponent<PlayerController>();
                if (chara != null)
                {
                    if (!chara.dead)
                    {
                        feedbacks.transform.SetParent(null);
                        feedbacks.transform.position = collision.contacts[0].point;
                        feedbacks.PlayFeedbacks();
                        chara.Kill();
                    }
                }
                else if (!touchedGround && groundFeedback != null)
                {
                    // Only an impact with relative speed above 3 counts, and touchedGround keeps
                    // it to a single play.
                    if (collision.relativeVelocity.magnitude > 3)
                    {
						onCollide.Invoke();
                        groundFeedback.transform.position = collision.contacts[0].point;
                        groundFeedback.PlayFeedbacks();
                        touchedGround = true;
                    }
                }
            }
        }
    }

    private void FixedUpdate()
    {
        // With the Y-only setting, a purely horizontal roll measures zero speed.
        float speed = (limitSpeedCheckToY ? Mathf.Abs(rb.linearVelocity.y) : rb.linearVelocity.magnitude);
        if (!started && speed > deadThreshold)
        {
            started = true;
        }
        if (started && !dead)
        {
            // With minLiveTime 1, the dead check is skipped for one second of physics steps after
            // starting, so a slow start cannot kill the tree at once.
            if (liveTime < minLiveTime)
            {
                liveTime += Time.fixedDeltaTime;
            }
            else
            {
                if (speed < deadThreshold)
                {
                    dead = true;
                }
            }
        }
        // The freeze check runs every step, whether or not the tree has started or died.
        if (freezeAfter && transform.position.y <= freezeHeight)
        {
            rb.isKinematic = true;
        }
    }
}
