using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;

/// <summary>
/// Trigger that takes the player's hat, marks it lost in the save file and hands it to the tree.
/// </summary>
public class HatThief : MonoBehaviour
{
    public UnityEvent onSteal;
    public ThiefTree tree;

    private void OnTriggerEnter(Collider other)
    {
        var hat = other.GetComponentInParent<Hat>();
        if (hat != null)
        {
            PlayerData.activeFile.SetHatState(hat.hatSO, HatState.Lost);
            // Keeps world position so the tweens below animate from where the hat was to this
            // point.
            hat.transform.SetParent(transform, true);
            hat.transform.DOLocalMove(Vector3.zero, 0.3f);
            hat.transform.DOLocalRotate(Vector3.zero, 0.3f);
            tree.hat = hat;
            onSteal.Invoke();
            // Minus one clears the player's worn hat, in the save too so a respawn does not put it back.
            PlayerData.activeFile.currentHat = -1;
            PlayerController.instance.SetHat(-1);
        }
    }
}
