/*
 * Held axe that, when swung, spawns and detonates an exploding present at its own pose, drops the
 * axe and records a Bomb break.
 */
using UnityEngine;

public class BombAxe : HeldAxe
{
    public ExplodingPresent exploderPrefab;
    public override bool Swing()
    {
        Instantiate(exploderPrefab, transform.position, transform.rotation).Detonate();
        PlayerController.instance.StopHoldingAxe(true);
        PlayerData.activeFile.RecordAxeBreak(AxeType.Bomb);

        return false;
    }
}
