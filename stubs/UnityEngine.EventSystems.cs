// Stand-in for Unity's UI event system (UnityEngine.EventSystems): selection, submit/move/click events, handler interfaces.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public enum MoveDirection { Left, Up, Right, Down, None }

    public interface IEventSystemHandler { }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }

    public class BaseEventData
    {
        /// <summary>
        /// The stored EventSystem is never exposed; Unity's BaseEventData offers currentInputModule
        /// and selectedObject, which this stub lacks.
        /// </summary>
        readonly EventSystem eventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }
    }

    public class PointerEventData : BaseEventData
    {
        /// <summary>
        /// Carries no pointer data such as position, button or press target, unlike Unity's
        /// PointerEventData.
        /// </summary>
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public class AxisEventData : BaseEventData
    {
        /// <summary>
        /// Only moveDir is carried; Unity's AxisEventData also has moveVector, which is absent
        /// here.
        /// </summary>
        public MoveDirection moveDir = MoveDirection.None;

        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();

        static EventSystem()
        {
            Host.onReset += () => systems.Clear();
        }

        GameObject selected;
        bool selecting;

        /// <summary>The first enabled, not destroyed EventSystem; setting it moves it to the front.</summary>
        public static EventSystem current
        {
            get
            {
                foreach (EventSystem s in systems)
                {
                    if (s != null) return s;
                }
                return null;
            }
            set
            {
                // An EventSystem that is not in the list is ignored silently here, whereas Unity
                // logs an error for an unknown EventSystem.
                int i = systems.IndexOf(value);
                if (i >= 0)
                {
                    systems.RemoveAt(i);
                    systems.Insert(0, value);
                }
            }
        }

        public GameObject currentSelectedGameObject
        {
            get { return selected; }
        }

        public bool alreadySelecting
        {
            get { return selecting; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!systems.Contains(this)) systems.Add(this);
        }

        protected override void OnDisable()
        {
            systems.Remove(this);
            base.OnDisable();
        }

        /// <summary>Sends OnDeselect to the old selection and OnSelect to the new one.</summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            if (selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            selecting = true;
            try
            {
                if (selected == this.selected) return;
                BaseEventData data = new BaseEventData(this);
                Execute<IDeselectHandler>(this.selected, h => h.OnDeselect(data));
                this.selected = selected;
                Execute<ISelectHandler>(selected, h => h.OnSelect(data));
            }
            finally
            {
                selecting = false;
            }
        }

        /// <summary>Stand-in only: a submit press, sent to the selected object's ISubmitHandlers.</summary>
        public bool Submit()
        {
            BaseEventData data = new BaseEventData(this);
            return Execute<ISubmitHandler>(selected, h => h.OnSubmit(data));
        }

        /// <summary>Stand-in only: a navigation move, sent to the selected object's IMoveHandlers (Selectables follow their navigation).</summary>
        public bool Move(MoveDirection direction)
        {
            AxisEventData data = new AxisEventData(this);
            data.moveDir = direction;
            return Execute<IMoveHandler>(selected, h => h.OnMove(data));
        }

        /// <summary>Stand-in only: a pointer click on go, sent to the nearest object up its hierarchy that has an IPointerClickHandler.</summary>
        public static bool Click(GameObject go)
        {
            PointerEventData data = new PointerEventData(current);
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
            {
                if (Execute<IPointerClickHandler>(t.gameObject, h => h.OnPointerClick(data))) return true;
            }
            return false;
        }

        /// <summary>Calls the handlers of type T on go, as Unity does: only for an active object and its enabled behaviours.</summary>
        internal static bool Execute<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler
        {
            if (go == null || !go.activeInHierarchy) return false;
            bool handled = false;
            foreach (Component c in go.GetComponents<Component>())
            {
                T handler = c as T;
                if (handler == null) continue;
                Behaviour b = c as Behaviour;
                if (b != null && !b.isActiveAndEnabled) continue;
                // A handler that throws ends the loop, and the exception reaches the caller here;
                // Unity's ExecuteEvents logs the exception and goes on to the next handler.
                call(handler);
                handled = true;
            }
            return handled;
        }
    }
}
