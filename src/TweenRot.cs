using DG.Tweening;
using UnityEngine;

public class TweenRot : MonoBehaviour
{
    public Vector3 rotChange;
    public float time;
    Vector3 startRot;
    bool tweened;

    /// <summary>
    /// Takes the local euler angles, as the tweens turn the local rotation.
    /// </summary>
    private void Awake()
    {
        startRot = transform.localEulerAngles;
    }

    public void Tween()
    {
        // Repeat calls do nothing until UnTween, so rotChange is applied at most once.
        if (tweened == false)
        {
            tweened = true;
            transform.DOLocalRotate(startRot + rotChange, time);
        }
    }
    public void UnTween()
    {
        if (tweened)
        {
            tweened = false;
            transform.DOLocalRotate(startRot, time);
        }
    }
}
