/*
 * Moves the object in two modes gated on the player, and does nothing unless the player is alive
 * and within one unit of followStart in z. StartFollowing arms it in Hiding. From then on it
 * follows while the player's forward x is zero or more and hides while it is negative, firing
 * OnFollow or OnHide on each switch. Following speeds up along a curve, closing the z gap to
 * followStart before moving along +x up to followEnd. Hiding moves toward a hide spot ahead of it
 * in x.
 */
using UnityEngine;
using UnityEngine.Events;

public class SneakTree : MonoBehaviour
{
    public enum FollowState { Inactive, Following, Hiding }
    [SerializeField] private AnimationCurve speedCurve;
    [SerializeField] private float maxSpeed = 10;
    [SerializeField] private float timeToMaxSpeed = 3;
    [SerializeField] private float hideSpeed = 20;
    [SerializeField] private Transform[] hideSpots;
    [SerializeField] private float hideSpotForgiveness = 0.2f;
    [SerializeField] private Transform followStart;
    [SerializeField] private Transform followEnd;
    [SerializeField] private UnityEvent OnHide;
    [SerializeField] private UnityEvent OnFollow;

    /// <summary>
    /// The default is Inactive, and only StartFollowing leaves that state.
    /// </summary>
    private FollowState state;
    private float followTimer;

    public void StartFollowing()
    {
        state = FollowState.Hiding;
    }

    private void Update()
    {
        if (PlayerController.instance.dead || PlayerController.instance.transform.position.z > followStart.position.z + 1 ||
            PlayerController.instance.transform.position.z < followStart.position.z - 1)
            return;
        if (state == FollowState.Hiding && PlayerController.instance.transform.forward.x >= 0)
        {
            state = FollowState.Following;
            // The timer restarts on every switch to following, so the speed curve starts from zero
            // after each hide.
            followTimer = 0;
            OnFollow.Invoke();
        }
        else if (state == FollowState.Following && PlayerController.instance.transform.forward.x < 0)
        {
            state = FollowState.Hiding;
            OnHide.Invoke();
        }

        if (state == FollowState.Following && transform.position.x < followEnd.position.x)
        {
            // speed is this frame's distance budget: with maxSpeed 10 and the curve at 0.5, the
            // tree moves about 5 units per second.
            float speed = speedCurve.Evaluate(followTimer / timeToMaxSpeed) * maxSpeed * Time.deltaTime;
            if (transform.position.z < followStart.position.z)
            {
                float newZ = Mathf.Clamp(transform.position.z + speed, transform.position.z, followStart.position.z);
                // The z distance covered is deducted from the budget: a 0.2 budget with 0.05 of z
                // left leaves 0.15 for x.
                speed -= (newZ - transform.position.z);
                transform.position = new Vector3(transform.position.x, transform.position.y, newZ);
            }
            else if (transform.position.z > followStart.position.z)
            {
                float newZ = Mathf.Clamp(transform.position.z - speed, followStart.position.z, transform.position.z);
                speed -= (transform.position.z - newZ);
                transform.position = new Vector3(transform.position.x, transform.position.y, newZ);
            }
            // Only leftover budget moves the tree along x, so it lines up with followStart in z
            // before advancing.
            if (speed > 0) transform.Translate(Vector3.right * speed, Space.World);
            followTimer += Time.deltaTime;
        }
        else if (state == FollowState.Hiding)
        {
            // Spots are scanned in array order, and the first whose x plus the forgiveness exceeds
            // the tree's x wins. If none does, it falls back to the first entry, so hideSpots must
            // not be empty.
            Transform target = hideSpots[0];
            for (int i = 0; i < hideSpots.Length; i++)
            {
                if (hideSpots[i].position.x + hideSpotForgiveness > transform.position.x)
                {
                    target = hideSpots[i];
                    break;
                }
            }
            transform.position = Vector3.MoveTowards(transform.position, target.position, hideSpeed * Time.deltaTime);
        }
    }
}
