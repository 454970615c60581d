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

		// Disposed once the game object is destroyed.
		public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
		{
			if (gameObject == null)
			{
				disposable.Dispose();
				return disposable;
			}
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
}
