/*
 * Flies this object along the waypoints at a speed shaped by a curve over the fraction of the
 * whole path covered. While moving, it kills a living player it hits and plays feedbacks at the
 * contact point. After the last waypoint it stops, or with resetAfter returns to its start,
 * deactivates and raises onReset.
 */
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.Events;

public class WaypointFly : MonoBehaviour
{
    public Transform[] waypoints;
    public float maxSpeed;
    public AnimationCurve speedCurve;
    public MMF_Player feedbacks;
    public bool damage = true;
    public bool resetAfter;
    public UnityEvent onReset;
    bool moving = true;
    int nextWaypoint;
    float totalDist;
    float distTraveled;
    Vector3 startPos;
    private void Awake()
    {
        startPos = transform.position;
        // The path length runs from the start position through every waypoint in order, so at
        // least one waypoint must be set.
        totalDist = Vector3.Distance(transform.position, waypoints[0].position);
        for (int i = 0; i < waypoints.Length - 1; i++)
        {
            totalDist += Vector3.Distance(waypoints[i].position, waypoints[i + 1].position);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (!damage) return;
        PlayerController controller = collision.collider.GetComponent<PlayerController>();
        if (controller != null && !controller.dead && moving)
        {
            feedbacks.transform.SetParent(null);
            feedbacks.transform.position = collision.contacts[0].point;
            feedbacks.PlayFeedbacks();
            controller.Kill();
        }
    }

    private void FixedUpdate()
    {
        if (moving)
        {
            // The progress fraction feeds the curve; for example, 5 of 20 units traveled evaluates
            // the curve at 0.25.
            float currentSpeed = speedCurve.Evaluate(distTraveled / totalDist) * maxSpeed;
            Vector3 newPos = Vector3.MoveTowards(transform.position, waypoints[nextWaypoint].position, currentSpeed * Time.fixedDeltaTime);
            float dist = Vector3.Distance(newPos, transform.position);
            distTraveled += dist;

            // A step shorter than the full budget means the waypoint was reached, and the small
            // margin absorbs float error.
            if (dist < currentSpeed * Time.fixedDeltaTime - 0.001f)
            {
                nextWaypoint++;
                if (nextWaypoint >= waypoints.Length)
                {
                    moving = false;
                    if (resetAfter)
                    {
                        Restart();
                        return;
                    }
                }
                else
                {
                    // Spends the leftover step toward the next waypoint so the speed stays even
                    // across corners.
                    newPos = Vector3.MoveTowards(newPos, waypoints[nextWaypoint].position, currentSpeed * Time.fixedDeltaTime - dist);
                    float dist2 = Vector3.Distance(newPos, waypoints[nextWaypoint - 1].position);
                    distTraveled += dist2;
                }
            }

            transform.position = newPos;
        }
    }

    public void Restart()
    {
        transform.position = startPos;
        nextWaypoint = 0;
        distTraveled = 0;
        moving = true;
        gameObject.SetActive(false);
        onReset.Invoke();
    }
}
