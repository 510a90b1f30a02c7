using DG.Tweening;
using UnityEngine;

public class TweenRot : MonoBehaviour
{
    public Vector3 rotChange;
    public float time;
    Vector3 startRot;
    bool tweened;

    /// <summary>
    /// Takes world euler angles but tweens local rotation, so both agree only when the parent has
    /// no rotation.
    /// </summary>
    private void Awake()
    {
        startRot = transform.rotation.eulerAngles;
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
