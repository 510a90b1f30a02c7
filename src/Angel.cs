/*
 * Moves a scripted character that flies up out of a focus shot and later, on Sabotage, follows the
 * player in from the left, removes the right wall and rams them. The sabotaging flag is set
 * partway through DoSabotage and gates OnCollisionEnter, so contact can only kill after the wall
 * is gone; a kill then starts FallingSequence.
 */
using System.Collections;
using Unity.Cinemachine;
using DG.Tweening;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.Events;

public class Angel : MonoBehaviour
{
    [SerializeField]
    private CinemachineCamera focusCam;
    [SerializeField]
    private GameObject rightWall;
    [SerializeField]
    private UnityEvent onHit;

    [SerializeField]
    private MMF_Player feedback;
    [SerializeField]
    private Animator anim;
    [SerializeField]
    private float knockOffTime = 0.5f;

    [SerializeField]
    private FallingSequence fallingSequence;
    /// <summary>
    /// Stays false through the approach phase, so OnCollisionEnter ignores the player until then.
    /// </summary>
    private bool sabotaging;

    private void Start()
    {
        StartCoroutine(FlyAway());
    }

    IEnumerator FlyAway()
    {
        yield return new WaitForSeconds(3f);
        anim.SetBool("fly", true);
        transform.DOMoveY(30, 10);
        yield return new WaitForSeconds(3f);
        focusCam.Priority = -1;
    }


    public void Sabotage()
    {
        StartCoroutine(DoSabotage());
    }

    IEnumerator DoSabotage()
    {
        var player = PlayerController.instance;

        // Starts 20 units left of the player and tweens X toward -5 over 5 seconds, while the loop
        // pins Y and Z to the player each physics step.
        transform.position = player.transform.position + Vector3.left * 20f;
        transform.DOMoveX(-5, 5);
        float t = 0f;
        while (t < 5f)
        {
            transform.position = new Vector3(transform.position.x, player.transform.position.y, player.transform.position.z);
            yield return new WaitForFixedUpdate();
            t += Time.fixedDeltaTime;
        }
        rightWall.SetActive(false);
        sabotaging = true;

        // Final short push to X = 2; a player collision in this window causes the kill.
        transform.DOMoveX(2, knockOffTime);
        t = 0;
        while (t < knockOffTime)
        {
            transform.position = new Vector3(transform.position.x, player.transform.position.y, player.transform.position.z);
            yield return new WaitForFixedUpdate();
            t += Time.deltaTime;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        var player = collision.collider.GetComponent<PlayerController>();
        if (player != null)
        {
            if (!player.dead && sabotaging)
            {
                PlayerController.instance.autoRespawn = false;
                // The feedback is detached before being moved to the first contact point, so it
                // stays there while the angel keeps moving.
                feedback.transform.SetParent(null);
                feedback.transform.position = collision.contacts[0].point;
                feedback.PlayFeedbacks();
                player.Kill();

                player.ragdoll.AddForce(Vector3.up * 10 + Vector3.right * 20);

                fallingSequence.StartFall();
            }
        }
    }
}
