/*
 * Selectable button that invokes onPress on click or submit. On selection it invokes onSelect,
 * scales up and plays the menu navigation sound, and hovering selects it. lastSelectedWithMouse is
 * shared by all buttons and records whether the latest selection came from the pointer.
 */
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CustomButton : Selectable, IPointerClickHandler, ISubmitHandler
{
    public UnityEvent onPress;
    public UnityEvent onSelect;
    public float scaleTime = 0.3f;
    public float selectScale = 1.2f;

    public static bool lastSelectedWithMouse;

    public void OnPointerClick(PointerEventData eventData)
    {
        onPress.Invoke();
    }

    public void OnSubmit(BaseEventData eventData)
    {
        onPress.Invoke();
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
        onSelect.Invoke();
        // SetUpdate(true) runs the tween on unscaled time, so it still animates when
        // Time.timeScale is 0.
        transform.DOScale(selectScale, scaleTime).SetUpdate(true);
        GameManager.instance?.menuNavSound?.Play();
        lastSelectedWithMouse = false;
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);
        transform.DOScale(1, scaleTime).SetUpdate(true);
    }
    protected override void OnDisable()
    {
        base.OnDisable();
        transform.DOKill();
        // Killing the tweens and resetting the scale keeps a disabled button from stopping at a
        // half-enlarged size.
        transform.localScale = Vector3.one;
    }
    public override void OnPointerEnter(PointerEventData pointerEventData)
    {
        Select();
        // This is set after Select because OnSelect clears it, so the pointer wins.
        lastSelectedWithMouse = true;
    }
}
