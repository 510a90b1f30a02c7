// Stand-in for the Unity engine: UnityEngine.Events (UnityEvent with listeners, UnityAction delegates).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>
    /// Listeners are kept in one list. The stand-in treats them like persistent (inspector) listeners:
    /// Instantiate copies them, rebinding those whose target is inside the cloned tree.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        List<Delegate> listeners = new List<Delegate>();

        List<Delegate> Listeners
        {
            get { return listeners ?? (listeners = new List<Delegate>()); }
        }

        protected void Add(Delegate d)
        {
            if (d != null) Listeners.Add(d);
        }

        protected void Remove(Delegate d)
        {
            Listeners.RemoveAll(x => x.Equals(d));
        }

        public void RemoveAllListeners()
        {
            Listeners.Clear();
        }

        protected Delegate[] Snapshot()
        {
            return Listeners.ToArray();
        }

        // Instantiate support: a copy of this event with every listener passed through rebind.
        internal UnityEventBase CloneWith(Func<Delegate, Delegate> rebind)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            copy.Listeners.Clear();
            foreach (Delegate d in Listeners) copy.Listeners.Add(rebind(d));
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }

        public void Invoke()
        {
            foreach (Delegate d in Snapshot()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Snapshot()) ((UnityAction<T0>)d)(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { Add(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate d in Snapshot()) ((UnityAction<T0, T1>)d)(arg0, arg1);
        }
    }
}
