// Stand-in for Unity's UnityEngine.Events (UnityAction, UnityEvent): listeners added at run time are really called.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public abstract class UnityEventBase
	{
		// Listeners added at run time are not carried over to a copy made by Instantiate.
		[NonSerialized] private List<Delegate> calls;

		private List<Delegate> Listeners => calls ??= new List<Delegate>();

		protected void Add(Delegate call) { Listeners.Add(call); }
		protected void Remove(Delegate call) { Listeners.RemoveAll(c => c.Equals(call)); }

		// A snapshot, so a listener that adds or removes listeners does not disturb this call.
		protected Delegate[] Calls() { return Listeners.ToArray(); }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void Invoke() { foreach (var c in Calls()) ((UnityAction)c)(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }
		public void Invoke(T0 arg0) { foreach (var c in Calls()) ((UnityAction<T0>)c)(arg0); }
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase { }
}
