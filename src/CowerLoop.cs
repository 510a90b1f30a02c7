/*
 * Endless scripted loop that puts the player animator into the cower state. It then alternates the
 * two trees' ground punches, and each punch is followed 0.08 s later by a hit reaction and that
 * tree's particle burst.
 */
using System.Collections;
using UnityEngine;
public class CowerLoop : MonoBehaviour
{
    [SerializeField]
    private Animator playerAnim;

    [SerializeField]
    private PunchTree tree1;
    [SerializeField]
    private PunchTree tree2;

    [SerializeField]
    private float timeBetweenPunches;

    [SerializeField]
    private AudioSource aud;

    [SerializeField]
    private ParticleSystem ps1;
    [SerializeField]
    private ParticleSystem ps2;

    private IEnumerator Start()
    {
        playerAnim.SetBool("cower", true);
        bool secondTree = false;
        while (true)
        {
            // secondTree flips on every pass, so tree1 with ps1 and tree2 with ps2 take turns,
            // starting with tree1.
            PunchTree t = secondTree ? tree2 : tree1;
            ParticleSystem ps = secondTree ? ps2 : ps1;
            t.DoGroundPunch();
            secondTree = !secondTree;

            aud.Play();
            yield return new WaitForSeconds(0.08f);

            playerAnim.SetTrigger("takeHit");
            ps.Play();
            // Subtracts that lag so punches stay timeBetweenPunches apart;
            // keep timeBetweenPunches above 0.08.
            yield return new WaitForSeconds(timeBetweenPunches - 0.08f);
        }
    }
}
