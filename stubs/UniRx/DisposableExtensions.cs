// Stand-in for the UniRx library: AddTo, which ties a subscription to a collection or to an object's life.
using System;
using UnityEngine;

namespace UniRx
{
	public static class DisposableExtensions
	{
		public static T AddTo<T>(this T disposable, CompositeDisposable container) where T : IDisposable
		{
			container.Add(disposable);
			return disposable;
		}

		// Disposed once the game object is destroyed: at its OnDestroy (as UniRx's destroy trigger),
		// so a timer of a destroyed button ticks no more in that frame; else (an object never woken)
		// at the next frame that finds it gone.
		public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
		{
			if (gameObject == null)
			{
				disposable.Dispose();
				return disposable;
			}
			(gameObject.GetComponent<DestroyTrigger>() ?? gameObject.AddComponent<DestroyTrigger>()).destroyed += disposable.Dispose;
			MainThreadLoop.Instance.AddTick(() =>
			{
				if (gameObject != null) return true;
				disposable.Dispose();
				return false;
			});
			return disposable;
		}

		public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
		{
			return AddTo(disposable, component == null ? null : component.gameObject);
		}
	}

	// Disposes what AddTo tied to its game object when the object is destroyed (a delegate: a copy
	// that Instantiate makes ties nothing).
	internal class DestroyTrigger : MonoBehaviour
	{
		internal Action destroyed;

		void OnDestroy()
		{
			Action dispose = destroyed;
			destroyed = null;
			if (dispose != null) dispose();
		}
	}
}
