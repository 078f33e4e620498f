// Stand-in for Unity's UnityEvent and UnityAction (UnityEngine.Events): the serialized (persistent) calls, then the listeners in the order they were added.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// A call set in the scene or prefab data: a method of the target (the component of that type on a target
    /// GameObject), with no argument or a constant one (an object, or a value given as text).
    /// </summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string type;
        public string method;
        public string argument;
        public Object objectArgument;

        internal void Invoke()
        {
            object receiver = target is GameObject go && type != typeof(GameObject).FullName ? Array.Find(go.GetComponents<Component>(), c => c.GetType().FullName == type) : target;
            // Empty text counts as no argument, so a one-string method given an empty constant is
            // not found here; Unity calls it with the empty string.
            bool withArgument = objectArgument != null || !string.IsNullOrEmpty(argument);
            MethodInfo m = Array.Find(receiver.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public), x => x.Name == method && x.GetParameters().Length == (withArgument ? 1 : 0));
            if (m == null)
                throw new MissingMethodException(type, method);
            Type p = withArgument ? m.GetParameters()[0].ParameterType : null;
            object value = !withArgument ? null
                : objectArgument != null ? (p.IsInstanceOfType(objectArgument) ? objectArgument : (objectArgument as GameObject)?.GetComponent(p))
                : p.IsEnum ? Enum.Parse(p, argument) : System.Convert.ChangeType(argument, p, CultureInfo.InvariantCulture);
            m.Invoke(receiver, BindingFlags.DoNotWrapExceptions, null, withArgument ? new[] { value } : null, null);
        }
    }

    [Serializable]
    public class UnityEvent
    {
        public List<PersistentCall> persistentCalls = new List<PersistentCall>();
        [NonSerialized] readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke()
        {
            foreach (PersistentCall call in persistentCalls.ToArray())
                call.Invoke();
            foreach (UnityAction call in listeners.ToArray())
                call();
        }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        public List<PersistentCall> persistentCalls = new List<PersistentCall>();
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();

        public void Invoke(T0 arg0)
        {
            // Unlike Unity, where a persistent call set to take the event's dynamic argument
            // receives arg0, persistent calls here get only their constant argument or none.
            foreach (PersistentCall call in persistentCalls.ToArray())
                call.Invoke();
            foreach (UnityAction<T0> call in listeners.ToArray())
                call(arg0);
        }
    }
}
