/*
 * Swaps the intact hat for two halves reparented to the given hands, keeping their world pose. It
 * then calls DropHead on the player and plays a sound.
 */
using UnityEngine;

public class Hat : MonoBehaviour
{
    public HatSO hatSO;
    public Transform fullModel;
    public Transform leftHalf;
    public Transform rightHalf;

    public AudioSource aud;

    public void Break(Transform leftHand, Transform rightHand)
    {
        fullModel.gameObject.SetActive(false);
        leftHalf.gameObject.SetActive(true);
        leftHalf.SetParent(leftHand, true);

        rightHalf.gameObject.SetActive(true);
        rightHalf.SetParent(rightHand, true);
        PlayerController.instance.DropHead();
        
        aud.Play();
    }
}
