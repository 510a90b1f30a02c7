/*
 * A melee trap. A PlayerController entering the trigger starts the "attack" animation and DoHit.
 * After slamTime, DoHit kills every player still in range if damageCollider is enabled, and fires
 * onHit once if anyone was killed. attacking stays true for slamTime plus cooldown, and TreeMover
 * reads it before starting a move.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace LORMEZA {
    public class MurderTree : MonoBehaviour
    {
        public Animator anim;
        public SphereCollider hitCollider;
        public float slamTime = 0.1f;
        public float cooldown = 1;
        List<PlayerController> charasInRange = new List<PlayerController>();
        public UnityEvent onHit;
        [System.NonSerialized] public bool attacking;
        public Collider damageCollider;

        private void OnTriggerEnter(Collider other) {
            var c = other.GetComponent<PlayerController>();
            if (c) {
                // Trigger messages still reach a disabled component, so enabled gates the attack
                // while players are still tracked.
                if (!attacking && enabled) {
                    attacking = true;
                    anim.SetTrigger("attack");
                    StartCoroutine(DoHit());
                }
                // A player entering during an attack is still added, so the pending slam kills
                // them too.
                if (!charasInRange.Contains(c)) {
                    charasInRange.Add(c);
                }
            }
        }

        private void OnTriggerExit(Collider other) {
            var c = other.GetComponent<PlayerController>();
            if (c != null && charasInRange.Contains(c)) {
                charasInRange.Remove(c);
            }
        }

        IEnumerator DoHit() {
            yield return new WaitForSeconds(slamTime);

            bool hit = false;
            if (damageCollider.enabled) {
                foreach (var look in charasInRange) {
                    // Players destroyed since entering compare equal to null and are skipped.
                    if (look != null) {
                        look.Kill();
                        hit = true;
                    }
                }
            }
            if (hit)
                onHit.Invoke();

            yield return new WaitForSeconds(cooldown);

            attacking = false;
        }
    }
}
