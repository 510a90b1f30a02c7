/*
 * Tracks its own height and fires onPress when it sinks more than pressDist below its start
 * height, and onRelease when it rises back above that line. The pressed flag makes each crossing
 * fire only once.
 */
using UnityEngine;
using UnityEngine.Events;

public class PressureButton : MonoBehaviour
{
    public UnityEvent onPress;
    public UnityEvent onRelease;
    public float pressDist = 0.1f;

    private bool pressed;
    private float startHeight;

    private void Start()
    {
        startHeight = transform.position.y;
    }

    private void Update()
    {
        if (!pressed && transform.position.y < startHeight - pressDist)
        {
            pressed = true;
            onPress.Invoke();
        }
        else if (pressed && transform.position.y > startHeight - pressDist)
        {
            pressed = false;
            onRelease.Invoke();
        }
    }
}
