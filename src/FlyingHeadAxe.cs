/*
 * Held axe whose head flies off on the first swing. After 0.2 s the attached head is hidden, and a
 * separate flying head is shown and unparented in place. It then records a FlyingHead break.
 */
using System.Collections;
using UnityEngine;

public class FlyingHeadAxe : HeldAxe
{
    public GameObject flyingAxeHead;
    public GameObject attachedAxeHead;
    private bool broken;

    public override bool Swing()
    {
        if (!broken)
        {
            StartCoroutine(BreakOnDelay());
            broken = true;
        }
        return true;
    }

    IEnumerator BreakOnDelay()
    {
        yield return new WaitForSeconds(0.2f);
        attachedAxeHead.SetActive(false);
        flyingAxeHead.SetActive(true);
        flyingAxeHead.transform.SetParent(null, true);
        PlayerData.activeFile.RecordAxeBreak(AxeType.FlyingHead);
    }
}
