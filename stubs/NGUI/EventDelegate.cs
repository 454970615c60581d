// Stand-in for the NGUI library: EventDelegate, a callback or a target's method called by name, kept in lists that widgets execute
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class EventDelegate
{
	public delegate void Callback();

	public class Parameter
	{
		public object value;

		public Parameter() { }

		public Parameter(object value) { this.value = value; }
	}

	/// <summary>Removed from its list once it has run.</summary>
	public bool oneShot;

	Callback mCallback;
	MonoBehaviour mTarget;
	MethodInfo mMethod;
	Parameter[] mParameters;

	public EventDelegate(Callback call) { mCallback = call; }

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		mTarget = target;
		if (target != null && !string.IsNullOrEmpty(methodName))
			mMethod = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
	}

	/// <summary>Arguments passed to a method called by name, one per parameter of the method.</summary>
	public Parameter[] parameters
	{
		get
		{
			if (mParameters == null)
			{
				int count = mMethod != null ? mMethod.GetParameters().Length : 0;
				mParameters = new Parameter[count];
				for (int i = 0; i < count; ++i) mParameters[i] = new Parameter();
			}
			return mParameters;
		}
	}

	internal bool Execute()
	{
		if (mCallback != null)
		{
			mCallback();
			return true;
		}
		if (mMethod != null && mTarget != null)
		{
			Parameter[] ps = parameters;
			object[] args = new object[ps.Length];
			for (int i = 0; i < ps.Length; ++i) args[i] = ps[i] != null ? ps[i].value : null;
			mMethod.Invoke(mTarget, args);
			return true;
		}
		return false;
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		// Indexed so that a handler may add to or clear the list while it runs.
		for (int i = 0; i < list.Count; ++i)
		{
			EventDelegate del = list[i];
			if (del == null) continue;
			del.Execute();
			if (del.oneShot && i < list.Count && list[i] == del) list.RemoveAt(i--);
		}
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		EventDelegate del = new EventDelegate(callback);
		list.Add(del);
		return del;
	}

	public static void Add(List<EventDelegate> list, EventDelegate ev)
	{
		if (list != null && ev != null) list.Add(ev);
	}

	public static EventDelegate Set(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		list.Clear();
		return callback != null ? Add(list, callback) : null;
	}

	public static void Set(List<EventDelegate> list, EventDelegate del)
	{
		if (list == null) return;
		list.Clear();
		if (del != null) list.Add(del);
	}
}
