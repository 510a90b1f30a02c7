/*
 * Moves this object in world space by posChange from where it started, and back again, over time
 * seconds with DOTween; the tweened flag makes repeat calls in the same direction do nothing.
 */
using DG.Tweening;
using UnityEngine;

public class TweenedPos : MonoBehaviour
{
    public Vector3 posChange;
    public float time;
    Vector3 startPos;
    bool tweened;

    private void Awake()
    {
        startPos = transform.position;
    }

    public void Tween()
    {
        if (tweened == false)
        {
            tweened = true;
            transform.DOMove(startPos + posChange, time);
        }
    }
    public void UnTween()
    {
        if (tweened)
        {
            tweened = false;
            transform.DOMove(startPos, time);
        }
    }
}
