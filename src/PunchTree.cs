/*
 * Plays punch animations on request, optionally after a delay, and a punch also enables the hit
 * trigger. A live player touching the trigger fires onHit and is killed. The player's ragdoll is
 * then pushed by punchForce, and the hit effect is detached and shown above the player.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class PunchTree : MonoBehaviour
{
    public Vector3 punchForce;
    public Animator anim;
    public UnityEvent onHit;
    public Collider trigger;
    public GameObject effect;

    public void DoPunchDelayed(float delay)
    {
        StartCoroutine(DelayedPunch(delay));
    }

    private IEnumerator DelayedPunch(float delay)
    {
        yield return new WaitForSeconds(delay);
        DoPunch();
    }

    public void DoPunch()
    {
        trigger.enabled = true;
        anim.SetTrigger("punch");
    }
    
    public void DoGroundPunch()
    {
        anim.SetTrigger("groundPunch");
    }

    private void OnTriggerEnter(Collider other)
    {
        PlayerController chara = other.GetComponent<PlayerController>();
        if (chara != null && !chara.dead)
        {
            onHit.Invoke();
            chara.Kill();
            // The push waits one frame after Kill, run as a coroutine on this tree.
            StartCoroutine(delayForce(chara));
            effect.transform.SetParent(null);
            // The effect is placed 1.2 units above the player's position and is no longer a child
            // of the tree.
            effect.transform.position = chara.transform.position + new Vector3(0, 1.2f, 0);
            effect.SetActive(true);
        }
    }

    private IEnumerator delayForce(PlayerController chara)
    {
        yield return null;
        chara.ragdoll.AddForce(punchForce);
    }
}
