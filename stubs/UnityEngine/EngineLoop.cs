// Stand-in for the Unity engine: the player loop that the start steps (Start, FixedUpdate, Update, LateUpdate, coroutines, Invoke, delayed Destroy)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		class InvokeEntry
		{
			public MonoBehaviour Owner;
			public string Method;
			public double Due;
			public float Repeat;
		}

		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly List<(Object obj, float due)> pendingDestroy = new List<(Object, float)>();

		// One frame: time advances by deltaTime (scaled by Time.timeScale), then scene loads,
		// Start, the fixed steps' FixedUpdate, Invoke, Update, coroutines, LateUpdate, end-of-frame coroutines
		// and delayed destroys run.
		public static void Step(float deltaTime)
		{
			Time.Advance(deltaTime);
			SceneManager.RunPendingLoad();
			Running = true;
			try { RunFrame(); }
			finally { Running = false; }
		}

		// True while the game's own code runs in the loop or in the frame's input (not while a scene
		// is built): a component it adds then starts with its fields empty, as Unity's AddComponent leaves them.
		internal static bool Running { get; private set; }

		// The start's input between frames (a click, a button's call, typed text) runs the game's code
		// as the loop's input handling does in Unity.
		public static void RunInput(Action input)
		{
			Running = true;
			try { input(); }
			finally { Running = false; }
		}

		static void RunFrame()
		{
			RunStarts();
			// All the fixed steps that the frame's scaled time holds run here, with no cap, unlike
			// Unity, which limits a frame's time, and so its fixed steps, to Time.maximumDeltaTime
			// (a third of a second by default).
			while (Time.NextFixedStep())
				foreach (MonoBehaviour mb in behaviours.ToArray())
					if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) Lifecycle.Call(mb, "FixedUpdate");
			RunInvokes();
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) Lifecycle.Call(mb, "Update");
			RunCoroutines(false);
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) Lifecycle.Call(mb, "LateUpdate");
			RunCoroutines(true);
			RunDestroys();
			behaviours.RemoveAll(mb => mb.destroyed);
			GameObject.all.RemoveAll(go => go.destroyed);
		}

		internal static void Register(MonoBehaviour mb)
		{
			behaviours.Add(mb);
			pendingStart.Add(mb);
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 10 && pendingStart.Count > 0; pass++)
			{
				bool any = false;
				foreach (MonoBehaviour mb in pendingStart.ToArray())
				{
					if (mb.destroyed) { pendingStart.Remove(mb); continue; }
					if (!mb.awoken || !mb.isActiveAndEnabled) continue;
					pendingStart.Remove(mb);
					mb.started = true;
					any = true;
					Lifecycle.Call(mb, "Start");
				}
				if (!any) break;
			}
		}

		internal static void QueueDestroy(Object obj, float delay)
		{
			pendingDestroy.Add((obj, Time.time + delay));
		}

		static void RunDestroys()
		{
			foreach (var entry in pendingDestroy.ToArray())
			{
				if (entry.due > Time.time) continue;
				pendingDestroy.Remove(entry);
				if (entry.obj) entry.obj.DestroyNow();
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine(owner, routine);
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
		{
			foreach (Coroutine co in coroutines.ToArray())
				if (co.Owner == (object)owner && !co.Done && match(co)) Finish(co);
		}

		static void Finish(Coroutine co)
		{
			co.Done = true;
			coroutines.Remove(co);
		}

		// Runs a coroutine until its next yield that has to wait.
		static void Advance(Coroutine co)
		{
			while (!co.Done)
			{
				if (co.Owner.destroyed) { Finish(co); return; }
				IEnumerator top = co.Stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(co);
					return;
				}
				if (co.Done) return;
				if (!more)
				{
					co.Stack.Pop();
					if (co.Stack.Count == 0) Finish(co);
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested)
				{
					co.Stack.Push(nested);
					continue;
				}
				co.Waiting = current;
				co.YieldFrame = Time.frameCount;
				if (current is WaitForSeconds w) co.WaitUntil = Time.Now + w.Seconds;
				return;
			}
		}

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			object w = co.Waiting;
			if (w is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame || co.YieldFrame >= Time.frameCount) return false;
			if (w is WaitForSeconds) return Time.Now >= co.WaitUntil;
			if (w is Coroutine other) return other.Done;
			if (w is AsyncOperation op) return op.isDone;
			if (w is WWW www) return www.isDone;
			return true;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.Done) continue;
				if (co.Owner.destroyed) { Finish(co); continue; }
				if (Ready(co, endOfFrame)) Advance(co);
			}
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
		{
			invokes.Add(new InvokeEntry { Owner = owner, Method = method, Due = Time.Now + delay, Repeat = repeat });
		}

		internal static void CancelInvokes(MonoBehaviour owner, string method)
		{
			invokes.RemoveAll(i => i.Owner == (object)owner && (method == null || i.Method == method));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			return invokes.Any(i => i.Owner == (object)owner && (method == null || i.Method == method));
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry entry in invokes.ToArray())
			{
				if (!invokes.Contains(entry) || entry.Due > Time.Now) continue;
				if (entry.Owner.destroyed) { invokes.Remove(entry); continue; }
				if (entry.Repeat > 0f) entry.Due += entry.Repeat;
				else invokes.Remove(entry);
				MethodInfo m = Lifecycle.Message(entry.Owner.GetType(), entry.Method);
				if (m == null)
				{
					Debug.LogError("Trying to Invoke method: " + entry.Owner.GetType().Name + "." + entry.Method + " couldn't be called.");
					continue;
				}
				try { m.Invoke(entry.Owner, null); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			}
		}
	}
}
