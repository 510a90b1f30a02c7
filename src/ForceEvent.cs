/*
 * Pushes a rigidbody with a set force and torque whenever ApplyForce is called.
 */
using UnityEngine;
using UnityEngine.Events;

public class ForceEvent : MonoBehaviour
{
    public Rigidbody rb;
    public Vector3 linearForce;
    public Vector3 torque;

    public void ApplyForce()
    {
        rb.AddForce(linearForce);
        rb.AddTorque(torque);
    }
}
