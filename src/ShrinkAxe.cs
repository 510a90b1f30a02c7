/*
 * Held axe that shrinks to scale 0.1 over shrinkTime from the moment it exists. InQuad easing puts
 * most of the shrink near the end, after which it records a Shrink break and is dropped.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class ShrinkAxe : HeldAxe
{
    public float shrinkTime = 6;

    private void Awake()
    {
        StartCoroutine(DoShrink());
    }
    public override bool Swing()
    {
        return true;
    }

    IEnumerator DoShrink()
    {
        transform.DOScale(0.1f, shrinkTime).SetEase(Ease.InQuad);
        yield return new WaitForSeconds(shrinkTime);
        PlayerData.activeFile.RecordAxeBreak(AxeType.Shrink);
        PlayerController.instance.StopHoldingAxe(true);
    }
}
