// Stand-in for the UniRx library: the stream and observer built from delegates that the operators use.
using System;

namespace UniRx
{
	internal class AnonymousObservable<T> : IObservable<T>
	{
		readonly Func<IObserver<T>, IDisposable> subscribe;

		public AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe) { this.subscribe = subscribe; }

		public IDisposable Subscribe(IObserver<T> observer)
		{
			var safe = observer as AnonymousObserver<T> ?? new AnonymousObserver<T>(observer.OnNext, observer.OnError, observer.OnCompleted);
			return subscribe(safe) ?? Disposable.Empty;
		}
	}

	// Passes nothing on once the stream has ended.
	internal class AnonymousObserver<T> : IObserver<T>
	{
		readonly Action<T> onNext;
		readonly Action<Exception> onError;
		readonly Action onCompleted;
		internal bool stopped;

		public AnonymousObserver(Action<T> onNext, Action<Exception> onError, Action onCompleted)
		{
			this.onNext = onNext;
			this.onError = onError;
			this.onCompleted = onCompleted;
		}

		public void OnNext(T value) { if (!stopped) onNext(value); }

		public void OnError(Exception error)
		{
			if (stopped) return;
			stopped = true;
			onError(error);
		}

		public void OnCompleted()
		{
			if (stopped) return;
			stopped = true;
			onCompleted();
		}
	}
}
