/*
 * Held axe that, from the moment it exists, is jointed to the player's puppet hand rigidbody. It
 * grows until it breaks and is dropped, and swinging adds nothing.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class GrowAxe : HeldAxe
{
    public float growTime = 6;
    public float growScale = 10;

    public ConfigurableJoint joint;

    private void Awake()
    {
        // Because this runs in Awake, PlayerController.instance must exist before this axe is
        // created.
        joint.connectedBody = PlayerController.instance.puppetHand.GetComponent<Rigidbody>();
        StartCoroutine(DoGrow());
    }

    public override bool Swing()
    {
        return true;
    }

    IEnumerator DoGrow()
    {
        // Grows to growScale over growTime, then breaks; the break is recorded as Grow.
        transform.DOScale(growScale, growTime).SetEase(Ease.InQuad);
        yield return new WaitForSeconds(growTime);
        PlayerData.activeFile.RecordAxeBreak(AxeType.Grow);
        PlayerController.instance.StopHoldingAxe(true);
    }
}
