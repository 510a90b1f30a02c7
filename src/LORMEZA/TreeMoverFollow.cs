/*
 * Chases the first player that enters this trigger by setting the tree Rigidbody's horizontal
 * velocity each physics step. Speed ramps up along speedCurve, and the tree turns at most
 * turnSpeed degrees per second. In any other state, horizontal velocity is zeroed and vertical
 * velocity kept.
 */
using UnityEngine;
using UnityEngine.Events;

namespace LORMEZA {
    public class TreeMoverFollow : MonoBehaviour
    {
        public Rigidbody tree;
        public AnimationCurve speedCurve;
        public float maxSpeed = 5;
        public float timeToMaxSpeed = 8;
        PlayerController target;
        public float turnSpeed = 180;
        public UnityEvent onStartFollow;
        float timer;

        private void OnTriggerEnter(Collider other) {
            if (target == null && tree != null) {
                var c = other.GetComponent<PlayerController>();
                if (c) {
                    // target is never cleared here, so the tree keeps following this player even
                    // after they leave the trigger.
                    target = c;
                    onStartFollow.Invoke();
                }
            }
        }

        private void FixedUpdate() {
            // The tree chases only while the player is alive and within 0.1 units of the tree's
            // height.
            if (target != null && tree != null && !target.dead && Mathf.Abs(target.transform.position.y - tree.transform.position.y) < 0.1f) {
                Vector3 newDir = target.transform.position;
                newDir.y = tree.position.y;
                Vector3 norm = (newDir - tree.position).normalized;
                // The curve is sampled at timer / timeToMaxSpeed. With the default 8, it reads 0.5
                // after 4 s of chasing. The timer advances only while chasing.
                tree.linearVelocity = norm * maxSpeed * speedCurve.Evaluate(timer / timeToMaxSpeed);
                timer += Time.fixedDeltaTime;

                Quaternion newRot = Quaternion.LookRotation(norm) * Quaternion.Euler(Vector3.down * 90);
                tree.transform.rotation = Quaternion.RotateTowards(tree.transform.rotation, newRot, turnSpeed * Time.fixedDeltaTime);
            }
            else {
                tree.linearVelocity = new Vector3(0, tree.linearVelocity.y, 0);
            }
        }
    }
}
