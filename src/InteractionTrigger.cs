using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

public class InteractionTrigger : MonoBehaviour
{
	public string promptLabel = "Interact";
	public float promptHeight = 2;
	
	public UnityEvent onInteract;
    /// <summary>
    /// Keyed handlers fired by the specialAction Yarn command when a same-frame UnityEvent is too
    /// late.
    /// </summary>
    public GenericDictionary<string,UnityEvent> specialActions; //yarn commands arrive too late for one frame so we need to be able do it manually with key words

    public void Interact()
    {
	    // Uses the player's own height so the turn stays level and never tilts up or down.
	    Vector3 lookPos = new Vector3(transform.position.x, PlayerController.instance.transform.position.y, transform.position.z);
	    PlayerController.instance.transform.DOLookAt(lookPos, 0.2f);
	    // Recorded so later Yarn special actions reach this trigger.
	    GameManager.instance.lastInteraction = this;
		onInteract.Invoke();
    }

    public void DoSpecialAction(string key)
    {
	    // An unknown key throws, since the dictionary is indexed directly.
	    specialActions[key].Invoke();
    }
}
