// Stand-in for the UniRx library: Subject, a stream that passes on what it is given to its subscribers.
using System;
using System.Collections.Generic;

namespace UniRx
{
	public class Subject<T> : IObservable<T>, IObserver<T>
	{
		List<IObserver<T>> observers = new List<IObserver<T>>();
		bool stopped;
		Exception error;

		public void OnNext(T value)
		{
			if (stopped) return;
			foreach (var o in observers.ToArray()) o.OnNext(value);
		}

		/// <summary>
		/// A null exception is accepted here, and later subscribers then get OnCompleted; UniRx's
		/// Subject throws ArgumentNullException for it.
		/// </summary>
		public void OnError(Exception e)
		{
			if (stopped) return;
			stopped = true;
			error = e;
			var all = observers.ToArray();
			observers.Clear();
			foreach (var o in all) o.OnError(e);
		}

		public void OnCompleted()
		{
			if (stopped) return;
			stopped = true;
			var all = observers.ToArray();
			observers.Clear();
			foreach (var o in all) o.OnCompleted();
		}

		public IDisposable Subscribe(IObserver<T> observer)
		{
			if (stopped)
			{
				if (error != null) observer.OnError(error);
				else observer.OnCompleted();
				return Disposable.Empty;
			}
			observers.Add(observer);
			return Disposable.Create(() => observers.Remove(observer));
		}
	}
}
