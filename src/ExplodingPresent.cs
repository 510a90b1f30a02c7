/*
 * When Detonate is called, the present is steered horizontally toward the player for a fixed
 * lifetime. Meanwhile its renderers blink between their starting material and a flash material,
 * with a sound on each blink. At the end it spawns an explosion prefab and destroys itself. The
 * detonated flag makes the coroutine start at most once, and that coroutine runs all the timing in
 * fixed-update steps.
 */
using System.Collections;
using UnityEngine;

public class ExplodingPresent : MonoBehaviour
{
    [SerializeField] private float lifetime = 3f;
    [SerializeField] private float timeBetweenFlashes = 0.75f;
    [SerializeField] private float flashTime = 0.2f;
    [SerializeField] private GameObject explosion;
    [SerializeField] private Material flashMaterial;
    [SerializeField] private AnimationCurve velocityOverTime;
    [SerializeField] private float maxVelocity;
    [SerializeField] private Rigidbody rb;
    [SerializeField] private Renderer[] flashRends;
    [SerializeField] private AudioSource aud;


    private bool detonated;

    public void Detonate()
    {
        if (!detonated)
        {
            detonated = true;
            StartCoroutine(DoDetonation());
        }
    }

    private IEnumerator DoDetonation()
    {
        rb.isKinematic = false;
        // All renderers are restored to the first renderer's material after each flash, so
        // flashRends needs at least one entry and every renderer ends up sharing that material.
        Material baseMat = flashRends[0].sharedMaterial;
        float flashTimer = 0;
        bool flashing = false;
        // t grows by one fixed step per waited physics step, so a lifetime of 3 with a 0.02 step
        // runs about 150 iterations.
        for (float t = 0; t < lifetime; t += Time.fixedDeltaTime)
        {            Vector3 dir = PlayerController.instance.transform.position - transform.position;
            // Zeroing y before normalizing keeps the chase horizontal, and the rigidbody's own
            // vertical velocity is carried over so gravity still acts.
            dir.y = 0;
            dir.Normalize();
            Vector3 power = dir * velocityOverTime.Evaluate(t / lifetime) * maxVelocity;
            rb.linearVelocity = new Vector3(power.x, rb.linearVelocity.y, power.z);
            yield return new WaitForFixedUpdate();
            // The interval is subtracted rather than reset so leftover time carries over: with
            // 0.75 between flashes and 0.02 steps the timer crosses at 0.76 and continues from
            // 0.01.
            flashTimer += Time.fixedDeltaTime;
            if (flashing)
            {
                if (flashTimer >= flashTime)
                {
                    flashing = false;
                    flashTimer -= flashTime;
                    foreach (Renderer rend in flashRends)
                    {
                        rend.sharedMaterial = baseMat;
                    }
                }
            }
            else
            {
                if (flashTimer >= timeBetweenFlashes)
                {
                    flashing = true;
                    flashTimer -= timeBetweenFlashes;
                    aud.Play();
                    foreach (Renderer rend in flashRends)
                    {
                        rend.sharedMaterial = flashMaterial;
                    }
                }
            }
        }
        // The explosion is placed one unit above the present.
        Instantiate(explosion, transform.position + Vector3.up, Quaternion.identity);
        Destroy(gameObject);
    }
}
