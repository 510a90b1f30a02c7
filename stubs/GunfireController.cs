// Stand-in for BigRookGames.Weapons.GunfireController: FireWeapon records each shot.
using UnityEngine;

namespace BigRookGames.Weapons
{
    public class GunfireController : MonoBehaviour
    {
        // Stand-in-only: shots fired so far, and the muzzle pose of the last one.
        public int shotsFired;
        public Vector3 lastShotPosition;
        public Vector3 lastShotDirection;

        public void FireWeapon()
        {
            shotsFired++;
            lastShotPosition = transform.position;
            lastShotDirection = transform.forward;
        }
    }
}
