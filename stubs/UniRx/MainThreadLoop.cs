// Stand-in for the UniRx library: the hidden component whose Update drives timers, frame streams and coroutines.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
	internal class MainThreadLoop : MonoBehaviour
	{
		static MainThreadLoop instance;
		static readonly object gate = new object();
		static readonly Queue<Action> posted = new Queue<Action>();

		readonly List<Func<bool>> ticks = new List<Func<bool>>();

		internal static MainThreadLoop Instance
		{
			get
			{
				if (instance == null)
				{
					var go = new GameObject("MainThreadDispatcher");
					DontDestroyOnLoad(go);
					instance = go.AddComponent<MainThreadLoop>();
				}
				return instance;
			}
		}

		// Runs the action at the next Update, from any thread.
		internal static void Post(Action action)
		{
			lock (gate) posted.Enqueue(action);
		}

		// Calls tick once every frame until it returns false.
		internal void AddTick(Func<bool> tick) { ticks.Add(tick); }

		void Update()
		{
			while (true)
			{
				Action a;
				lock (gate)
				{
					if (posted.Count == 0) break;
					a = posted.Dequeue();
				}
				try { a(); }
				catch (Exception e) { Debug.LogException(e); }
			}
			// A tick that throws is logged and dropped; the others go on.
			foreach (var tick in ticks.ToArray())
			{
				bool keep;
				try { keep = tick(); }
				catch (Exception e)
				{
					Debug.LogException(e);
					keep = false;
				}
				if (!keep) ticks.Remove(tick);
			}
		}

		void OnDestroy()
		{
			if (instance == this) instance = null;
		}
	}
}
