/*
 * Grass that, when burned, spawns a fire object. After spreadTime it ignites every non-burning
 * BurnableGrass within spreadDistance, so fire spreads outward in steps.
 */
using UnityEngine;

public class BurnableGrass : MonoBehaviour
{
    public GameObject fire;
    public float spreadTime = 3;
    public float spreadDistance = 2;
    public bool burning;

    public void Burn()
    {
        // Setting burning before spreading makes neighbours skip this grass when it turns up in
        // their own overlap sphere, and it skips itself in its own.
        burning = true;
        Instantiate(fire, transform.position, Quaternion.identity);
        Invoke("Spread", spreadTime);
    }

    void Spread()
    {
        Collider[] colliders = Physics.OverlapSphere(transform.position, spreadDistance);
        foreach (Collider c in colliders)
        {
            BurnableGrass grass = c.GetComponent<BurnableGrass>();
            if (grass != null && !grass.burning)
            {
                grass.Burn();
            }
        }
    }
}
