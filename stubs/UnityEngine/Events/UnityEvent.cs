// Stand-in for UnityEngine.Events (Unity engine): UnityAction delegates and UnityEvent listener lists.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Runtime listeners in the order added; Invoke calls a snapshot, so a listener may add or remove listeners.
    /// As in Unity, runtime listeners are not part of the copy Instantiate makes: they live outside the object's
    /// fields, so a cloned event starts empty.
    /// </summary>
    public abstract class UnityEventBase
    {
        static readonly ConditionalWeakTable<UnityEventBase, List<Delegate>> s_Listeners = new ConditionalWeakTable<UnityEventBase, List<Delegate>>();

        List<Delegate> listeners => s_Listeners.GetOrCreateValue(this);

        protected void AddCall(Delegate call)
        {
            if (call != null) listeners.Add(call);
        }

        protected void RemoveCall(Delegate call) => listeners.RemoveAll(d => d.Equals(call));

        protected Delegate[] Calls => listeners.ToArray();

        public void RemoveAllListeners() => listeners.Clear();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);

        public void Invoke()
        {
            foreach (UnityAction call in Calls) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Calls) call(arg0);
        }
    }
}
