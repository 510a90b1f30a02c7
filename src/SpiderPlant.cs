/*
 * Switches a plant between a dormant form and a walking spider. Activation swaps colliders, makes
 * the body physical, and grows and lifts the legs with tweens, then enables the listed scripts
 * after startTime. Deactivation reverses this and slides the plant onto its follow target if there
 * is one. Update triggers it on arrival within 0.5 units. The activated flag keeps each direction
 * from starting twice.
 */
using System.Collections;
using DG.Tweening;
using ProceduralSpider;
using UnityEngine;

public class SpiderPlant : MonoBehaviour
{
    [SerializeField] private MonoBehaviour[] scriptsToActivate;
    [SerializeField] private Collider col;
    [SerializeField] private Collider inactiveCol;
    [SerializeField] private Rigidbody rb;
    [SerializeField] private Transform[] legs;
    [SerializeField] private float legEndScale = 1;
    [SerializeField] private float raiseHeight = 0.5f;
    [SerializeField] private float startTime = 0.5f;

    public SpiderNPCController controller;

    private bool activated;

    private void Start()
    {
        foreach (Transform leg in legs)
        {
            // Legs start at 0.01 scale, the same size deactivation shrinks them back to.
            leg.localScale = Vector3.one * 0.01f;
        }
    }

    public void Activate()
    {
        if (!activated)
        {
            // Activation is refused within 0.5 of the target, the same distance at which Update
            // deactivates, which would otherwise undo it the next frame.
            if (controller.followTarget == null || Vector3.Distance(transform.position, controller.followTarget.position) >= 0.5f)
            {
                activated = true;
                StartCoroutine(DoActivation());
            }
        }
    }

    private IEnumerator DoActivation()
    {
        inactiveCol.enabled = false;
        col.enabled = true;
        rb.isKinematic = false;
        foreach (Transform leg in legs)
        {
            leg.DOScale(legEndScale, startTime);
        }
        // The lift target is computed once from the current height, so the tween aims at a fixed
        // y.
        float height = transform.position.y + raiseHeight;
        transform.DOMoveY(height, startTime);
        yield return new WaitForSeconds(startTime);
        foreach (MonoBehaviour script in scriptsToActivate)
        {
            script.enabled = true;
        }
    }

    private void Update()
    {
        if (activated && controller.followTarget != null && Vector3.Distance(transform.position, controller.followTarget.position) < 0.5f)
        {
            Deactivate();
        }
    }

    public void Deactivate()
    {
        if (activated)
        {
            activated = false;
            StartCoroutine(DoDeactivation());
        }
    }

    private IEnumerator DoDeactivation()
    {
        // The scripts stay enabled until the tweens finish, and the dormant collider comes back
        // only at the very end.
        col.enabled = false;
        rb.isKinematic = true;
        foreach (Transform leg in legs)
        {
            leg.DOScale(0.01f, startTime);
        }

        if (controller.followTarget != null)
        {
            transform.DOMove(controller.followTarget.position, startTime);
        }
        else
        {
            float height = transform.position.y - raiseHeight;
            transform.DOMoveY(height, startTime);
        }
        // The plant is also turned back to identity rotation over the same time.
        transform.DORotateQuaternion(Quaternion.identity, startTime);
        yield return new WaitForSeconds(startTime);
        foreach (MonoBehaviour script in scriptsToActivate)
        {
            script.enabled = false;
        }

        inactiveCol.enabled = true;
    }
}
