/*
 * Attach parents this object to a random limb of the player's ragdoll, at a random offset of up to
 * maxLimbOffset on each axis and a random rotation. It then scales the player's speed by
 * speedMult. Attaches compound: two bushes at 0.5 leave a quarter of the speed.
 */
using UnityEngine;
using UnityEngine.Events;

public class Stickerbush : MonoBehaviour
{
    [SerializeField] float speedMult = 0.5f;
    [SerializeField] float maxLimbOffset = 0.2f;

    public void Attach()
    {
        Rigidbody[] limbs = PlayerController.instance.ragdoll.rigidbodies;
        Rigidbody selectedLimb = limbs[Random.Range(0, limbs.Length)];
        transform.SetParent(selectedLimb.transform, true);
        transform.localPosition = new Vector3(Random.Range(-maxLimbOffset, maxLimbOffset), Random.Range(-maxLimbOffset, maxLimbOffset), Random.Range(-maxLimbOffset, maxLimbOffset));
        transform.rotation = Random.rotation;

        PlayerController.instance.speedMult *= speedMult;
    }
}
