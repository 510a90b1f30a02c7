/*
 * Open disables its trigger, tweens the lid to local rotation (-110, -180, 0) over one second, and
 * passes item to GameManager.instance.GetItem.
 */
using DG.Tweening;
using UnityEngine;

public class TreasureChest : MonoBehaviour
{
    [SerializeField] ItemSO item;
    [SerializeField] Transform lid;
    [SerializeField] InteractionTrigger interactionTrigger;
    
    public void Open() {
        interactionTrigger.enabled = false;
        lid.DOLocalRotate(Vector3.left * 110 + Vector3.down * 180, 1);
        GameManager.instance.GetItem(item);
    }
}
