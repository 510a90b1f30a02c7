/*
 * Moves a MurderTree toward a player in steps. The first player to enter this trigger while the
 * tree is not attacking becomes the target. Move then repeatedly waits idleTime and tweens the
 * tree over moveTime to distAway short of the target on the horizontal plane, turned to face it.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace LORMEZA {
    public class TreeMover : MonoBehaviour
    {
        [SerializeField] MurderTree tree;
        Transform target;
        public float distAway = 1;
        public float moveTime = 0.5f;
        public float idleTime = 2;

        private void OnTriggerEnter(Collider other) {
            // Only one target is followed at a time. Other players entering meanwhile are ignored.
            if (target == null && tree != null) {
                var c = other.GetComponent<PlayerController>();
                if (c && !tree.attacking) {
                    target = c.transform;
                    StartCoroutine(Move());
                }
            }
        }

        private void OnTriggerExit(Collider other) {
            if (other.transform == target) {
                target = null;
                // A return during the idle wait starts a new Move, so the old one ends here.
                StopAllCoroutines();
            }
        }

        IEnumerator Move() {
            while (target != null && tree != null) {
                yield return new WaitForSeconds(idleTime);

                if (target == null || tree == null)
                    yield break;

                Vector3 newDir = target.position - tree.transform.position;
                newDir.y = 0;
                // The step is clamped between 0 and 10 units. A target 4 units away with distAway
                // 1 moves the tree 3 units, one 0.5 away gives 0, and one 20 away gives 10.
                Vector3 newPos = tree.transform.position + (newDir.normalized * Mathf.Clamp(newDir.magnitude - distAway, 0, 10));
                tree.transform.DOMove(newPos, moveTime);

                // The facing rotation is turned a further -90 degrees about the tree's up axis.
                Quaternion newRot = Quaternion.LookRotation(newDir.normalized) * Quaternion.Euler(Vector3.down * 90);
                tree.transform.DORotateQuaternion(newRot, moveTime);

                // Waits for both tweens to finish before the next idle wait begins.
                yield return new WaitForSeconds(moveTime);
            }
        }
    }
}
