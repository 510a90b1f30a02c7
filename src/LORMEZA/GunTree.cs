/*
 * A trap that shoots the player. A PlayerController entering the trigger starts Shoot: the trap
 * plays "shoot", waits 0.3 s, sphere-casts up to 50 units from the gun point and kills the player
 * if that is the first collider hit. A tracer is then drawn that thins to nothing over
 * falloffTime. onCooldown blocks further shots until 1.2 s after the tracer ends.
 */
using System.Collections;
using DG.Tweening;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace LORMEZA {
    public class GunTree : MonoBehaviour
    {
        public Animator anim;
        public LineRenderer lr;
        public Transform gunpoint;
        public float falloffTime = 0.1f;
        public float maxLineWidth = 0.1f;
        public float spherecastRadius = 0.2f;
        public float scaleHeight = 2f;
        public LayerMask layermask;
        bool onCooldown;
        public MMF_Player feedbacks;

        private void OnTriggerEnter(Collider other) {
            if (!onCooldown && other.GetComponent<PlayerController>()) {
                // The trap stretches to scaleHeight when the player is more than 1 unit above its
                // pivot.
                StartCoroutine(Shoot(other.transform.position.y > transform.position.y + 1));
            }
        }

        IEnumerator Shoot(bool scaleUp) {
            onCooldown = true;
            if (scaleUp) {
                transform.DOScaleY(scaleHeight, 0.3f);
            }
            anim.SetTrigger("shoot");
            yield return new WaitForSeconds(0.3f);
            feedbacks.PlayFeedbacks();
            lr.enabled = true;
            lr.SetPosition(0, gunpoint.position);
            // The cast starts 0.5 units behind the muzzle, so a collider already at the muzzle
            // lies inside the sweep rather than at its start.
            if (Physics.SphereCast(gunpoint.TransformPoint(Vector3.back * 0.5f), spherecastRadius, gunpoint.forward, out RaycastHit hit, 50, layermask, QueryTriggerInteraction.Ignore)) {
                hit.collider.GetComponent<PlayerController>()?.Kill();

                lr.SetPosition(1, hit.point);
            }
            else {
                // On a miss, the tracer runs the full 50 units along the gun point's forward axis.
                lr.SetPosition(1, gunpoint.TransformPoint(Vector3.forward * 50));
            }
            
            for (float time = 0; time < falloffTime; time += Time.deltaTime) {
                // Width falls linearly from maxLineWidth × falloffTime. With the defaults, 0.1 ×
                // 0.1 gives 0.01 at the start, shrinking toward 0.
                float lineWidth = maxLineWidth * (falloffTime - time);
                lr.startWidth = lineWidth;
                lr.endWidth = lineWidth;
                yield return new WaitForEndOfFrame();
            }

            if (scaleUp) {
                transform.DOScaleY(1, 0.3f);
            }

            lr.enabled = false;

            yield return new WaitForSeconds(1.2f);

            onCooldown = false;
        }
    }
}
