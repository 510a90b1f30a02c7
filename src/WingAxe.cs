/*
 * Held axe that flies off when swung. It records a Wings break, unparents itself, shows its wings
 * and hovers just in front of the player. It then rises slowly until it is destroyed.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class WingAxe : HeldAxe
{
    [SerializeField]
    private GameObject wings;
    [SerializeField]
    private Animator anim;

    public override bool Swing()
    {
        StartCoroutine(FlyAway());
        // The coroutine has already unparented it up to its first yield; this only lets go of it.
        PlayerController.instance.StopHoldingAxe(false);
        return false;
    }

    IEnumerator FlyAway()
    {
        PlayerData.activeFile.RecordAxeBreak(AxeType.Wings);
        transform.SetParent(null);
        wings.SetActive(true);
        anim.speed = 4;
        anim.SetBool("fly", true);
        wings.transform.DOScale(1, 0.4f);
        transform.DORotate(Vector3.zero, 0.3f);
        // The hover point is 0.5 units ahead of the player and 1 unit up, reached in 0.3 s.
        Vector3 dest = PlayerController.instance.transform.position + PlayerController.instance.transform.forward * 0.5f + Vector3.up;
        transform.DOMove(dest, 0.3f);
        yield return new WaitForSeconds(0.6f);
        // Rises to world height 100 over 50 s, and the object is destroyed when that time ends.
        transform.DOMoveY(100, 50);
        yield return new WaitForSeconds(50);
        Destroy(gameObject);
    }
}
