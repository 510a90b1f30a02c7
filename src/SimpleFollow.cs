/*
 * Each physics step moves toward the target's horizontal position at speed units per second,
 * keeping its own height and never overshooting.
 */
using UnityEngine;

public class SimpleFollow : MonoBehaviour
{
    public Transform target;

    public float speed = .2f;

    private void FixedUpdate()
    {
        Vector3 targetWithYOfThis = new Vector3(target.position.x, transform.position.y, target.position.z);
        transform.position = Vector3.MoveTowards(transform.position, targetWithYOfThis, speed * Time.fixedDeltaTime);
    }
}
