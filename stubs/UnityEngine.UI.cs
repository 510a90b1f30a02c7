// Stand-in for Unity's UI: RectTransform, Canvas, CanvasGroup and UnityEngine.UI (Graphic, Image, Selectable with navigation, Button, Slider, Toggle, ScrollRect, HorizontalLayoutGroup).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>
    /// Anchors are taken as a point at the parent's local origin (no layout is computed), so
    /// anchoredPosition is the x and y of localPosition.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchoredPosition
        {
            get { Vector3 p = localPosition; return new Vector2(p.x, p.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 s = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(s.x, s.y);
        }
    }

    public sealed class Canvas : Behaviour
    {
        [SerializeField] private float _scaleFactor = 1f;

        public float scaleFactor
        {
            get { return _scaleFactor; }
            set { _scaleFactor = value; }
        }

        /// <summary>There is no layout or rendering to bring up to date in the stand-in.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float _alpha = 1f;

        public float alpha
        {
            get { return _alpha; }
            set { _alpha = value; }
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color _color = Color.white;

        public virtual Color color
        {
            get { return _color; }
            set { _color = value; }
        }
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite _sprite;

        public Sprite sprite
        {
            get { return _sprite; }
            set { _sprite = value; }
        }
    }

    [Serializable]
    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode;
        public Selectable selectOnUp;
        public Selectable selectOnDown;
        public Selectable selectOnLeft;
        public Selectable selectOnRight;

        public static Navigation defaultNavigation
        {
            get { Navigation n = new Navigation(); n.mode = Mode.Automatic; return n; }
        }
    }

    public class Selectable : UIBehaviour, IMoveHandler, IPointerEnterHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] private Navigation _navigation = Navigation.defaultNavigation;
        [SerializeField] private bool _interactable = true;

        /// <summary>True while the EventSystem has this object selected.</summary>
        protected bool hasSelection;

        public Navigation navigation
        {
            get { return _navigation; }
            set { _navigation = value; }
        }

        public bool interactable
        {
            get { return _interactable; }
            set { _interactable = value; }
        }

        public virtual bool IsInteractable()
        {
            // Only this object's own flag counts here, unlike Unity, where a parent CanvasGroup
            // with interactable off also makes this return false.
            return _interactable;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EventSystem es = EventSystem.current;
            if (es != null && es.currentSelectedGameObject == gameObject) hasSelection = true;
        }

        protected override void OnDisable()
        {
            hasSelection = false;
            base.OnDisable();
        }

        public virtual void Select()
        {
            EventSystem es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            hasSelection = true;
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            hasSelection = false;
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Left: next = FindSelectableOnLeft(); break;
                case MoveDirection.Right: next = FindSelectableOnRight(); break;
                case MoveDirection.Up: next = FindSelectableOnUp(); break;
                case MoveDirection.Down: next = FindSelectableOnDown(); break;
            }
            if (next != null && next.IsActive()) next.Select();
        }

        public virtual Selectable FindSelectableOnLeft() { return FindOn(_navigation.selectOnLeft, Vector3.left, true); }
        public virtual Selectable FindSelectableOnRight() { return FindOn(_navigation.selectOnRight, Vector3.right, true); }
        public virtual Selectable FindSelectableOnUp() { return FindOn(_navigation.selectOnUp, Vector3.up, false); }
        public virtual Selectable FindSelectableOnDown() { return FindOn(_navigation.selectOnDown, Vector3.down, false); }

        Selectable FindOn(Selectable explicitTarget, Vector3 localDir, bool horizontal)
        {
            switch (_navigation.mode)
            {
                case Navigation.Mode.Explicit: return explicitTarget;
                case Navigation.Mode.Automatic: return FindSelectable(transform.rotation * localDir);
                case Navigation.Mode.Horizontal: return horizontal ? FindSelectable(transform.rotation * localDir) : null;
                case Navigation.Mode.Vertical: return horizontal ? null : FindSelectable(transform.rotation * localDir);
                default: return null;
            }
        }

        /// <summary>
        /// The active, interactable, navigable selectable that lies furthest along dir relative to its
        /// squared distance, i.e. nearest and best aligned with dir wins.
        /// </summary>
        Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            Vector3 from = transform.position;
            Selectable best = null;
            float bestScore = 0f;
            foreach (Selectable s in Host.Live<Selectable>())
            {
                if (s == this || !s.IsActive() || !s.IsInteractable() || s._navigation.mode == Navigation.Mode.None) continue;
                Vector3 v = s.transform.position - from;
                float along = Vector3.Dot(dir, v);
                if (along <= 0f) continue;
                float score = along / v.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = s;
                }
            }
            return best;
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [SerializeField] private UnityEvent _onClick = new UnityEvent();

        public UnityEvent onClick
        {
            get { return _onClick; }
            set { _onClick = value; }
        }

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            _onClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData) { Press(); }
        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }

    /// <summary>A horizontal slider: Left/Right moves change the value, unless navigation is not Automatic and finds a target that way.</summary>
    public class Slider : Selectable
    {
        [SerializeField] private float _minValue = 0f;
        [SerializeField] private float _maxValue = 1f;
        [SerializeField] private bool _wholeNumbers;
        [SerializeField] private float _value;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        public float minValue
        {
            get { return _minValue; }
            set { _minValue = value; Set(_value, true); }
        }

        public float maxValue
        {
            get { return _maxValue; }
            set { _maxValue = value; Set(_value, true); }
        }

        public bool wholeNumbers
        {
            get { return _wholeNumbers; }
            set { _wholeNumbers = value; Set(_value, true); }
        }

        /// <summary>Clamped to [minValue, maxValue] and rounded when wholeNumbers; a change invokes onValueChanged.</summary>
        public virtual float value
        {
            get { return _wholeNumbers ? Mathf.Round(_value) : _value; }
            set { Set(value, true); }
        }

        void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, _minValue, _maxValue);
            if (_wholeNumbers) v = Mathf.Round(v);
            if (v == _value) return;
            _value = v;
            if (sendCallback) onValueChanged.Invoke(v);
        }

        float stepSize
        {
            get { return _wholeNumbers ? 1f : (_maxValue - _minValue) * 0.1f; }
        }

        public override void OnMove(AxisEventData eventData)
        {
            if (IsActive() && IsInteractable())
            {
                if (eventData.moveDir == MoveDirection.Left && FindSelectableOnLeft() == null)
                {
                    Set(value - stepSize, true);
                    return;
                }
                if (eventData.moveDir == MoveDirection.Right && FindSelectableOnRight() == null)
                {
                    Set(value + stepSize, true);
                    return;
                }
            }
            base.OnMove(eventData);
        }

        public override Selectable FindSelectableOnLeft()
        {
            return navigation.mode == Navigation.Mode.Automatic ? null : base.FindSelectableOnLeft();
        }

        public override Selectable FindSelectableOnRight()
        {
            return navigation.mode == Navigation.Mode.Automatic ? null : base.FindSelectableOnRight();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [SerializeField] private bool _isOn;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        /// <summary>A change invokes onValueChanged.</summary>
        public bool isOn
        {
            get { return _isOn; }
            set
            {
                if (_isOn == value) return;
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }

        void Flip()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData) { Flip(); }
        public virtual void OnSubmit(BaseEventData eventData) { Flip(); }
    }

    /// <summary>
    /// Places its active children in a row from its origin, spacing units apart, when enabled and
    /// late in each frame (no sizes are computed, so spacing is the whole step).
    /// </summary>
    public class HorizontalLayoutGroup : UIBehaviour
    {
        [field: SerializeField] public float spacing { get; set; }

        protected override void OnEnable()
        {
            base.OnEnable();
            LateUpdate();
        }

        void LateUpdate()
        {
            int i = 0;
            foreach (Transform child in transform)
            {
                if (child.gameObject.activeSelf && child is RectTransform rt) rt.anchoredPosition = new Vector2(spacing * i++, 0);
            }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        [SerializeField] private RectTransform _content;
        [SerializeField] private RectTransform _viewport;

        public RectTransform content
        {
            get { return _content; }
            set { _content = value; }
        }

        public RectTransform viewport
        {
            get { return _viewport; }
            set { _viewport = value; }
        }
    }
}
